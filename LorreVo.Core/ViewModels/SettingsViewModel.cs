/*
 * Drives the settings screen and embeds its own menu instance. Delete cache first clears the app
 * cache, then the web view's cached responses, and confirms with an alert. Any exception is logged
 * and swallowed. Send logs hands off to the contact service. The screen refreshes each time it
 * appears.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using LoggingServices;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using LorreVo.Core.Contracts.Services;
using LorreVo.Core.Helpers;

namespace LorreVo.Core.ViewModels
{
	public class SettingsViewModel : BaseViewModel
	{
		private static readonly ILogContext LogContext = LogHelper.CreateContext(typeof(SettingsViewModel));
		private readonly ICacheService _cacheService;
		private readonly IWebViewCacheClearingService _webCacheClearingService;
		private readonly IUserDialogs _userDialogs;
		private readonly IContactService _contactService;
		private IMvxAsyncCommand _deleteCacheCommand;
		private IMvxAsyncCommand _sendLogsCommand;
		public Strings Strings { get; } = Strings.Default;
		public MenuViewModel Menu { get; } = Mvx.IoCProvider.IoCConstruct<MenuViewModel>();

		public override string Title { get; protected set; } = Resources.SettingsLabel;

		public SettingsViewModel(ICacheService cacheService,
			IWebViewCacheClearingService webCacheClearingService, IUserDialogs userDialogs,IContactService contactService,
			IMvxNavigationService navigationService, IConnectivityService connectivityService,
			INotificationsStatusSource notificationsStatusSource, INotificationsSource notificationsSource,
			IAutoRefreshService autoRefreshService, IDatabaseService dbService)
			: base(navigationService, connectivityService, notificationsStatusSource, notificationsSource, autoRefreshService, dbService)
		{
			_cacheService = cacheService;
			_webCacheClearingService = webCacheClearingService;
			_userDialogs = userDialogs;
			_contactService = contactService;
		}

		public override string Url { get; protected set; }

		public IMvxAsyncCommand DeleteCacheCommand => _deleteCacheCommand ??=
			new MvxAsyncCommand(OnDeleteCacheCommand);

		private async Task OnDeleteCacheCommand()
		{
			LogContext.Trace();
			try
			{
				// The app cache is cleared before the web view cache. If either call throws, the
				// later steps and the alert are skipped.
				_cacheService.ClearCache(false);
				_webCacheClearingService.RemoveAllCachedResponses();
				await _userDialogs.AlertAsync(Resources.CacheDeleted).ConfigureAwait(false);
			}
			catch (Exception e)
			{
				// The exception is only logged, so the command completes normally and the user
				// gets no message.
				LogContext.HandledException(e);
			}
		}

		public IMvxAsyncCommand SendLogsCommand => _sendLogsCommand ??=
			new MvxAsyncCommand(OnSendLogsCommand);

		private async Task OnSendLogsCommand()
		{
			LogContext.Trace();
			// Unlike the delete command, this one has no catch, so an exception from SendLogs
			// propagates to the async command.
			await _contactService.SendLogs().ConfigureAwait(false);
		}

		public override void ViewAppeared()
		{
			base.ViewAppeared();
			// Runs the base refresh each time the screen is shown, not only the first time.
			Refresh();
		}
	}
}
