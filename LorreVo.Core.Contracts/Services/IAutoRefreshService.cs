/*
 * Refreshes the notification list, foreground or background, using a caller-supplied connection.
 */
using System;
using System.Threading;

namespace LorreVo.Core.Contracts.Services
{
	public interface IAutoRefreshService
	{
		void RefreshNotificationList(bool fromBackground, CancellationToken cancellationToken, IDisposable connection);
	}
}
