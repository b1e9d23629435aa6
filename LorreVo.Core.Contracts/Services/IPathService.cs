/*
 * Log directory provider that also supplies the cache folder path.
 */
using LoggingServices;

namespace LorreVo.Core.Contracts.Services
{
	public interface IPathService : ILogDirectoryProvider
	{
		string CacheFolder { get; }
	}
}
