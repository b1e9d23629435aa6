/*
 * Base for screens that need a logged-in user, as the non-generic counterpart of
 * AuthorizedViewModel<T>. Reauthenticate first tries a silent login and copies cookies to storage.
 * If that is refused, it falls back to the login screen and reports whether that succeeded. While
 * the view is visible, it listens for URL navigation requests and acts at once on any request that
 * was already waiting when it appeared. The static NavigateViaUrl is also used by the generic
 * class, so both share one permission-failure path.
 */
using Acr.UserDialogs;
using LoggingServices;
using MvvmCross;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using LorreVo.Core.Contracts.Services;
using LorreVo.Core.Exceptions;
using LorreVo.Core.Helpers;
using LorreVo.Core.Models;
using System;
using System.Threading.Tasks;

namespace LorreVo.Core.ViewModels
{
    public abstract class AuthorizedViewModel : BaseViewModel
    {
        protected readonly IMvxNavigationService NavigationService;
        protected readonly IAuthorizationService _authorizationService;
        protected readonly ICookiesSync _cookiesSync;
        private readonly IUrlNavigationService _urlNavigationService;

        protected AuthorizedViewModel(IMvxNavigationService navigationService, IAuthorizationService authorizationService,
            ICookiesSync cookiesSync, IUrlNavigationService urlNavigationService, IConnectivityService connectivityService, 
            INotificationsStatusSource notificationsStatusSource, INotificationsSource notificationsSource,
            IAutoRefreshService autoRefreshService, IDatabaseService dbService) : 
            base(navigationService, connectivityService, notificationsStatusSource, notificationsSource, autoRefreshService, dbService)
        {
            NavigationService = navigationService;
            _authorizationService = authorizationService;
            _cookiesSync = cookiesSync;
            _urlNavigationService = urlNavigationService;
        }

        /// <summary>
        /// Returns true after a silent login; otherwise returns the login screen's Succeeded value.
        /// A null result counts as false, and exceptions other than UnauthorizedAccessException
        /// propagate to the caller.
        /// </summary>
        protected async Task<bool> Reauthenticate(System.Threading.CancellationToken cancellationToken)
        {
            LogContext.Info(new Log("Reauthenticating..."));
            try
            {
                await _authorizationService.EnsureLoggedIn(cancellationToken).ConfigureAwait(false);
                // Cookies are copied to storage only after EnsureLoggedIn completes without
                // throwing.
                _cookiesSync.SynchronizeCookiesWithStorage();
                return true;
            }
            catch (UnauthorizedAccessException) 
            {
                // The login page asks for credentials only when no cookie is prepared.
                bool shouldLoginWithCredentials = !_authorizationService.HasCookiePrepared;

                // The login screen is awaited with a default token, so cancelling
                // cancellationToken does not end this wait.
                return (await NavigationService.Navigate<LoginViewModel, LoginParams, LoginResult>(new LoginParams(true, null, shouldLoginWithCredentials), null, default).ConfigureAwait(false))?.Succeeded ?? false;
            }
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();
            // Subscribing before the direct call below means a request arriving while the view is
            // shown is handled through the event. The direct call covers one that came in before
            // the view appeared.
            UrlNavigationRequest.OnUrlNavigationRequest += OnUrlNavigationRequestHandler;
            OnUrlNavigationRequestHandler();

            // Refresh runs after any pending URL navigation has been started, not after it has
            // finished.
            Refresh();
        }

        /// <summary>
        /// Handles the event and the appearance check the same way, acting only when a request
        /// string is present.
        /// </summary>
        void OnUrlNavigationRequestHandler()
        {
            var urlRequestString = UrlNavigationRequest.UrlNavigationRequestString;
            if (urlRequestString != null)
            {
                // Reading the request string cleared it, so the link is followed once.
                _ = NavigateViaUrl(_urlNavigationService, urlRequestString);
            }
        }

        /// <summary>
        /// As at start-up, a link to something the user may not see shows the access alert, then home.
        /// </summary>
        internal static async Task NavigateViaUrl(IUrlNavigationService urlNavigationService, string url)
        {
            try
            {
                // The navigation uses no cancellation token, so it cannot be cancelled once
                // started.
                await urlNavigationService.NavigateViaUrl(url, System.Threading.CancellationToken.None).ConfigureAwait(false);
            }
            catch (InsufficientPermissionsException ex)
            {
                // The permission message is shown and awaited before the app is sent to the root
                // view.
                await Mvx.IoCProvider.Resolve<IUserDialogs>().AlertAsync(ex.Message).ConfigureAwait(false);
                await Mvx.IoCProvider.Resolve<IHomeNavigationService>().NavigateToRootView(System.Threading.CancellationToken.None).ConfigureAwait(false);
            }
        }

        public override void ViewDisappeared()
        {
            base.ViewDisappeared();
            // Each appearance adds one subscription, and this removes it. Without it, a hidden
            // view model would keep following navigation requests.
            UrlNavigationRequest.OnUrlNavigationRequest -= OnUrlNavigationRequestHandler;
        }
    }
}
