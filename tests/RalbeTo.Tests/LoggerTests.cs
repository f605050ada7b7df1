/*
 * Checks that Logger writes to its file only while LoggingEnabled is true, pointing LogFile at a
 * unique temporary path and restoring the old path with logging disabled afterwards.
 */
using System;
using System.IO;
using Xunit;

namespace RalbeTo.Tests
{
    public class LoggerTests
    {
        [Fact]
        public void LinesReachTheLogFileOnlyWhileLoggingIsEnabled()
        {
            string strOldFile = Logger.LogFile;
            Logger.LogFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".log");
            try
            {
                Logger.LoggingEnabled = false;
                Logger.Log("hidden line");
                Assert.False(File.Exists(Logger.LogFile));

                Logger.LoggingEnabled = true;
                Logger.Log("shown line");
                // Only the tab before the message is checked, so whatever precedes it on the line
                // is left open.
                Assert.Contains("\tshown line", File.ReadAllText(Logger.LogFile));
            }
            finally
            {
                Logger.LoggingEnabled = false;
                File.Delete(Logger.LogFile);
                Logger.LogFile = strOldFile;
            }
        }
    }
}
