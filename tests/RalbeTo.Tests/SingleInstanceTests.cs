using System;
using System.Threading;
using Xunit;

namespace RalbeTo.Tests
{
    public class SingleInstanceTests
    {
        [Fact]
        public void SecondInstanceHandsItsArgumentToTheFirst()
        {
            string strID = "{" + Guid.NewGuid() + "}";
            string strReceived = null;
            ManualResetEvent objReceived = new ManualResetEvent(false);

            SingleInstance objFirst = new SingleInstance(strID);
            Assert.True(objFirst.IsFirstInstance);
            objFirst.ArgumentsReceived += (sender, e) => { strReceived = e.Data; objReceived.Set(); };
            objFirst.ListenForArgumentsFromSuccessiveInstances();

            Thread objOther = new Thread(() =>
            {
                SingleInstance objSecond = new SingleInstance(strID);
                Assert.False(objSecond.IsFirstInstance);
                objSecond.PassArgumentsToFirstInstance("tel:+41441234567");
            });
            objOther.Start();
            objOther.Join();

            Assert.True(objReceived.WaitOne(5000));
            Assert.Equal("tel:+41441234567", strReceived);
        }
    }
}
