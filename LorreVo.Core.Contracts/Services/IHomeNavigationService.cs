/*
 * Navigates to the root view, optionally with notifications, and can be cancelled.
 */
using System.Threading;
using System.Threading.Tasks;

namespace LorreVo.Core.Contracts.Services
{
	public interface IHomeNavigationService
	{
		Task NavigateToRootView(CancellationToken cancellationToken, bool withNotifications = false);
	}
}
