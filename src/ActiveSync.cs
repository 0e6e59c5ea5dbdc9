using ContentManager.Configuration;
using Logger;
using System;
using System.Diagnostics;

namespace DataProxy
{
    /// <summary>
    /// The ActiveSync connection process, which holds the device link while it runs.
    /// </summary>
    public static class ActiveSync
    {
        private const string ProcessName = "wcescomm";

        public static bool IsActiveSync()
        {
            return Process.GetProcessesByName(ProcessName).Length > 0;
        }

        /// <summary>
        /// Ends the process; true when it has ended.
        /// </summary>
        public static bool CloseActiveSync()
        {
            foreach (Process process in Process.GetProcessesByName(ProcessName))
            {
                try
                {
                    process.Kill();
                    process.WaitForExit(5000);
                }
                catch (Exception exc)
                {
                    EventLogger.WriteEntry(AppConfig.Title, exc);
                }
            }
            return !IsActiveSync();
        }
    }
}
