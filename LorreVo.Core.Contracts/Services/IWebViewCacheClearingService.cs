/*
 * Removes all cached web view responses.
 */
namespace LorreVo.Core.Contracts.Services
{
	public interface IWebViewCacheClearingService
	{
		void RemoveAllCachedResponses();
	}
}
