/*
 * Writes timestamped log entries to a per-day text file through System.Diagnostics.Trace, and
 * falls back to the Windows Application event log when that fails. Both Log overloads call
 * InitTrace lazily while _traceInitialized is false; InitTrace creates the log folder, attaches a
 * TextWriterTraceListener and sets the timestamp format. Exception entries are built by walking
 * the inner-exception chain. Any failure while logging is routed to LogEvent, which swallows its
 * own errors.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using JaldaRel.Data.Enums;

namespace JaldaRel.Logger {
    public static class Logger {
        private const string DateTimeFormatMonthDayPattern = "MM/dd/yyyy H:mm:ss";
        private static DateTimeFormatInfo _dateTimeFormat;
        private static bool _traceInitialized;

        private static string LogFile {
            get {
                // The last segment carries its own backslash, so the result is
                // AppData\braveBex\PSTMerger\Logs\PSTMerger.log.
                return Path.Combine(Path.Combine(Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)
                    , "braveBex"),
                    "PSTMerger"),
                    @"Logs\PSTMerger.log");
            }
        }

        /// <summary>
        /// Init log file (folder) and Trace mechanism. 
        /// Log file name contains current date.
        /// </summary>
        public static void InitTrace() {
            try {
                // The date is fixed when this runs, so a process still running past midnight keeps
                // writing to the earlier day's file.
                string logFilePathWithDate = GetLogFilePathWithDate(LogFile);
                string directoryName = Path.GetDirectoryName(logFilePathWithDate);

                if (!string.IsNullOrEmpty(directoryName) && !Directory.Exists(directoryName)) {
                    Directory.CreateDirectory(directoryName);
                }

                var traceListener = new TextWriterTraceListener(logFilePathWithDate);

                if (!Trace.Listeners.Contains(traceListener))
                    Trace.Listeners.Add(traceListener);

                // AutoFlush pushes each entry to disk as it is written, so no caller needs to
                // flush or close the listener.
                Trace.AutoFlush = true;

                _dateTimeFormat = new DateTimeFormatInfo {MonthDayPattern = DateTimeFormatMonthDayPattern};

                _traceInitialized = true;
            } catch (Exception exception) {
                // Leaving the flag false makes the next Log call retry InitTrace.
                _traceInitialized = false;
                LogEvent(exception, LogErrorTypes.Error);
            }
        }

        /// <summary>
        /// Write info about exception to the trace log
        /// </summary>
        public static void Log(Exception exception, LogErrorTypes type) {
            try {
                if (!_traceInitialized) {
                    InitTrace();
                }

                var errorText = string.Empty;
                var stackTrace = string.Empty;
                GetExceptionBody(exception, ref errorText, ref stackTrace);
                // The single stack trace follows all the type and description lines collected from
                // the chain.
                errorText += Environment.NewLine + @"Stack trace: " + Environment.NewLine + stackTrace;

                Trace.WriteLine(string.Format("[{0}] Log type \"{1}\": {2}"
                    , DateTime.Now.ToString(_dateTimeFormat)
                    , type
                    , errorText));
            } catch (Exception) {
                // If building or writing the entry fails, the full exception text goes to the
                // event log instead.
                LogEvent(exception, type);
            }
        }

        /// <summary>
        /// Write message to the trace log
        /// </summary>
        public static void Log(string message, LogErrorTypes type = LogErrorTypes.Info) {
            try {
                if (!_traceInitialized) {
                    InitTrace();
                }
                Trace.WriteLine(string.Format("[{0}] Log type \"{1}\": {2}"
                    , DateTime.Now.ToString(_dateTimeFormat)
                    , type
                    , message));
            } catch (Exception) {
                LogEvent(message, type);
            }
        }

        public static void LogEvent(Exception exception, LogErrorTypes type) {
            LogEvent(exception.ToString(), type);
        }

        public static void LogEvent(string message, LogErrorTypes type) {
            // Creating an event source needs administrative rights; if that fails, the entry is
            // dropped, so this last fallback of the Log methods never throws to their callers.
            try {
                if (!EventLog.SourceExists("PSTMerger")) {
                    EventLog.CreateEventSource("PSTMerger", "Application");
                }

                using (EventLog eventLog = new EventLog()) {
                    eventLog.Source = "PSTMerger";

                    // Error and Debug map to an Error entry, Warn to Warning, and every other type
                    // to Information.
                    eventLog.WriteEntry(message, type == LogErrorTypes.Error || type == LogErrorTypes.Debug
                        ? EventLogEntryType.Error
                        : (type == LogErrorTypes.Warn ? EventLogEntryType.Warning : EventLogEntryType.Information));
                }
            } catch (Exception) {
            }
        }

        /// <summary>
        /// Recurses into InnerException before prepending the current level, so for A wrapping B
        /// the text lists A's type and message, then B's. The stack trace is taken from the
        /// outermost exception that has one, because each level fills it only while still empty and
        /// before recursing. Errors are swallowed, leaving whatever text was built.
        /// </summary>
        private static void GetExceptionBody(Exception err, ref string errorText, ref string stackTrace) {
            try {
                if (err != null) {
                    if (string.IsNullOrEmpty(stackTrace) && err.StackTrace != null) {
                        stackTrace = err.StackTrace;
                    }

                    GetExceptionBody(err.InnerException, ref errorText, ref stackTrace);

                    errorText = Environment.NewLine + "Err Type: " + err.GetType() + Environment.NewLine +
                                "Description: " + err.Message + errorText;
                }
            } catch {
            }
        }

        /// <summary>
        /// Make a formatted string with date time from DateTime.Now
        /// Format: fileName + _MM_dd + extension
        /// </summary>
        private static string GetLogFilePathWithDate(string initialLogPath) {
            string extension = Path.GetExtension(initialLogPath);
            // Without an extension no date is added and the path is returned unchanged.
            if (string.IsNullOrEmpty(extension)) {
                return initialLogPath;
            }

            // On 7 March, PSTMerger.log becomes PSTMerger_03_07.log; month and day are zero-padded
            // to two digits.
            return initialLogPath.Replace(extension,
                string.Format("_{0}_{1}{2}", DateTime.Now.Month.ToString("00"), DateTime.Now.Day.ToString("00"),
                    extension));
        }
    }
}
