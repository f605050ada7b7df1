/*
 * Exercises RunCmd, whose Execute runs the command of a rule matching the caller and event and
 * reports whether one ran. Each test gets its own temporary folder, created in the constructor and
 * removed in Dispose, and uses touch to create a file named after the captured number, polling for
 * it because it may appear after Execute returns.
 */
using System;
using System.IO;
using System.Threading;
using Xunit;

namespace RalbeTo.Tests
{
    /// <summary>
    /// Command rules as the configuration stores them: "contact":"match":"command":"arguments":type[:event].
    /// </summary>
    public class RunCmdTests : IDisposable
    {
        private readonly string strFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public RunCmdTests()
        {
            Directory.CreateDirectory(strFolder);
        }

        public void Dispose()
        {
            Directory.Delete(strFolder, true);
        }

        private string TouchItem(string strEvent)
        {
            // The {1} argument takes the first capture group, so tel:+41441234567 gives
            // 41441234567.txt; strEvent supplies the optional sixth field.
            return @"""contact"":""^tel:\+(\d+)$"":""touch"":""" + strFolder + @"/{1}.txt"":1" + strEvent;
        }

        private static bool WaitForFile(string strFile)
        {
            // Polls at most 50 times at 100 ms, so about five seconds.
            for (int i = 0; i < 50 && !File.Exists(strFile); i++) Thread.Sleep(100);
            return File.Exists(strFile);
        }

        [Fact]
        public void MatchingItemRunsItsCommandWithTheMatchGroups()
        {
            RunCmd objRunCmd = new RunCmd(new[] { TouchItem(":" + (int)RunCmdItem.RunCmdEvent.ConnectedIn) });

            Assert.True(objRunCmd.Execute("tel:+41441234567", RunCmdItem.RunCmdEvent.ConnectedIn));
            Assert.True(WaitForFile(Path.Combine(strFolder, "41441234567.txt")));
        }

        [Fact]
        public void OtherEventOrOtherCallerRunsNothing()
        {
            RunCmd objRunCmd = new RunCmd(new[] { TouchItem(":" + (int)RunCmdItem.RunCmdEvent.Disconnected) });

            Assert.False(objRunCmd.Execute("tel:+41441234567", RunCmdItem.RunCmdEvent.CallingIn));
            Assert.False(objRunCmd.Execute("sip:someone@example.com", RunCmdItem.RunCmdEvent.Disconnected));
            // Gives any command that did start time to create its file before the folder is
            // checked.
            Thread.Sleep(500);
            Assert.Empty(Directory.GetFiles(strFolder));
        }

        [Fact]
        public void ItemWithAnEmptyUnquotedFieldRuns()
        {
            // Dropping the quoted contact leaves the first field empty and unquoted.
            RunCmd objRunCmd = new RunCmd(new[] { TouchItem(string.Empty).Replace(@"""contact""", string.Empty) });

            Assert.True(objRunCmd.Execute("tel:+41441234567", RunCmdItem.RunCmdEvent.CallingIn));
            Assert.True(WaitForFile(Path.Combine(strFolder, "41441234567.txt")));
        }

        [Fact]
        public void FiveFieldItemCountsAsCallingIn()
        {
            // No event is appended, so the rule has only five fields.
            RunCmd objRunCmd = new RunCmd(new[] { TouchItem(string.Empty) });

            Assert.True(objRunCmd.Execute("tel:+41441234567", RunCmdItem.RunCmdEvent.CallingIn));
            Assert.True(WaitForFile(Path.Combine(strFolder, "41441234567.txt")));
        }
    }
}
