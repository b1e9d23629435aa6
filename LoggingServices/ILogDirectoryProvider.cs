/*
 * Supplies the two folders that hold daily logs and crash logs.
 */
namespace LoggingServices
{
    public interface ILogDirectoryProvider
    {
        string LogsDirectory { get; }
        string UnhandledCrashLogDirectory { get; }
    }
}
