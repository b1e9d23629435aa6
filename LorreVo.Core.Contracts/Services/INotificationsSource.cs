/*
 * Loads notification messages, flagged as foreground or background, optionally limited by a UTC
 * since-time given as a string.
 */
using System.Threading;
using System.Threading.Tasks;
using WelvaTroCommon.Model.DataViews;

namespace LorreVo.Core.Contracts.Services
{
	public interface INotificationsSource
	{
		Task<NotificationMessageView[]> GetNotificationsList(bool forceRefresh, bool fromBackground, CancellationToken cancellationToken, string sinceDateTimeUtcStr = null);
	}
}
