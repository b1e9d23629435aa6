/*
 * Turns one call into a single tab-separated text line, or drops it if its severity is below the
 * manager's current minimum level. A kept line is handed to the manager's queue for writing to
 * disk and is also echoed to the console. Each context carries only a name and a manager
 * reference, so many contexts share one manager. The timestamp is taken in UTC at the moment of
 * the call, not when the line is written.
 */
using System;
using System.Runtime.CompilerServices;

namespace LoggingServices.Services
{
    public class LogContext : ILogContext
    {
        readonly string _name;
        readonly LogManager _logManager;

        public LogContext(
            string name,
            LogManager logManager)
        {
            _name = name;
            _logManager = logManager;
        }

        public void Error(
            Log? log,
            [CallerMemberName] string callerMemberName = "",
            [CallerLineNumber] int lineNumber = 0)
        {
            Log(LogLevel.Error, ref log, callerMemberName, lineNumber);
        }

        public void Fatal(Log? log = null,
            [CallerMemberName] string callerMemberName = "",
            [CallerLineNumber] int lineNumber = 0)
        {
            Log(LogLevel.Fatal, ref log, callerMemberName, lineNumber);
        }

        public void Info(
            Log? log,
            [CallerMemberName] string callerMemberName = "",
            [CallerLineNumber] int lineNumber = 0)
        {
            Log(LogLevel.Info, ref log, callerMemberName, lineNumber);
        }

        public void Trace(
            Log? log,
            [CallerMemberName] string callerMemberName = "",
            [CallerLineNumber] int lineNumber = 0)
        {
            Log(LogLevel.Trace, ref log, callerMemberName, lineNumber);
        }

        public void Warn(
            Log? log,
            [CallerMemberName] string callerMemberName = "",
            [CallerLineNumber] int lineNumber = 0)
        {
            Log(LogLevel.Warn, ref log, callerMemberName, lineNumber);
        }

        public void HandledException(
            Exception ex,
            [CallerMemberName] string callerMemberName = "",
            [CallerLineNumber] int lineNumber = 0)
        {
            // The exception is the lone argument to "{0}", so the message becomes its ToString
            // text, logged at Error level.
            Log? log = new Log("{0}", ex);
            Log(LogLevel.Error, ref log, callerMemberName, lineNumber);
        }

        void Log(LogLevel level, ref Log? log, string callerMemberName, int lineNumber)
        {
            // Enum order decides: with the manager set to Warn, Trace and Info calls return here
            // before any formatting or time lookup.
            if (level < _logManager.LogLevel)
                return;

            var time = DateTime.UtcNow;

            var formattedMessage = string.Empty;
            try
            {
                if (log.HasValue)
                {
                    // A plain string converted to Log carries an empty argument array, so its text
                    // is used verbatim and braces in it are never read as placeholders.
                    if (log.Value.Arguments.Length > 0)
                        formattedMessage = string.Format(log.Value.Format, log.Value.Arguments);
                    else
                        formattedMessage = log.Value.Format;
                }
            }
            catch (Exception)
            {
                // If formatting throws, for instance on a placeholder with no matching argument,
                // the raw format string is written so the entry is not lost.
                formattedMessage = log.Value.Format;
            }

            var line = $"{level}\t{time.Year}-{time.Month:00}-{time.Day:00} {time.Hour:00}:{time.Minute:00}:{time.Second:00}\t{_name}({lineNumber})\t{callerMemberName}\t{formattedMessage}";
            _logManager.AppendLine(time, line);

            System.Console.WriteLine(line);
        }
    }
}
