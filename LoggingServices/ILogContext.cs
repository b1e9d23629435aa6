/*
 * Declares the per-source logging calls, one for each severity plus one for caught exceptions. The
 * compiler fills in the calling member's name and source line, so callers pass only the message.
 */
using System;
using System.Runtime.CompilerServices;

namespace LoggingServices
{
    public interface ILogContext
    {
        /// <summary>
        /// Trace is the only call that lets the message be left out here.
        /// </summary>
        void Trace(Log? log = null, [CallerMemberName] string callerMemberName = "", [CallerLineNumber] int lineNumber = 0);
        void Info(Log? log, [CallerMemberName] string callerMemberName = "", [CallerLineNumber] int lineNumber = 0);
        void Warn(Log? log, [CallerMemberName] string callerMemberName = "", [CallerLineNumber] int lineNumber = 0);
        void Error(Log? log, [CallerMemberName] string callerMemberName = "", [CallerLineNumber] int lineNumber = 0);
        void Fatal(Log? log, [CallerMemberName] string callerMemberName = "", [CallerLineNumber] int lineNumber = 0);
        void HandledException(Exception ex, [CallerMemberName] string callerMemberName = "", [CallerLineNumber] int lineNumber = 0);
    }
}
