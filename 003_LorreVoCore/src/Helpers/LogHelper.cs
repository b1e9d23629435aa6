using System;
using LoggingServices;
using MvvmCross;

namespace LorreVo.Core.Helpers
{
    public static class LogHelper
    {
        /// <summary>
        /// The log manager must be registered before this runs, including from static field
        /// initializers.
        /// </summary>
        public static ILogContext CreateContext(Type type)
        {
            var logManager = Mvx.IoCProvider.Resolve<ILogManager>();
            return logManager.CreateContext(type);
        }
    }
}
