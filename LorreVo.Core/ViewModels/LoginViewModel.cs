/*
 * Drives the login screen: it checks connectivity, optionally exchanges the typed username and
 * password for a cookies token, then asks the authorization service to begin login. It closes
 * itself with a successful LoginResult once that service reports sign-in. Prepare subscribes to
 * the service's signed-in, error and in-progress events, and CloseWithResult unsubscribes them.
 * The in-progress flag and the status presenter's animation are shared between the credential
 * exchange and those handlers, each side starting or stopping them. ErrorMessage doubles as the
 * failure signal, since the step after the exchange begins login only when it is empty.
 */
using LoggingServices;
using System;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using LorreVo.Core.Contracts.Services;
using LorreVo.Core.Contracts.Other;
using LorreVo.Core.Helpers;
using LorreVo.Core.Models;

namespace LorreVo.Core.ViewModels {
    public class LoginViewModel : MvxViewModel<LoginParams, LoginResult> {
        private static readonly ILogContext LogContext = LogHelper.CreateContext (typeof (LoginViewModel));

        private readonly IMvxNavigationService _navigationService;
        private readonly IAuthorizationService _authorizationService;
        private readonly IConnectivityService _connectivityService;
        private readonly IContactService _contactService;
        private readonly IXamarinEssentials _xamarinEssentials;
        private readonly IComparingVersionsService _comparingVersionsService;
        /// <summary>
        /// Handler of the running credential exchange, or null before the first one; volatile so
        /// every thread reads the latest reference.
        /// </summary>
        private volatile TaskHandler _exchangeCredentialsForCookiesTokenTaskHandler = null;

        /// <summary>
        /// Null until a login with credentials has been started.
        /// </summary>
        internal Task LoginTask {
            get {
                return _exchangeCredentialsForCookiesTokenTaskHandler?.WaitForEnd ();
            }
        }

        #region LoginStatusPresenter
        public ILoginStatusPresenter LoginStatusPresenter { get; set; }
        #endregion



        #region Login credentials
        /// <summary>
        /// This property returns true if both username and password are filled.
        /// </summary>
        public bool AreCredentialsFilled {
            // Also true whenever ShouldLoginWithCredentials is false, because no typed credentials
            // are needed then.
            get {
                return !ShouldLoginWithCredentials || (!(string.IsNullOrEmpty (Username) || string.IsNullOrEmpty (Password)));
            }
        }

        string _username;
        public string Username {
            get { return _username; }
            set {
                SetProperty (ref _username, value);
                // AreCredentialsFilled is computed from both fields and has no setter, so its
                // change is raised by hand from each field's setter.
                RaisePropertyChanged (() => AreCredentialsFilled);
            }
        }

        string _password;
        public string Password {
            get { return _password; }
            set {
                SetProperty (ref _password, value);
                RaisePropertyChanged (() => AreCredentialsFilled);
            }
        }
        #endregion

        #region Background text
        string _errorMessage;
        public string ErrorMessage {
            get { return _errorMessage; }
            set { SetProperty (ref _errorMessage, value); }
        }

        bool _exchangingCredentialsForCookiesTokenInProgress;
        public bool ExchangingCredentialsForCookiesTokenInProgress {
            get { return _exchangingCredentialsForCookiesTokenInProgress; }
            set { SetProperty (ref _exchangingCredentialsForCookiesTokenInProgress, value); }
        }

        #endregion

        #region Internet availability text
        bool _isInternetAvailable = true;
        public bool IsInternetAvailable {
            get { return _isInternetAvailable; }
            set { SetProperty (ref _isInternetAvailable, value); }
        }
        #endregion

        #region Show login dialog options
        bool _shouldLoginWithCredentials;
        public bool ShouldLoginWithCredentials {
            get { return _shouldLoginWithCredentials; }
            set { SetProperty (ref _shouldLoginWithCredentials, value); }
        }
        
        bool _checkMinorVersion;
        public bool CheckMinorVersion {
            get {
                return _checkMinorVersion;
            }
            // Unlike the other setters, this raises a change notification even when the value is
            // unchanged.
            set {
                _checkMinorVersion = value;
                RaisePropertyChanged (() => CheckMinorVersion);
            }
        }
        #endregion

        #region Strings
        public Strings Strings { get; } = Strings.Default;
        #endregion

        #region Commands
        IMvxCommand _loginCommand;
        public IMvxCommand LoginCommand =>
            _loginCommand ?? (_loginCommand = new MvxCommand (OnLoginCommand));

        IMvxCommand _internetCheckCommand;
        public IMvxCommand InternetCheckCommand =>
            _internetCheckCommand ?? (_internetCheckCommand = new MvxCommand (OnInternetCheckCommand));

        IMvxAsyncCommand _sendLogsCommand;
        public IMvxAsyncCommand SendLogsCommand =>
            _sendLogsCommand ?? (_sendLogsCommand = new MvxAsyncCommand (OnSendLogsCommand));




        #endregion

        #region Constructor
        public LoginViewModel (
            IMvxNavigationService navigationService,
            IAuthorizationService authorizationService,
            IConnectivityService connectivityService,
            IContactService contactService,
            IXamarinEssentials xamarinEssentials,
            IComparingVersionsService comparingVersionsService) : base () {
            _navigationService = navigationService;
            _authorizationService = authorizationService;
            _connectivityService = connectivityService;
            _contactService = contactService;
            _xamarinEssentials = xamarinEssentials;
            _comparingVersionsService = comparingVersionsService;

            // The bool is copied once at construction.
            CheckMinorVersion = _comparingVersionsService.CheckedMinorVersionInCurrentSession;
        }
        #endregion



        #region View lifetime
        /// <summary>
        /// Subscribing comes before the null check, so the handlers are attached even without
        /// parameters; they stay attached until CloseWithResult removes them.
        /// </summary>
        public override void Prepare (LoginParams parameter) {
            _authorizationService.SignedIn += SignedInHandler;
            _authorizationService.SigningError += SigningErrorHandler;
            _authorizationService.SigningInProgress += SigningInProgressHandler;

            if (parameter == null)
                return;

            ShouldLoginWithCredentials = parameter.ShouldLoginWithCredentials;

            ErrorMessage = null;
            // A session timeout takes precedence over any message passed in; with neither, the
            // message stays cleared.
            if (parameter.SessionTimeout) {
                ErrorMessage = Resources.SessionTimeoutLogoutMessage;
            } else if (!string.IsNullOrEmpty(parameter.ErrorMessage)) {
                ErrorMessage = parameter.ErrorMessage;
            }

        }

        public override void ViewAppeared () {
            LogContext.Trace ();
            base.ViewAppeared ();
        }

        /// <summary>
        /// Only signals the token of an exchange still running; a finished or never-started
        /// exchange is left alone.
        /// </summary>
        public void CancelLogin () {
            LogContext.Trace ();
            if (_exchangeCredentialsForCookiesTokenTaskHandler != null && !_exchangeCredentialsForCookiesTokenTaskHandler.IsCompleted) {
                _exchangeCredentialsForCookiesTokenTaskHandler.Cancel();
            }
        }

        async void SignedInHandler () {
            // Closing comes before stopping the animation. A login view model whose screen was
            // already shown for another one (a single-task screen) has no presenter.
            await CloseWithResult().ConfigureAwait (false);
            if (LoginStatusPresenter != null) {
                await LoginStatusPresenter.Stop().ConfigureAwait(false);
            }
        }

        async void SigningInProgressHandler () {
            // Both checks keep repeated progress events from raising the flag again or restarting
            // an animation that is already running.
            if (!ExchangingCredentialsForCookiesTokenInProgress) {
                ExchangingCredentialsForCookiesTokenInProgress = true;
            }

            if (LoginStatusPresenter != null && !LoginStatusPresenter.IsAnimating) {
                await LoginStatusPresenter.Start ().ConfigureAwait (false);
            }
        }

        /// <summary>
        /// Shows the generic message whatever the cause of the service's error.
        /// </summary>
        async void SigningErrorHandler () {
            ErrorMessage = Resources.LoginErrorGeneric;
            // Ends what the progress handler started.
            ExchangingCredentialsForCookiesTokenInProgress = false;
            if (LoginStatusPresenter != null) {
                await LoginStatusPresenter.Stop ().ConfigureAwait (false);
            }
        }

        /// <summary>
        /// Unsubscribing before the close means events raised after this point no longer reach
        /// these handlers.
        /// </summary>
        async Task CloseWithResult () {
            _authorizationService.SignedIn -= SignedInHandler;
            _authorizationService.SigningError -= SigningErrorHandler;
            _authorizationService.SigningInProgress -= SigningInProgressHandler;
            await _navigationService.Close (this, new LoginResult(true)).ConfigureAwait (false);
        }
        #endregion

        #region Check connectivity
        /// <summary>
        /// Also the first step of OnLoginCommand; an offline result sets the no-internet message.
        /// </summary>
        private void OnInternetCheckCommand () {
            IsInternetAvailable = _connectivityService.IsInternetConnectionAvailable;
            ErrorMessage = IsInternetAvailable ? null : Resources.NoInternet;
        }
        #endregion

        private async Task OnSendLogsCommand () {
            LogContext.Trace ();
            await _contactService.SendLogs ().ConfigureAwait (false);
        }

        #region Check login credentials and start login task
        private void OnLoginCommand () {
            LogContext.Trace ();

            // Being offline stops the login here, before ErrorMessage is cleared, so the
            // no-internet message stays shown.
            OnInternetCheckCommand ();
            if (!IsInternetAvailable) {
                LogContext.Info (new Log ("No internet connection"));
                return;
            }

            ErrorMessage = null;

            if (ShouldLoginWithCredentials) {
                // A second tap while an exchange is running is ignored.
                if (_exchangeCredentialsForCookiesTokenTaskHandler != null && !_exchangeCredentialsForCookiesTokenTaskHandler.IsCompleted) {
                    return;
                }

                var tokenSource = new CancellationTokenSource ();
                _exchangeCredentialsForCookiesTokenTaskHandler = new TaskHandler (ExchangeCredentialsForCookiesToken (tokenSource.Token), tokenSource, true);
                // The continuation begins login only if ErrorMessage is still empty; it was
                // cleared just above, so only a failure recorded during the exchange stops it.
                _exchangeCredentialsForCookiesTokenTaskHandler.ContinueWith (() => {
                    if (string.IsNullOrEmpty(ErrorMessage)) {
                        _authorizationService.BeginLogin ();
                    }
                });
            } else {
                // Without typed credentials the authorization service handles the whole login, and
                // its events drive the screen from here.
                _authorizationService.BeginLogin ();
            }
        }

        /// <summary>
        /// Starts the status animation, runs the exchange, and shows success or failure. On success
        /// it stores the trimmed credentials. The progress flag is raised first and cleared at the
        /// end.
        /// </summary>
        private async Task ExchangeCredentialsForCookiesToken (CancellationToken cancelationToken) {
            ExchangingCredentialsForCookiesTokenInProgress = true;
            bool wasSuccessful = false;

            await LoginStatusPresenter.Start();

            try {
                await Task.Run(async () => {
                    // Null fields become empty strings so Trim cannot fail; the service gets
                    // trimmed values, so " name " is sent as "name".
                    if (Username == null)
                        Username = "";
                    if (Password == null)
                        Password = "";
                    await _authorizationService.ExchangeCredentialsForCookiesToken (Username.Trim(), Password.Trim(), cancelationToken).ConfigureAwait(false);
                });

                await LoginStatusPresenter.ShowSuccess();
                wasSuccessful = true;
            } catch (UnauthorizedAccessException) {
                // the user did not enter a correct email and password
                LogContext.Info (new Log ("Login failed."));
                await LoginStatusPresenter.ShowFail ();
                ErrorMessage = Resources.LoginErrorCredentials;
            } catch (TimeoutException) {
                LogContext.Info (new Log ("Login timeout."));
                await LoginStatusPresenter.ShowFail();
                ErrorMessage = Resources.LoginErrorGeneric;
            } catch (TaskCanceledException) {
                LogContext.Info (new Log ("Login canceled."));
                await LoginStatusPresenter.ShowFail ();
                ErrorMessage = Resources.LoginErrorGeneric;
            } catch (Exception e) {
                // Any other failure, such as an unreachable server, fails the same way.
                LogContext.HandledException (e);
                await LoginStatusPresenter.ShowFail ();
                ErrorMessage = Resources.LoginErrorGeneric;
            }

            // Runs only after a successful exchange: it removes the manual-logout preference and
            // saves the same trimmed values that were sent.
            if (wasSuccessful) {
                _xamarinEssentials.PreferencesRemove(Helpers.Constants.PreferencesLogoutManual);
                try {
                    await _xamarinEssentials.SecureStorageSetAsync(Helpers.Constants.StorageKeyUserLogin,Username.Trim());
                    await _xamarinEssentials.SecureStorageSetAsync(Helpers.Constants.StorageKeyUserPassword,Password.Trim());
                } catch (Exception e) {
                    LogContext.Warn(new Log("Error while saving username and password: " + e));
                }
            }

            // Reached after success or after any failure caught above, so the flag set at the
            // start does not stay raised.
            ExchangingCredentialsForCookiesTokenInProgress = false;
        }
        #endregion
    }
}
