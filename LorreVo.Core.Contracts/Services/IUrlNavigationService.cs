/*
 * Navigates by URL and reports the outcome as a bool.
 */
using System.Threading;
using System.Threading.Tasks;

namespace LorreVo.Core.Contracts.Services
{
	public interface IUrlNavigationService
	{
		Task<bool> NavigateViaUrl(string url, CancellationToken cancellationToken);
	}
}
