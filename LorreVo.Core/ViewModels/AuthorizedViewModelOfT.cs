/*
 * Generic form of AuthorizedViewModel, for screens that receive a parameter of type T through
 * BaseViewModel<T>. It also exposes IUserDialogs to subclasses. Its login fallback and URL-request
 * handling follow the same steps as the non-generic class. It hands URL navigation to that class's
 * static helper, so permission failures lead to the same alert and return home.
 */
using Acr.UserDialogs;
using LoggingServices;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using LorreVo.Core.Contracts.Services;
using LorreVo.Core.Helpers;
using LorreVo.Core.Models;
using System;
using System.Threading.Tasks;

namespace LorreVo.Core.ViewModels
{
    public abstract class AuthorizedViewModel<T> : BaseViewModel<T>
    {
        protected readonly IMvxNavigationService NavigationService;
        private readonly IAuthorizationService _authorizationService;
        private readonly ICookiesSync _cookiesSync;
        /// <summary>
        /// Protected so subclasses can show dialogs without resolving the service themselves.
        /// </summary>
        protected readonly IUserDialogs UserDialogs;
        private readonly IUrlNavigationService _urlNavigationService;

        protected AuthorizedViewModel(IMvxNavigationService navigationService, IAuthorizationService authorizationService,
            ICookiesSync cookiesSync, IUserDialogs userDialogs, IUrlNavigationService urlNavigationService,
            IConnectivityService connectivityService, INotificationsStatusSource notificationsStatusSource, INotificationsSource notificationsSource,
            IAutoRefreshService autoRefreshService, IDatabaseService dbService) :
            base(navigationService, connectivityService, notificationsStatusSource, notificationsSource, autoRefreshService, dbService)
        {
            NavigationService = navigationService;
            _authorizationService = authorizationService;
            _cookiesSync = cookiesSync;
            UserDialogs = userDialogs;
            _urlNavigationService = urlNavigationService;
        }

        /// <summary>
        /// Returns true after a silent login and cookie sync; otherwise returns the login screen's
        /// Succeeded value, or false if there is no result.
        /// </summary>
        protected async Task<bool> Reauthenticate(System.Threading.CancellationToken cancellationToken)
        {
            LogContext.Info(new Log("Reauthenticating..."));

            try
            {
                await _authorizationService.EnsureLoggedIn(cancellationToken).ConfigureAwait(false);
                _cookiesSync.SynchronizeCookiesWithStorage();
                return true;
            }
            catch (UnauthorizedAccessException)
            {
                // If a cookie is already prepared, the login screen is opened without asking for
                // credentials.
                bool shouldLoginWithCredentials = !_authorizationService.HasCookiePrepared;

                // Unlike the non-generic version, cancellationToken is passed to the login
                // navigation as well as to EnsureLoggedIn.
                return (await NavigationService.Navigate<LoginViewModel, LoginParams, LoginResult>(new LoginParams(true, null, shouldLoginWithCredentials), null, cancellationToken).ConfigureAwait(false))?.Succeeded ?? false;
            }
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();
            // Subscribing and then checking at once covers requests made both before and during
            // the time the view is shown.
            UrlNavigationRequest.OnUrlNavigationRequest += OnUrlNavigationRequestHandler;
            OnUrlNavigationRequestHandler();

            Refresh();
        }

        void OnUrlNavigationRequestHandler()
        {
            var urlRequestString = UrlNavigationRequest.UrlNavigationRequestString;
            if (urlRequestString != null)
            {
                // The returned task is not awaited, so the view model carries on while navigation
                // runs.
                _ = AuthorizedViewModel.NavigateViaUrl(_urlNavigationService, urlRequestString);
            }
        }

        public override void ViewDisappeared()
        {
            base.ViewDisappeared();
            // Removes the subscription added in ViewAppeared, keeping appear and disappear calls
            // paired.
            UrlNavigationRequest.OnUrlNavigationRequest -= OnUrlNavigationRequestHandler;
        }
    }
}
