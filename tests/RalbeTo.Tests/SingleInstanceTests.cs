/*
 * Checks that a second SingleInstance built with the same ID reports it is not first and hands its
 * argument to the first one, which raises ArgumentsReceived.
 */
using System;
using System.Threading;
using Xunit;

namespace RalbeTo.Tests
{
    /// <summary>
    /// Runs the pipe hand-over after the parallel test classes, so their load cannot keep the listener from starting in time.
    /// </summary>
    [CollectionDefinition("SingleInstance", DisableParallelization = true)]
    public class SingleInstanceCollection
    {
    }

    [Collection("SingleInstance")]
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
            // Listening starts before the second instance exists, so its argument has a receiver.
            objFirst.ListenForArgumentsFromSuccessiveInstances();

            // Join only waits until the second instance has sent; the event itself is then awaited
            // for up to five seconds.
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
