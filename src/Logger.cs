/*
 * Appends timestamped lines to a file in the temp folder, but only while LoggingEnabled is true.
 * The first enabled call in a process checks the file size once. Above the limit, the file is
 * renamed to a .bak backup and a new one is started. Failures while logging go to the console
 * instead of being thrown.
 */
using System;
using System.IO;

namespace RalbeTo
{
    public static class Logger
    {
        public static bool LoggingEnabled = false;
        public static string LogFile = Path.Combine(Path.GetTempPath(), "RalbeTo.log");
        private static object objFileLock = new object();
        private static bool bolCheckFileSize = true;
        /// <summary>
        /// 10 * 1024 * 1024 bytes.
        /// </summary>
        private static long lngLogFileMaxSize = 10485760; // 10mb

        public static void Log(string message)
        {
            try
            {
                if (LoggingEnabled)
                {
                    if (bolCheckFileSize)
                    {
                        // Cleared before the check so it runs only once per process and so the Log
                        // calls inside LogFileOverflow do not re-enter it.
                        bolCheckFileSize = false;
                        FileInfo objLogFile = new FileInfo(LogFile);
                        if (objLogFile.Exists && objLogFile.Length > lngLogFileMaxSize)
                        {
                            objLogFile = null;
                            LogFileOverflow();
                        }
                    }

                    // The lock serializes appends from several threads; the size check and the
                    // rename run outside it.
                    lock (objFileLock)
                    {
                        File.AppendAllText(LogFile, DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString() + "\t" + message + Environment.NewLine);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception: " + ex.ToString());
            }
        }

        public static void Log(Exception ex)
        {
            Log(ex.ToString());
        }

        private static bool LogFileOverflow()
        {
            bool bolValue = false;
            string strBackupName = LogFile + ".bak";
            try
            {
                if (File.Exists(strBackupName))
                {
                    File.Delete(strBackupName);
                }
                // This line still goes to the old file, which is then moved; the next Log call
                // creates a fresh file under LogFile.
                Log("Create new log file.");
                File.Move(LogFile, strBackupName);
                Log("New log file created. Old log file renamed to: " + strBackupName);
                bolValue = true;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception: " + ex.ToString());
                bolValue = false;
            }

            return bolValue;
        }
    }
}
