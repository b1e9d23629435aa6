/*
 * Single operation that synchronizes cookies with storage.
 */
namespace LorreVo.Core.Contracts.Services
{
	public interface ICookiesSync
	{
		void SynchronizeCookiesWithStorage();
	}
}
