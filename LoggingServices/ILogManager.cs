/*
 * Orders severities from low to high; the manager filters by a minimum level, hands out contexts,
 * and packs or clears files.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace LoggingServices
{
    public enum LogLevel
    {
        Trace,
        Info,
        Warn,
        Error,
        Fatal
    }

    public interface ILogManager
    {
        ILogContext CreateContext(Type type);
        LogLevel LogLevel { get; set; }
        Task<string> PackLogs();
        Task ClearLogs();
    }
}
