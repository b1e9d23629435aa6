/*
 * Creates a logging context for a type by resolving ILogManager from the MvvmCross container on
 * every call, so that service must be registered before use.
 */
using System;
using LoggingServices;
using MvvmCross;

namespace LorreVo.Core.Helpers
{
    public static class LogHelper
    {
        public static ILogContext CreateContext(Type type)
        {
            return Mvx.IoCProvider.Resolve<ILogManager>().CreateContext(type);
        }
    }
}
