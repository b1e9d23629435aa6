/*
 * Base for view models that show a web page. It holds the page's Uri, Title and Url, closes itself
 * on the back command and re-authenticates on the unauthorized command. Once a re-authentication
 * task finishes, its continuation raises ReloadOnReauthentication, and AuthorizeTask lets callers
 * await the run in progress.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using WelvaTroCommon.Model.DataViews;
using LorreVo.Core.Contracts.Primitives;
using LorreVo.Core.Contracts.Services;
using LorreVo.Core.Helpers;
using LorreVo.Core.Models;

namespace LorreVo.Core.ViewModels
{
    public abstract class WebViewModel<T> : AuthorizedViewModel<T>
    {
        /// <summary>
        /// Holds the current re-authentication and its cancellation source. Each new run replaces
        /// it.
        /// </summary>
        private TaskHandler _authorizeTaskHandler;

        public event Action ReloadOnReauthentication;

        public AuthorizationInfo AuthorizationInfo { get; }
        /// <summary>
        /// Null before the first re-authentication. After that, callers can await the latest run
        /// through it.
        /// </summary>
        internal Task AuthorizeTask => _authorizeTaskHandler?.WaitForEnd();
        
        public override string Title { get; protected set; }
        public override string Url { get; protected set; }

        #region Commands

        private IMvxCommand _unauthorizedCommand;
        public IMvxCommand UnauthorizedCommand => _unauthorizedCommand ?? (_unauthorizedCommand = new MvxCommand(OnUnauthorizedCommand));

        private IMvxAsyncCommand _backCommand;
        public IMvxAsyncCommand BackCommand => _backCommand ?? (_backCommand = new MvxAsyncCommand(OnBackCommand));

        #endregion

        private Uri _uri;
        /// <summary>
        /// SetProperty raises a change notification only when the new Uri differs from the current
        /// one.
        /// </summary>
        public Uri Uri { get => _uri; set => SetProperty(ref _uri, value); }

        protected WebViewModel(IMvxNavigationService navigationService, IAuthorizationService authorizationService, ICookiesSync cookiesSync, IUserDialogs userDialogs, IUrlNavigationService urlNavigationService, IConnectivityService connectivityService, INotificationsStatusSource notificationsStatusSource, INotificationsSource notificationsSource, IAutoRefreshService autoRefreshService, IDatabaseService dbService)
            : base(navigationService, authorizationService, cookiesSync, userDialogs, urlNavigationService, connectivityService, notificationsStatusSource, notificationsSource, autoRefreshService, dbService)
        {
            // Read once at construction, so this keeps the object the service held at that moment.
            AuthorizationInfo = authorizationService.AuthorizationInfo;
        }

        public override void ViewDisappearing()
        {
            base.ViewDisappearing();
        }

        /// <summary>
        /// A call while a re-authentication still runs is ignored, so overlapping calls raise
        /// ReloadOnReauthentication once.
        /// </summary>
        private void OnUnauthorizedCommand()
        {
            if (_authorizeTaskHandler != null && !_authorizeTaskHandler.IsCompleted)
            {
                return;
            }
            var cts = new CancellationTokenSource();
            _authorizeTaskHandler = new TaskHandler(Reauthenticate(cts.Token), cts);
            // The event is raised from the handler's continuation after the re-authentication task
            // ends, not at the start of the run.
            _authorizeTaskHandler.ContinueWith(() => ReloadOnReauthentication?.Invoke());
        }
        
        private async Task OnBackCommand()
        {
            await NavigationService.Close(this).ConfigureAwait(false);
        }
    }
}
