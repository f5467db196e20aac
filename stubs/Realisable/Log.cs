// Stand-in for the integration host's SDK (Realisable.Log): only the members the connector calls.
using System;
using System.IO;

namespace Realisable.Log
{
    public class ErrorEntry
    {
        public string ErrorReason { get; set; }

        public string ResultCode { get; set; }
    }

    public static class TraceUtility
    {
        private static readonly object _lock = new object();

        /// <summary>
        /// Appends the line to the file of that name in the system temp folder.
        /// </summary>
        public static void WriteToTrace(string fileName, string message)
        {
            lock (_lock)
            {
                File.AppendAllText(Path.Combine(Path.GetTempPath(), fileName), message + Environment.NewLine);
            }
        }
    }
}
