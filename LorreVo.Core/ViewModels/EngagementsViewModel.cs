/*
 * Shows the engagement list by plugging three callbacks into a generic list view model: a loader
 * that fetches engagements and gives each one a rotating accent color, a search that filters and
 * sorts the full list, and a tap handler that navigates to the chosen engagement. When the view
 * appears, a load starts only if no list is held yet. When it disappears, any load in flight is
 * cancelled.
 */
using LoggingServices;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.Navigation;
using LorreVo.Core.Contracts.Primitives;
using LorreVo.Core.Contracts.Services;
using LorreVo.Core.Helpers;
using LorreVo.Core.Contracts.ViewModels;

namespace LorreVo.Core.ViewModels {

    public class EngagementsViewModel : AuthorizedViewModel, IBugReportingSubject {

        private static readonly ILogContext LogContext = LogHelper.CreateContext (typeof (EngagementsViewModel));
        private readonly IEngagementSource _engagementSource;
        private readonly INavigationWithSkipService _navigationWithSkipService;

        /// <summary>
        /// Text attached to bug reports: the view title followed by this screen's URL on a new
        /// line.
        /// </summary>
        public string ReportContext {
            get {
                return Resources.EngagementsViewTitle + ".\nUrl: " + Url;
            }
        }

        #region Page fields
        public override string Title { get; protected set; } = Resources.EngagementsViewTitle;
        public override string Url { get; protected set; } = UrlGeneratorAndParser.GenerateUrl ();

        public IListViewModel<EngagementInfo> ListViewModel { get; internal set; }
        #endregion

        #region Constructor
        public EngagementsViewModel (
            IMvxNavigationService navigationService,
            IEngagementSource engagementSource,
            IAuthorizationService authorizationService,
            ICookiesSync cookiesSync,
            IUrlNavigationService urlNavigationService,
            IConnectivityService connectivityService,
            INotificationsStatusSource notificationsStatusSource,
            INavigationWithSkipService navigationWithSkipService,
            INotificationsSource notificationsSource,
            IAutoRefreshService autoRefreshService,
            IDatabaseService dbService) : base (navigationService, authorizationService, cookiesSync, urlNavigationService, connectivityService, notificationsStatusSource, notificationsSource, autoRefreshService, dbService) {

            _engagementSource = engagementSource;
            // LoadList is handed over as the loader; the list view model stores its result as
            // FullList before it calls Search, so filtering always works on fetched data.
            ListViewModel = new ListViewModel<EngagementInfo> (navigationService, authorizationService, cookiesSync, urlNavigationService, connectivityService, LoadList, notificationsStatusSource, notificationsSource, autoRefreshService, dbService);
            ListViewModel.SearchAction = Search;
            ListViewModel.ElementTappedAction = OnEngagementTapped;
            ListViewModel.EmptyListMessage = Resources.EmptyEngagementList;
            _navigationWithSkipService = navigationWithSkipService;
        }
        #endregion



        #region View lifetime
        public override void ViewAppeared () {
            LogContext.Trace ();
            base.ViewAppeared ();
            ListViewModel.LoadListIfNull ();
        }

        public override void ViewDisappearing () {
            LogContext.Trace ();
            base.ViewDisappearing ();
            ListViewModel.CancelListLoading ();
        }
        #endregion

        #region List view model
        async Task<EngagementInfo[]> LoadList (bool forceRefresh, CancellationToken cancellationToken) {
            var list = await _engagementSource.GetEngagementList(true, cancellationToken).ConfigureAwait (false);

            for (int i = 0; i < list.Length; i++) {
                // Accent colors cycle by position. With three enum names, items 0 to 4 get values
                // 0, 1, 2, 0, 1, so neighbours differ whenever the enum has more than one name.
                list[i].AccentColor = (AccentColors)(i % Enum.GetNames (typeof (AccentColors)).Length);
            }

            return list;
        }

        async Task OnEngagementTapped(EngagementInfo engagement) {
            LogContext.Trace(new Log("Name='{0}', Id={1}", engagement.DisplayName, engagement.Id));
            await _navigationWithSkipService.NavigateAsync(engagement).ConfigureAwait(false);
        }

        /// <summary>
        /// Keeps items whose DisplayName contains the query, ignoring case, so "Rev" keeps "Annual
        /// review". Items with a null DisplayName never match, and a null or empty query keeps
        /// every item.
        /// </summary>
        void Search (string query) {
            LogContext.Trace (new Log ("Query='{0}'", query));

            var list = !string.IsNullOrEmpty (query)
                ? ListViewModel.FullList.Where (s => s.DisplayName?.ToLower ().Contains (query.ToLower ()) ?? false)
                : ListViewModel.FullList;

            // Sorting by Order after filtering gives the same relative order with or without a
            // query; a new collection replaces List instead of editing the old one in place.
            list = list.OrderBy (arg => arg.Order);
            ListViewModel.List = new MvvmCross.ViewModels.MvxObservableCollection<EngagementInfo> (list);
        }
        #endregion
    }
}
