/*
 * Lists the dashboards of one engagement, with search and tap-to-open. Prepare stores the
 * engagement id, title and generated Url before the view appears. The list view model then loads
 * through LoadList, which fetches the boards for that id and gives each one a cycling accent
 * color. Searching filters and sorts the loaded full list without fetching again. Leaving the view
 * cancels any load that is still in progress.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using LoggingServices;
using WelvaTroCommon.Model.DataViews;
using LorreVo.Core.Contracts.Primitives;
using LorreVo.Core.Contracts.Services;
using LorreVo.Core.Contracts.ViewModels;
using LorreVo.Core.Helpers;

namespace LorreVo.Core.ViewModels
{
    public class BoardsViewModel : AuthorizedViewModel<EngagementInfo>, IBugReportingSubject
    {
        private static readonly ILogContext LogContext = Helpers.LogHelper.CreateContext(typeof(BoardsViewModel));

        private readonly IBoardSource _boardSource;
        private readonly INavigationWithSkipService _navigationWithSkipService;

        /// <summary>
        /// Stays 0 until Prepare receives a non-null engagement, and LoadList uses whatever value
        /// is stored here.
        /// </summary>
        private int _engagementInfoId;

        public string ReportContext => "Dashboards list for engagement " + Title + ". \n Url: " + Url + ".";
        public override string Title { get; protected set; }
        public override string Url { get; protected set; }
        public IListViewModel<DashboardInfo> ListViewModel { get; internal set; }

        public BoardsViewModel(
            IMvxNavigationService navigationService,
            IBoardSource boardSource,
            IAuthorizationService authorizationService,
            ICookiesSync cookiesSync,
            IUserDialogs userDialogs,
            IUrlNavigationService urlNavigationService,
            IConnectivityService connectivityService,
            INotificationsStatusSource notificationsStatusSource,
            INavigationWithSkipService navigationWithSkipService,
            INotificationsSource notificationsSource,
            IAutoRefreshService autoRefreshService,
            IDatabaseService dbService)
            : base(
                navigationService,
                authorizationService,
                cookiesSync,
                userDialogs,
                urlNavigationService,
                connectivityService,
                notificationsStatusSource,
                notificationsSource,
                autoRefreshService,
                dbService)
        {
            _boardSource = boardSource;
            // The list view model takes LoadList as its loader and calls back into Search and
            // OnBoardTapped, so filtering and navigation stay in this class while the list handles
            // loading state and the empty-list message.
            ListViewModel = new ListViewModel<DashboardInfo>(
                navigationService,
                authorizationService,
                cookiesSync,
                urlNavigationService,
                connectivityService,
                LoadList,
                notificationsStatusSource,
                notificationsSource,
                autoRefreshService,
                dbService)
            {
                SearchAction = Search,
                ElementTappedAction = OnBoardTapped,
                EmptyListMessage = Resources.EmptyBoardList
            };
            _navigationWithSkipService = navigationWithSkipService;
        }

        public override void ViewAppeared()
        {
            LogContext.Trace();
            base.ViewAppeared();
            // Called on every appearance with false; whether a load actually happens is decided by
            // the list view model.
            ListViewModel.LoadListIfNull(false);
        }

        public override void ViewDisappearing()
        {
            LogContext.Trace();
            base.ViewDisappearing();
            // Stops a load still in progress when the user leaves, so its results are not applied
            // to a hidden screen.
            ListViewModel.CancelListLoading();
        }

        private async Task<DashboardInfo[]> LoadList(bool forceRefresh, CancellationToken cancellationToken)
        {
            // Passes true to the board source along with the list's cancellation token.
            var boards = await _boardSource.GetBoards(_engagementInfoId, true, cancellationToken).ConfigureAwait(false);
            // Colors cycle by index: if AccentColors has 3 names, boards 0 to 4 get values 0, 1,
            // 2, 0 and 1. The cast relies on the enum's values running from 0 without gaps.
            for (var i = 0; i < boards.Length; i++)
                boards[i].AccentColor = (AccentColors)(i % Enum.GetNames(typeof(AccentColors)).Length);
            return boards;
        }

        /// <summary>
        /// A null parameter returns early and leaves the id, Title and Url unchanged.
        /// </summary>
        public override void Prepare(EngagementInfo parameter)
        {
            LogContext.Trace();
            if (parameter == null)
                return;
            _engagementInfoId = parameter.Id;
            Title = parameter.DisplayName;
            Url = UrlGeneratorAndParser.GenerateUrl(parameter.Id);
        }

        private async Task OnBoardTapped(DashboardInfo board)
        {
            LogContext.Trace(new Log("Name='{0}', Id={1}", board.DisplayName, board.Id));
            // Passes false as the second argument, unlike the summary screen's open command.
            await _navigationWithSkipService.NavigateAsync(board, false).ConfigureAwait(false);
        }

        public void Search(string query)
        {
            LogContext.Trace(new Log("Query='{0}'", query));

            // The match is a case-insensitive substring test done by lower-casing both sides, so
            // the query "sal" matches "Q1 Sales". Boards with a null DisplayName never match, and
            // a null or empty query keeps the full list.
            var filteredBoards = !string.IsNullOrEmpty(query)
                ? ListViewModel.FullList.Where(s => s.DisplayName?.ToLower().Contains(query.ToLower()) ?? false)
                : ListViewModel.FullList;

            // Sorting applies in both branches, so clearing the query also restores the Order
            // sequence.
            filteredBoards = filteredBoards.OrderBy(arg => arg.Order);
            // Assigns a new collection rather than changing the current one, so views rebind to
            // the filtered result.
            ListViewModel.List = new MvxObservableCollection<DashboardInfo>(filteredBoards);
        }
        
    }
}
