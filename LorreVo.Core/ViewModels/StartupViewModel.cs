/*
 * Runs the app's startup screen. It sets up the database, checks the app version once per session,
 * then signs in and routes the user onward. Sign-in first tries a silent login, then exchanges
 * stored credentials for a cookie token, and as a last resort opens the login screen. After a
 * successful login it updates the cache, sends the push registration token, loads notifications
 * and opens either the root view or a pending deep link. Leaving the screen cancels both the
 * version check and the login flow. A restored connection restarts from the version check.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using LoggingServices;
using Newtonsoft.Json;
using LorreVo.Core.Helpers;
using LorreVo.Core.Contracts.Services;
using LorreVo.Core.Exceptions;
using LorreVo.Core.Models;
using MvvmCross.Navigation;
using MvvmCross.Commands;

namespace LorreVo.Core.ViewModels
{
	public class StartupViewModel : BaseViewModel
	{
		private static readonly ILogContext LogContext = LogHelper.CreateContext(typeof(StartupViewModel));

		private readonly IMvxNavigationService _navigationService;
		private readonly IHomeNavigationService _homeNavigationService;
		private readonly IUrlNavigationService _urlNavigationService;
		private readonly IUserDialogs _userDialogs;
		private readonly IContactService _contactService;
		private readonly ISummarySource _summarySource;
		private readonly ICacheService _cacheService;
		private readonly IDbInitService _dbInitService;
		private readonly IAuthorizationService _authorizationService;
		private readonly IXamarinEssentials _xamarinEssentials;
		private readonly IConnectivityService _connectivityService;
		private readonly IComparingVersionsService _comparingVersionsService;
		private readonly INotificationsSource _notificationsSource;
        private readonly IFirebaseTokenHandlerService _firebaseTokenHandlerService;

        /// <summary>
        /// Stops a second LoginFlow from starting. CancelLogin clears it, so a later RunLoginFlow
        /// can start one again.
        /// </summary>
        private bool _loginStarted;
		private TaskHandler _loginTaskHandler;
		private TaskHandler _checkVersionTaskHandler;

		/// <summary>
		/// Null until a login flow has started. Callers can await the running flow through it.
		/// </summary>
		internal Task LoginTask => _loginTaskHandler?.WaitForEnd();

		public Strings Strings { get; } = Strings.Default;

		public override string Title { get; protected set; }

		public override string Url { get; protected set; }

		private bool _isLoading;
		public bool IsLoading
		{
			get => _isLoading;
			set => SetProperty(ref _isLoading, value);
		}

		private IMvxAsyncCommand _sendLogsCommand;
		public IMvxAsyncCommand SendLogsCommand => _sendLogsCommand ?? (_sendLogsCommand = new MvxAsyncCommand(OnSendLogsCommand));

		public StartupViewModel(IMvxNavigationService navigationService,
			IHomeNavigationService homeNavigationService,
			IAuthorizationService authorizationService,
			IUrlNavigationService urlNavigationService,
			IUserDialogs userDialogs,
			IContactService contactService,
			ISummarySource summarySource,
			ICacheService cacheService,
			IDbInitService dbInitService,
			IConnectivityService connectivityService,
			IXamarinEssentials xamarinEssentials,
			IComparingVersionsService comparingVersionsService,
			INotificationsSource notificationsSource,
			INotificationsStatusSource notificationsStatusSource,
			IFirebaseTokenHandlerService firebaseTokenHandlerService,
			IAutoRefreshService autoRefreshService,
            IDatabaseService dbService
        )
			: base(navigationService, connectivityService, notificationsStatusSource, notificationsSource, autoRefreshService, dbService)
		{
			_homeNavigationService = homeNavigationService;
			_navigationService = navigationService;
			_urlNavigationService = urlNavigationService;
			_userDialogs = userDialogs;
			_contactService = contactService;
			_summarySource = summarySource;
			_cacheService = cacheService;
			_dbInitService = dbInitService;
			_authorizationService = authorizationService;
			_xamarinEssentials = xamarinEssentials;
			_connectivityService = connectivityService;
			_comparingVersionsService = comparingVersionsService;
			_notificationsSource = notificationsSource;
            _firebaseTokenHandlerService = firebaseTokenHandlerService;
        }

		public override Task Initialize()
		{
			return _dbInitService.InitializeDb();
		}

		public override void ViewDisappearing()
		{
			base.ViewDisappearing();

			// Both the version check and the login flow are cancelled and dropped when the view
			// goes away, including when it moves to the login screen. CancelLogin also clears
			// _loginStarted.
			CancelCheckingVersion();
			CancelLogin();
		}

		public override void ViewAppeared()
		{
			base.ViewAppeared();

			CheckVersion();
		}

		private void CheckVersion()
		{
			// Once the major version has been checked this session, the comparison is skipped and
			// login starts at once.
			if (_comparingVersionsService.CheckedMajorVersionInCurrentSession)
			{
				RunLoginFlow();
				return;
			}

			var cts = new CancellationTokenSource();
			IsLoading = true;
			// The comparison runs under its own CancellationTokenSource, so CancelCheckingVersion
			// can stop it. The continuation hides the spinner and chooses between login, the
			// internet check and an error message.
			_checkVersionTaskHandler = new TaskHandler(_comparingVersionsService.CompareCurrentAndTheNewestVersion(cts.Token), cts);
			_checkVersionTaskHandler.ContinueWith(() =>
			{
				IsLoading = false;
				EnsureCheckedVersion();
			});
		}

		public void EnsureCheckedVersion()
		{
			// Failing with connectivity available shows the error, whose retry checks again.
			if (!_comparingVersionsService.CheckedMajorVersionInCurrentSession)
			{
				// With no connection, the internet check runs. When it reports a connection,
				// CustomActionOnInternetCheck calls CheckVersion again.
				if (!_connectivityService.IsInternetConnectionAvailable)
				{
					OnInternetCheckCommand();
					return;
				}
				ErrorMessage = Resources.ErrorComparingVersions;
				return;
			}

			RunLoginFlow();
		}

		private void RunLoginFlow()
		{
			// Calls made while a flow is started are ignored. For example, ViewAppeared and a
			// later EnsureCheckedVersion can both reach here, but only one flow starts.
			if (!_loginStarted)
			{
				_loginStarted = true;
				var cts = new CancellationTokenSource();
				_loginTaskHandler = new TaskHandler(LoginFlow(cts.Token), cts);
			}
		}

		private void CancelCheckingVersion()
		{
			_checkVersionTaskHandler?.Cancel();
			_checkVersionTaskHandler = null;
		}

		private void CancelLogin()
		{
			_loginStarted = false;
			_loginTaskHandler?.Cancel();
			_loginTaskHandler = null;
		}

        #region Login

        private async Task OnSendLogsCommand()
		{
			LogContext.Trace();
			await _contactService.SendLogs().ConfigureAwait(false);
		}

		private async Task LoginFlow(CancellationToken cancellationToken)
		{
			IsLoading = true;
			LoginResult result = null;
            try
            {
                // A silent login runs with the flow's token. Any exception only gets logged and
                // leaves result null, which counts as failure.
                await _authorizationService.EnsureLoggedIn(cancellationToken).ConfigureAwait(false);
                result = new LoginResult(true);
            }
            catch (UnauthorizedAccessException e)
            {
                LogContext.HandledException(e);
            }
            catch (Exception e)
            {
                LogContext.HandledException(e);
            }

			if (result?.Succeeded != true) 
			{
				IsLoading = false;
				// On failure the spinner is hidden while the stored credentials are exchanged for
				// a cookie token.
				bool wasTokenExchanged = await ExchangeCredentialsForCookiesTokenInBackground(cancellationToken).ConfigureAwait(false);

				// Both conditions hold after CancelLogin. For example, the exchange found no
				// connection and cancelled this flow, so the flow ends here and the internet check
				// takes over.
				if (cancellationToken.IsCancellationRequested && !_loginStarted)
				{
					return;
				}

				// if the server does not support cookies, force the user to manually login
				// go the manual route also if we failed to exchange the credentials in background
				if(_authorizationService.UsesOAuth || !wasTokenExchanged)
				{
					// Navigate waits until the login screen closes and returns its result, which
					// can be null. A null or failed result skips the success branch and reaches
					// IsLoading = false at the end.
					result = await _navigationService.Navigate<LoginViewModel, LoginParams, LoginResult>(new LoginParams(false, null, !wasTokenExchanged), null).ConfigureAwait(false);
				}
				else
				{
					result = new LoginResult(wasTokenExchanged);
				}

				// Set again because leaving this view for the login screen ran CancelLogin, which
				// cleared it. While it is set, RunLoginFlow starts no second flow when this view
				// appears again.
				_loginStarted = true;
				IsLoading = true;
			}

			// performs the url navigation request if it exists
			if (result?.Succeeded == true)
			{
                try
                {
                    // Cache work runs on the thread pool with CancellationToken.None, so
                    // cancelling the flow does not stop it. A failure is logged and the flow goes
                    // on.
                    await Task.Run(async () =>
                    {
                        _cacheService.OnLoggedIn(_authorizationService.AuthorizationInfo?.User);

                        if (await _summarySource.NeedsCacheRefreshing(cancellationToken: CancellationToken.None).ConfigureAwait(false))
                        {
                            _cacheService.ClearCache(true);
                        }
                    });
                }
                catch (Exception e)
                {
                    LogContext.HandledException(e);
                }

                // Not wrapped in try/catch, so a failure here ends the flow before notifications
                // and navigation, and IsLoading stays true. The flow's token is already cancelled
                // when the login screen was shown, so the token is sent with CancellationToken.None.
                await _firebaseTokenHandlerService.SendRegistrationTokenToServer(CancellationToken.None).ConfigureAwait(false);

                try
                {
                    // Loads notifications with the flow's token. Any failure, cancellation
                    // included, is logged and navigation still happens.
                    await _notificationsSource.GetNotificationsList(true, true, cancellationToken).ConfigureAwait(false);
                }
                catch (Exception e)
                {
                    LogContext.HandledException(e);
                }

                // The pending deep link picks the target. No link opens the root view, the
                // notifications path opens the root with notifications, and any other URL goes
                // through DeepNavigate. Every branch returns, so IsLoading stays true after a
                // successful login.
                var deepNavigationUrl = UrlNavigationRequest.UrlNavigationRequestString;

                switch (deepNavigationUrl)
                {
                    case null:
                        await _homeNavigationService.NavigateToRootView(CancellationToken.None).ConfigureAwait(false);
                        return;
                    case Helpers.Constants.NotificationsDataPath:
                        // Always open Alerts screen
                        await _homeNavigationService.NavigateToRootView(CancellationToken.None, withNotifications: true).ConfigureAwait(false);
                        return;
                    default:
                        await DeepNavigate(deepNavigationUrl, CancellationToken.None).ConfigureAwait(false);
                        return;
                }
			}

			// Reached only when no login succeeded, for example when the login screen returned
			// null or a failed result.
			IsLoading = false;
		}

		private async Task<bool> ExchangeCredentialsForCookiesTokenInBackground(CancellationToken cancellationToken)
		{
            // After a manual logout the stored credentials are not used. Returning false sends the
            // user to the login screen.
            if (_xamarinEssentials.PreferencesGet(Helpers.Constants.PreferencesLogoutManual, false))
                return false;

			LogContext.Trace();

			IsLoading = true;
			string username = await _xamarinEssentials.SecureStorageGetAsync(Helpers.Constants.StorageKeyUserLogin).ConfigureAwait(false);
			string password = await _xamarinEssentials.SecureStorageGetAsync(Helpers.Constants.StorageKeyUserPassword).ConfigureAwait(false);

			try
			{
                // Returns true only when the exchange completes. Every caught exception leads to
                // false.
                await _authorizationService.ExchangeCredentialsForCookiesToken(username, password, cancellationToken).ConfigureAwait(false);
                return true;
            }
			catch (UnauthorizedAccessException e)
			{
				LogContext.HandledException(e);
			}
			catch (TimeoutException e)
			{
				LogContext.HandledException(e);
			}
			catch (Exception e)
			{
                LogContext.HandledException(e);
                // Only the generic branch checks connectivity. If offline, it cancels this same
                // login flow and starts the internet check, so LoginFlow returns early instead of
                // opening the login screen.
                if (!_connectivityService.IsInternetConnectionAvailable)
                {
                    CancelLogin();
                    OnInternetCheckCommand();
                }
            }

			return false;
		}

		#endregion

		protected override void CustomActionOnInternetCheck(bool isInternetAvailable)
		{
			// A restored connection restarts the startup sequence from the version check.
			if (isInternetAvailable)
			{
				CheckVersion();
			}
		}

		// Navigate to specific page, if not possible go to root.
		private async Task DeepNavigate(string url, CancellationToken cancellationToken)
		{
			try
			{
				// A false result means the URL could not be opened, and the root view is shown
				// instead.
				bool navigatedViaUrl = await _urlNavigationService.NavigateViaUrl(url, cancellationToken).ConfigureAwait(false);
				if (!navigatedViaUrl)
				{
					await _homeNavigationService.NavigateToRootView(cancellationToken).ConfigureAwait(false);
				}
			}
			catch (Exception ex)
			{
				// unpack the real exception
				var reason = ex.UnwrapException();

				if (reason is UnauthorizedAccessException)
				{
					// session id expired, a user should try to log in again.
					await LoginFlow(cancellationToken).ConfigureAwait(false);
				}
				else if(reason is InsufficientPermissionsException)
				{
					// The alert shows the outer exception's message, not the unwrapped one's,
					// before falling back to the root view.
					await _userDialogs.AlertAsync(ex.Message).ConfigureAwait(false);
					await _homeNavigationService.NavigateToRootView(cancellationToken).ConfigureAwait(false);
				}
				else
				{
					await _homeNavigationService.NavigateToRootView(cancellationToken).ConfigureAwait(false);
				}
			}
		}
	}
}
