#region Header

using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;
using Realisable.Log;
using Realisable.Utils;

#endregion

namespace ObviNo.Connectors45.DBF
{
    /// <summary>
    /// Provide standard trace writing functionality for the connector.
    /// </summary>
    /// <remarks>
    /// This class uses the "PRODEBUG" flag which is specific to this 
    /// connector.
    /// This class uses the callerMemberName, sourceFilePath and 
    /// sourceLineNumber parameters to denote where a trace message comes from.
    ///
    /// These parameters are filled by the compiler where possible, so they do not 
    /// need to be used anywhere in the code when calling for a trace message to be 
    /// written.
    ///
    /// This was done to enable easier navigation of the codebase through the 
    /// logging messages.
    ///
    /// For future development note that the CallerFilePath will give you the full 
    /// path and filename of the file that called a given method, and the LineNumber 
    /// tells you the line of code the method was called from.
    ///
    /// The caller member name will hold the name of the function that the trace 
    /// function was called from.
    /// </remarks>
    internal static class TraceWriter
    {
        private const string FILE_NAME = "SageProLog.txt";
        private const string TRACE_FLAG = "PRODEBUG";
        private const string MESSAGE_FORMAT = "{0} - {1}";
        /// <summary>
        /// Read once, on the first trace call; later configuration changes are ignored until the
        /// process restarts.
        /// </summary>
        private static bool _trace;
        private static bool _initialized;

        #region Properties

        /// <summary>
        /// Gets a value indicating whether to trace or not.
        /// </summary>
        private static bool Trace
        {
            get
            {
                if (!_initialized)
                {
                    // If the PRODEBUG setting is missing, tracing stays off.
                    if (ConfigurationUtil.HasConfigSetting(TRACE_FLAG))
                    {
                        // A setting that cannot be converted to bool leaves tracing off, since
                        // logging must never stop an import.
                        try
                        {
                            _trace = Converter.ConvertTo<bool>(
                                ConfigurationUtil.ConfigurationSetting(TRACE_FLAG));
                        }
                        catch
                        {
                            // Ignore failures.
                        }
                    }
                    _initialized = true;
                }
                return _trace;
            }
        }

        #endregion

        /// <summary>
        /// Write an exception message file is tracing is enabled.
        /// </summary>
        public static void WriteException(Exception e, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
        {
            Write(e.Message, memberName, sourceFilePath, sourceLineNumber);
        }

        /// <summary>
        /// Write an error message file is tracing is enabled.
        /// </summary>
        public static void WriteError(string message, params object[] values)
        {
            // A message containing braces but no values still goes through string.Format and can
            // throw FormatException.
            WriteError(string.Format(message, values));
        }

        /// <summary>
        /// Writes a message to a file.
        /// </summary>
        /// <param name="message">The message to be written to the file.</param>
        /// <param name="memberName">This parameter is filled by the compiler where possible, so it does not need to be used anywhere in the code when calling this trace function to write data.  The name of the calling member, class, type, object, instance, or whatever it is called in your paradigm.</param>
        /// <param name="sourceFilePath">This parameter is filled by the compiler where possible, so it does not need to be used anywhere in the code when calling this trace function to write data. The path of the calling function's source file.</param>
        /// <param name="sourceLineNumber">This parameter is filled by the compiler where possible, so it does not need to be used anywhere in the code when calling this trace function to write data. The line number of the calling function in the file.</param>
        public static void WriteError(string message, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
        {
            // Output looks like "ERROR - message", with the caller details from the ERROR line's
            // own call site.
            Write(string.Format(MESSAGE_FORMAT, "ERROR", message), memberName, sourceFilePath, sourceLineNumber);
        }

        /// <summary>
        /// Writes a diagnostic message to a file.
        /// </summary>
        /// <param name="message">The message to be written to the file.</param>
        /// <param name="memberName">This parameter is filled by the compiler where possible, so it does not need to be used anywhere in the code when calling this trace function to write data.  The name of the calling member, class, type, object, instance, or whatever it is called in your paradigm.</param>
        /// <param name="sourceFilePath">This parameter is filled by the compiler where possible, so it does not need to be used anywhere in the code when calling this trace function to write data. The path of the calling function's source file.</param>
        /// <param name="sourceLineNumber">This parameter is filled by the compiler where possible, so it does not need to be used anywhere in the code when calling this trace function to write data. The line number of the calling function in the file.</param>
        public static void Write(string message, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
        {
            // When tracing is off, nothing is formatted or written, so trace calls cost almost
            // nothing.
            if (Trace)
            {
                // Strips this fixed build path so the log shows project-relative file names; paths
                // from other build locations stay in full.
                string startOfTraceString = "C:\\Development\\IMan Connectors\\ObviNo.Connectors45.DBF\\ObviNo.Connectors45.DBF\\";
                if (sourceFilePath.StartsWith(startOfTraceString))
                {
                    sourceFilePath = sourceFilePath.Substring(startOfTraceString.Length);
                }
                // Example line: "12 (PushDataSalesOrder.cs:224) - CreateEntry - About to insert
                // SOMAST...". The first value is the managed thread id, not a time.
                string timedMessage = string.Format("{0} ({1}:{2}) - {3} - {4}", Thread.CurrentThread.ManagedThreadId, sourceFilePath, sourceLineNumber, memberName, message);
                if (Debugger.IsAttached)
                {
                    Debug.WriteLine(timedMessage);
                }
                // A failed log write must never stop an import, so all errors from it are
                // discarded.
                try
                {
                    TraceUtility.WriteToTrace(FILE_NAME, timedMessage);
                }
                catch
                {
                    // Ignore failures.
                }
            }
        }
    }
}
