/*
 * Holds a format string with its arguments, unformatted until a context finds that the entry
 * passes the level filter.
 */
namespace LoggingServices
{
    public struct Log
    {
        public string Format { get; private set; }
        public object[] Arguments { get; private set; }

        public Log(string format, params object[] args)
        {
            Format = format;
            Arguments = args;
        }

        public static implicit operator Log(string format) => new Log(format);
    }
}
