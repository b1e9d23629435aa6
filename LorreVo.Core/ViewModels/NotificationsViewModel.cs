/*
 * Shows the notifications list by handing its own LoadList method to a ListViewModel, which runs
 * the loads and holds the empty-list message. Loading starts in Prepare, or in ViewAppeared when
 * no parameter was passed and Prepare did not run. Any load still running is cancelled when the
 * view disappears. Every load also refreshes the unread count from the status source, which keeps
 * that count in step with the list.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using LoggingServices;
using MvvmCross.Navigation;
using WelvaTroCommon.Model.DataViews;
using LorreVo.Core.Contracts.Services;
using LorreVo.Core.Contracts.ViewModels;
using LorreVo.Core.Helpers;

namespace LorreVo.Core.ViewModels
{
	public class NotificationsViewModel : AuthorizedViewModel<bool>
	{
		private static readonly ILogContext LogContext = LogHelper.CreateContext(typeof(NotificationsViewModel));
		private readonly INotificationsSource _notificationsSource;
		private readonly INotificationsStatusSource _notificationsStatusSource;

		public IListViewModel<NotificationMessageView> ListViewModel { get; internal set; }

		public override string Title { get; protected set; } = Resources.NotificationsViewTitle;

		public override string Url { get; protected set; } = UrlGeneratorAndParser.GenerateUrl(0);

		public NotificationsViewModel(IMvxNavigationService navigationService,
			IAuthorizationService authorizationService, ICookiesSync cookiesSync,
			IUrlNavigationService urlNavigationService, IConnectivityService connectivityService,
			INotificationsSource notificationsSource, INotificationsStatusSource notificationsStatusSource,
			IUserDialogs userDialogs, IAutoRefreshService autoRefreshService, IDatabaseService dbService) :
			base(navigationService, authorizationService, cookiesSync, userDialogs,
				urlNavigationService, connectivityService, notificationsStatusSource, notificationsSource, autoRefreshService, dbService)
		{
			_notificationsSource = notificationsSource;
			_notificationsStatusSource = notificationsStatusSource;

			// The list view model gets LoadList as its loader delegate, so every load or refresh
			// of the list passes through LoadList below and updates UnreadNotificationsCount along
			// the way.
			ListViewModel = new ListViewModel<NotificationMessageView>(navigationService,
				authorizationService, cookiesSync, urlNavigationService, connectivityService,
				LoadList, notificationsStatusSource, notificationsSource, autoRefreshService, dbService);
			ListViewModel.EmptyListMessage = Resources.EmptyNotificationsMessage;
		}

		public override void Prepare(bool forceRefreshParameter = true)
		{
			LogContext.Trace();
			// The parameter defaults to true, so a call to Prepare without an argument forces a
			// refresh of the list.
			ListViewModel.LoadListIfNull(forceRefreshParameter);
		}

		public override void ViewAppeared()
		{
			LogContext.Trace();
			base.ViewAppeared();
			// Opened from a notification the screen gets no parameter, so Prepare(bool) never ran.
			if (ListViewModel.LoadListTask == null)
				ListViewModel.LoadListIfNull(true);
		}

		public override void ViewDisappearing()
		{
			LogContext.Trace();
			base.ViewDisappearing();
			// Stops any load still in flight once the screen goes away.
			ListViewModel.CancelListLoading();
		}

		private async Task<NotificationMessageView[]> LoadList(bool forceRefresh, CancellationToken cancellationToken) // it is also needed to refresh unreadNotifications
		{
			// The count is read only after the fetch has finished, so it reflects the state the
			// fetch has just loaded.
			var notifications = await _notificationsSource.GetNotificationsList(forceRefresh, false, cancellationToken).ConfigureAwait(false);
			UnreadNotificationsCount = _notificationsStatusSource.GetNotificationsStatus();
			return notifications;
		}
	}
}
