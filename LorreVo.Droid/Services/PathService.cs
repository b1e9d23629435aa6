/*
 * Supplies app-private storage locations: the cache directory, plus "logs" and "fatalLogs"
 * subfolders of the files directory for ordinary and unhandled-crash logs; each path is recomputed
 * on every read and no folder is created here.
 */
using System.IO;
using Android.App;
using LoggingServices;
using LorreVo.Core.Contracts.Services;

namespace LorreVo.Droid.Services
{
    public class PathService : IPathService, ILogDirectoryProvider
    {
        public string CacheFolder => Application.Context.CacheDir.AbsolutePath;

        public string LogsDirectory => Path.Combine(Application.Context.FilesDir.AbsolutePath, "logs");

        public string UnhandledCrashLogDirectory => Path.Combine(Application.Context.FilesDir.AbsolutePath, "fatalLogs");
    }
}
