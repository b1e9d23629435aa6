/*
 * Holds a loadable, searchable list for a screen, with loading, searching and tapping supplied as
 * callbacks by its owner. A load runs the loader callback, keeps the result as FullList, copies it
 * into the bound List and re-applies the current query through the search callback. Failures
 * become an empty List with an ErrorMessage. A null List means nothing has been loaded yet, and
 * LoadListIfNull, the refresh commands and cancellation all work from that and from the current
 * task handler. A flag raised during loading keeps query changes from searching before the new
 * data is in place.
 */
using LoggingServices;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using LorreVo.Core.Contracts.Services;
using LorreVo.Core.Contracts.Other;
using LorreVo.Core.Exceptions;
using LorreVo.Core.Helpers;
using LorreVo.Core.Contracts.ViewModels;

namespace LorreVo.Core.ViewModels {
    public class ListViewModel<T> : AuthorizedViewModel, IListViewModel<T> {
        private static readonly ILogContext LogContext = LogHelper.CreateContext (typeof (ListViewModel<T>));

        /// <summary>
        /// Handler of the current load; null before the first load and after CancelListLoading.
        /// Starting a new load replaces it.
        /// </summary>
        private TaskHandler _loadListTaskHandler = null;
        private bool _isListRefreshing = false;
        private Func<bool, CancellationToken, Task<T[]>> _listLoadingAction;

        public bool isRefreshed = false;

        /// <summary>
        /// Null when no load has been started or the last one was cancelled, so callers must check
        /// before awaiting.
        /// </summary>
        public Task LoadListTask {
            get {
                return _loadListTaskHandler?.WaitForEnd ();
            }
        }

        #region Items list
        public T[] FullList { get; private set; }

        #endregion

        #region Page fields
        public override string Title { get; protected set; }
        public override string Url { get; protected set; }

        public IListRefreshPresenter ListRefreshPresenter { get; set; }
        public string EmptyListMessage { get; set; } // Message shown when no items are in the list view model.

        public Action<string> SearchAction { get; set; } // Callback for search method
        public Func<T, Task> ElementTappedAction { get; set; } // Callback for element tapping

        #endregion

        #region Constructor
        public ListViewModel (
            IMvxNavigationService navigationService,
            IAuthorizationService authorizationService,
            ICookiesSync cookiesSync,
            IUrlNavigationService urlNavigationService,
            IConnectivityService connectivityService,
            Func<bool, CancellationToken, Task<T[]>> listLoadingAction,
            INotificationsStatusSource notificationsStatusSource,
            INotificationsSource notificationsSource,
            IAutoRefreshService autoRefreshService,
            IDatabaseService dbService) : base (navigationService, authorizationService, cookiesSync, urlNavigationService, connectivityService, notificationsStatusSource, notificationsSource, autoRefreshService, dbService) {
            _listLoadingAction = listLoadingAction;
        }

        #endregion

        #region List Commands

        /// <summary>
        /// Only the null check guards this: a List set empty by a failed load counts as loaded and
        /// is not fetched again here.
        /// </summary>
        public void LoadListIfNull(bool forceRefresh = false) {
            if(List == null) {
                RunLoadListTask(forceRefresh);
            }
        }

        private void RunLoadListTask(bool forceRefresh) {
            var tokenSource = new CancellationTokenSource ();
            _loadListTaskHandler = new TaskHandler (LoadList (forceRefresh, tokenSource.Token), tokenSource, false);
        }

        public void CancelListLoading () {
            _loadListTaskHandler?.Cancel ();
            _loadListTaskHandler = null;
        }

        public async Task LoadList (bool forceRefresh, CancellationToken cancellationToken) {
            LogContext.Trace();

            try {
                _isListRefreshing = true;
                FullList = await _listLoadingAction?.Invoke (forceRefresh, cancellationToken);
                List = new MvvmCross.ViewModels.MvxObservableCollection<T> (FullList);
                // Runs after List is set and while _isListRefreshing is still true, so a query
                // typed during the load is applied once, here, to the fresh data.
                Search (SearchQuery);

                // An empty result is reported through ErrorMessage using EmptyListMessage; a
                // result with any items clears the message.
                ErrorMessage = FullList.Length == 0
                    ? EmptyListMessage
                    : null;
                _isListRefreshing = false;
                ListRefreshPresenter?.EndRefreshing();
            } catch (Exception e) {
                
                // Cleared in every outcome so search keeps working after a failed load, and so is
                // the pull-to-refresh indicator.
                _isListRefreshing = false;
                ListRefreshPresenter?.EndRefreshing();

                var wrapped = e.UnwrapException ();
                switch (wrapped) {
                    case UnauthorizedAccessException _:
                        // After a successful reauthentication the load starts again as a new task
                        // with the same forceRefresh; otherwise List keeps its previous value.
                        if (await Reauthenticate (cancellationToken))
                            RunLoadListTask(forceRefresh);

                        break;
            
                    case InsufficientPermissionsException _:
                        LogContext.Info(new Log("Access Denied"));

                        // An empty, non-null List marks the screen as loaded, so LoadListIfNull
                        // will not retry until a refresh command runs.
                        List = new MvvmCross.ViewModels.MvxObservableCollection<T>();
                        ErrorMessage = Resources.AccessDenied;
                        break;
                    case NoInternetConnectionException _:
                        LogContext.Info (new Log ("No Internet connection."));

                        List = new MvvmCross.ViewModels.MvxObservableCollection<T>();
                        ErrorMessage = Resources.NoInternet;
                        break;
                    case OperationCanceledException _ when cancellationToken.IsCancellationRequested:
                        // Cancelled because the screen went away: List stays null, so the screen
                        // loads again when it comes back.
                        break;
                    default:
                        LogContext.HandledException(wrapped);

                        List = new MvvmCross.ViewModels.MvxObservableCollection<T>();
                        ErrorMessage = Resources.LoadError;
                        break;
                }
            }
        }

        IMvxCommand _refreshTappedCommand;
        /// <summary>
        /// Created on first read and cached, so every later read returns the same command object.
        /// </summary>
        public IMvxCommand RefreshTappedCommand =>
            _refreshTappedCommand ?? (_refreshTappedCommand = new MvxCommand (OnRefreshTappedCommand));

        void OnRefreshTappedCommand () {
            LogContext.Trace ();

            // A tap while a load is still running is ignored rather than starting a second load.
            if (_loadListTaskHandler != null && !_loadListTaskHandler.IsCompleted) {
                return;
            }

            // Clearing List and ErrorMessage drops the old items and message before the forced
            // reload; the gesture refresh below leaves them in place.
            ErrorMessage = null;
            List = null;
            var tokenSource = new CancellationTokenSource ();
            _loadListTaskHandler = new TaskHandler (LoadList (true, tokenSource.Token), tokenSource, false);
            Refresh();
        }

        IMvxCommand _refreshGestureCommand;
        public IMvxCommand RefreshGestureCommand =>
            _refreshGestureCommand ?? (_refreshGestureCommand = new MvxCommand (OnRefreshGestureCommand));

        /// <summary>
        /// Same forced reload as the tap command, except the current items and message stay in
        /// place while it runs.
        /// </summary>
        public void OnRefreshGestureCommand () {
            LogContext.Trace();

            if (_loadListTaskHandler != null && !_loadListTaskHandler.IsCompleted) {
                return;
            }

            var tokenSource = new CancellationTokenSource ();
            _loadListTaskHandler = new TaskHandler (LoadList (true, tokenSource.Token), tokenSource, false);
            Refresh();
        }

        IMvxAsyncCommand<T> _elementTappedCommand;
        public IMvxAsyncCommand<T> ElementTappedCommand =>
            _elementTappedCommand ?? (_elementTappedCommand = new MvxAsyncCommand<T> (OnElementTappedCommand));

        /// <summary>
        /// Returns null when no tap callback has been set.
        /// </summary>
        Task OnElementTappedCommand (T element) {
            return ElementTappedAction?.Invoke (element);
        }
        #endregion

        #region List properties
        MvxObservableCollection<T> _list;
        public MvxObservableCollection<T> List {
            get { return _list; }
            set { SetProperty (ref _list, value); }
        }

        string _searchQuery;

        /// <summary>
        /// Each change searches at once, except during a load; LoadList then applies the stored
        /// query itself once the data has arrived.
        /// </summary>
        public string SearchQuery {
            get { return _searchQuery; }
            set {
                LogContext.Trace ();
                SetProperty (ref _searchQuery, value);
                if (!_isListRefreshing) {
                    Search (value);
                }
            }
        }
        #endregion

        #region Search
        /// <summary>
        /// Does nothing until a first load has set FullList; a query set earlier is kept and
        /// applied by LoadList.
        /// </summary>
        public void Search (string query) {
            if (FullList != null)
                SearchAction?.Invoke (query);
        }

        #endregion
    }
}
