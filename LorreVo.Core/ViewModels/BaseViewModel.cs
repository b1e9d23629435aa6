/*
 * Two abstract MvvmCross base view models hold the screen logic shared by the app's screens: a
 * connectivity check, navigation to the bug-report and notifications screens, a notification
 * refresh and the unread-notification count. The non-generic class is for screens without a
 * navigation parameter, and the generic class is for screens that receive one through Prepare.
 * Each command is created lazily and wraps a protected handler, so derived classes can call the
 * handler directly. Refresh runs the auto-refresh service on the shared database connection. Only
 * the generic Refresh also reloads the unread count afterwards; non-generic callers read it
 * through GetUnreadNotificationCount.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Threading;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using LoggingServices;
using LorreVo.Core.Contracts.Primitives;
using LorreVo.Core.Contracts.Services;
using LorreVo.Core.Contracts.ViewModels;
using LorreVo.Core.Helpers;

namespace LorreVo.Core.ViewModels
{
    public abstract class BaseViewModel : MvxViewModel, IBaseViewModel
    {
        private readonly IMvxNavigationService _navigationService;
        private readonly IConnectivityService _connectivityService;
        private readonly INotificationsStatusSource _notificationsStatusSource;
        private readonly INotificationsSource _notificationsSource;
        private readonly IAutoRefreshService _autoRefreshService;
        private readonly IDatabaseService _dbService;

        private IMvxCommand _internetCheckCommand;
        private IMvxCommand _openBugReportCommand;
        private IMvxCommand _openNotificationsCommand;

        private string _errorMessage;
        /// <summary>
        /// Starts as true, so no offline state or error is shown before the first connectivity
        /// check runs.
        /// </summary>
        private bool _isInternetAvailable = true;
        private int _unreadNotificationsCount;

        /// <summary>
        /// Built through the IoC container by a field initializer, so every view model instance
        /// gets its own menu before the constructor body runs.
        /// </summary>
        public MenuViewModel Menu { get; } = Mvx.IoCProvider.IoCConstruct<MenuViewModel>();

        public abstract string Title { get; protected set; }

        public abstract string Url { get; protected set; }

        /// <summary>
        /// Static, so one log context is shared by every derived screen and created for the
        /// non-generic type.
        /// </summary>
        protected static readonly ILogContext LogContext = Helpers.LogHelper.CreateContext(typeof(BaseViewModel));

        /// <summary>
        /// The command is created on first access and cached, so bindings that read the property
        /// repeatedly always get the same instance.
        /// </summary>
        public IMvxCommand InternetCheckCommand
            => _internetCheckCommand ?? (_internetCheckCommand = new MvxCommand(OnInternetCheckCommand));

        public IMvxCommand OpenBugReportCommand
            => _openBugReportCommand ?? (_openBugReportCommand = new MvxCommand(OnOpenBugReportCommand));

        public IMvxCommand OpenNotificationsCommand
            => _openNotificationsCommand ?? (_openNotificationsCommand = new MvxCommand(OnOpenNotificationsCommand));

        public string ErrorMessage
        {
            get => _errorMessage;
            // SetProperty raises PropertyChanged only when the new value differs from the stored
            // one.
            set => SetProperty(ref _errorMessage, value);
        }

        public bool IsInternetAvailable
        {
            get => _isInternetAvailable;
            set => SetProperty(ref _isInternetAvailable, value);
        }

        public int UnreadNotificationsCount
        {
            get => _unreadNotificationsCount;
            // Unlike the other properties, this setter raises a change notification on every
            // assignment, even when the count is unchanged.
            set
            {
                _unreadNotificationsCount = value;
                RaisePropertyChanged(() => UnreadNotificationsCount);
            }
        }

        protected BaseViewModel(
            IMvxNavigationService navigationService,
            IConnectivityService connectivityService,
            INotificationsStatusSource notificationsStatusSource,
            INotificationsSource notificationsSource,
            IAutoRefreshService autoRefreshService,
            IDatabaseService dbService)
        {
            _navigationService = navigationService;
            _connectivityService = connectivityService;
            _notificationsStatusSource = notificationsStatusSource;
            _notificationsSource = notificationsSource;
            _autoRefreshService = autoRefreshService;
            _dbService = dbService;
        }

        /// <summary>
        /// IsInternetAvailable must be assigned first, because the ErrorMessage expression reads
        /// it. When offline, ErrorMessage gets the localized no-internet text; when online, it is
        /// cleared to null. The hook runs last and sees both values already updated.
        /// </summary>
        protected void OnInternetCheckCommand()
        {
            IsInternetAvailable = _connectivityService.IsInternetConnectionAvailable;
            ErrorMessage = IsInternetAvailable ? null : Resources.NoInternet;
            CustomActionOnInternetCheck(IsInternetAvailable);
        }

        protected void OnOpenBugReportCommand()
        {
            // Sends the derived screen's current Url and Title, so the bug report identifies the
            // screen it was opened from.
            _navigationService.Navigate<ReportBugViewModel, BugReportInfo>(new BugReportInfo(Url, Title));
        }

        protected void OnOpenNotificationsCommand()
        {
            // The notifications screen always receives false as its parameter.
            _navigationService.Navigate<NotificationsViewModel, bool>(false);
        }

        /// <summary>
        /// Empty by default; derived classes override it to react after every connectivity check.
        /// </summary>
        protected virtual void CustomActionOnInternetCheck(bool isInternetAvailable)
        {
            
        }

        public void Refresh()
        {
            LogContext.Trace("Refreshed");
            try
            {
                // A default CancellationToken can never be canceled, so the refresh cannot be
                // stopped from here. The unread count is not updated by this method.
                _autoRefreshService.RefreshNotificationList(true, new CancellationToken(), _dbService.SharedConnection);
                
            }
            catch (UriFormatException ex)
            {
                // Rethrows the inner exception, or the exception itself when it has none, and keeps
                // its original stack trace.
                ExceptionDispatchInfo.Capture(ex.InnerException ?? ex).Throw();
            }
        }

        /// <summary>
        /// Assigns the source's value through the property, which raises a change notification, and
        /// then returns that same value.
        /// </summary>
        public int GetUnreadNotificationCount()
        {
            UnreadNotificationsCount = _notificationsStatusSource.GetNotificationsStatus();
            return UnreadNotificationsCount;
        }
    }

    /// <summary>
    /// Same as the non-generic base but for screens that receive a TParameter parameter; this copy
    /// does not call CustomActionOnInternetCheck.
    /// </summary>
    public abstract class BaseViewModel<TParameter> : MvxViewModel<TParameter>, IBaseViewModel
    {
        private readonly IMvxNavigationService _navigationService;
        private readonly IConnectivityService _connectivityService;
        private readonly INotificationsStatusSource _notificationsStatusSource;

        private readonly INotificationsSource _notificationsSource;
        private readonly IAutoRefreshService _autoRefreshService;
        private readonly IDatabaseService _dbService;

        private IMvxCommand _internetCheckCommand;
        private IMvxCommand _openBugReportCommand;
        private IMvxCommand _openNotificationsCommand;

        private string _errorMessage;
        private bool _isInternetAvailable = true;
        private int _unreadNotificationsCount;

        public MenuViewModel Menu { get; } = Mvx.IoCProvider.IoCConstruct<MenuViewModel>();

        public abstract string Title { get; protected set; }

        public abstract string Url { get; protected set; }

        /// <summary>
        /// This also uses typeof(BaseViewModel), so log entries from generic screens carry the
        /// non-generic type's context.
        /// </summary>
        protected static readonly ILogContext LogContext = Helpers.LogHelper.CreateContext(typeof(BaseViewModel));

        public IMvxCommand InternetCheckCommand
            => _internetCheckCommand ?? (_internetCheckCommand = new MvxCommand(OnInternetCheckCommand));

        public IMvxCommand OpenBugReportCommand
            => _openBugReportCommand ?? (_openBugReportCommand = new MvxCommand(OnOpenBugReportCommand));

        public IMvxCommand OpenNotificationsCommand
            => _openNotificationsCommand ?? (_openNotificationsCommand = new MvxCommand(OnOpenNotificationsCommand));

        public string ErrorMessage
        {
            get => _errorMessage;
            set => SetProperty(ref _errorMessage, value);
        }

        public bool IsInternetAvailable
        {
            get => _isInternetAvailable;
            set => SetProperty(ref _isInternetAvailable, value);
        }

        public int UnreadNotificationsCount
        {
            get => _unreadNotificationsCount;
            // Uses SetProperty, so a notification is raised only when the count actually changes.
            set => SetProperty(ref _unreadNotificationsCount, value);
        }

        protected BaseViewModel(
            IMvxNavigationService navigationService,
            IConnectivityService connectivityService,
            INotificationsStatusSource notificationsStatusSource,
            INotificationsSource notificationsSource,
            IAutoRefreshService autoRefreshService,
            IDatabaseService dbService)
        {
            _navigationService = navigationService;
            _connectivityService = connectivityService;
            _notificationsStatusSource = notificationsStatusSource;

            _notificationsSource = notificationsSource;
            _autoRefreshService = autoRefreshService;
            _dbService = dbService;
        }

        protected void OnInternetCheckCommand()
        {
            IsInternetAvailable = _connectivityService.IsInternetConnectionAvailable;
            // Sets the same two properties as the non-generic handler, in the same order.
            ErrorMessage = IsInternetAvailable ? null : Resources.NoInternet;
        }

        protected void OnOpenBugReportCommand()
        {
            _navigationService.Navigate<ReportBugViewModel, BugReportInfo>(new BugReportInfo(Url, Title));
        }

        protected void OnOpenNotificationsCommand()
        {
            _navigationService.Navigate<NotificationsViewModel, bool>(false);
        }

        /// <summary>
        /// Discards the parameter; derived screens override Prepare to store what they need from
        /// it.
        /// </summary>
        public override void Prepare(TParameter parameter)
        {
        }
        
        public void Refresh()
        {
            LogContext.Trace("Refreshed");
            try
            {
                _autoRefreshService.RefreshNotificationList(true, new CancellationToken(), _dbService.SharedConnection);
                // Runs only when the refresh returned without throwing, so bound badges show the
                // count from after the refresh.
                UnreadNotificationsCount = _notificationsStatusSource.GetNotificationsStatus();
            }
            catch (UriFormatException ex)
            {
                // Same rethrow as the non-generic Refresh: the inner exception, when present, is
                // thrown with its original stack trace.
                ExceptionDispatchInfo.Capture(ex.InnerException ?? ex).Throw();
            }
        }
        
        public int GetUnreadNotificationCount()
        {
            UnreadNotificationsCount = _notificationsStatusSource.GetNotificationsStatus();
            return UnreadNotificationsCount;
        }
    }
}
