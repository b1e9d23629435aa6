/*
 * Shows a web summary of one dashboard and offers a command to open the full board. Prepare takes
 * the DashboardInfo passed in navigation, keeps it, sets a localized title and parses its summary
 * link into Uri. If the link is null or malformed, the exception is logged and Uri stays null.
 * Opening the board goes through the skip-aware navigation service with true as its second
 * argument.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using LoggingServices;
using WelvaTroCommon.Model.DataViews;
using LorreVo.Core.Contracts.Primitives;
using LorreVo.Core.Contracts.Services;

namespace LorreVo.Core.ViewModels
{
    public class BoardSummaryViewModel : WebViewModel<DashboardInfo>, IBugReportingSubject
    {
        private static readonly ILogContext LogContext = Helpers.LogHelper.CreateContext(typeof(BoardSummaryViewModel));
        private readonly INavigationWithSkipService _navigationWithSkipService;
        private IMvxAsyncCommand<DashboardInfo> _openBoardCommand;

        public Uri Uri { get; private set; }

        public override string Url { get; protected set; }

        public DashboardInfo Dashboard { get; private set; }

        /// <summary>
        /// Built on each read, so it reflects the current Title and Url when the bug report is
        /// opened.
        /// </summary>
        public string ReportContext => "Dashboard summary " + Title + ". \n Url: " + Url + ".";

        public Helpers.Strings Strings { get; } = Helpers.Strings.Default;

        public BoardSummaryViewModel(
            IMvxNavigationService navigationService,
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
            _navigationWithSkipService = navigationWithSkipService;
        }

        /// <summary>
        /// Although marked async, the method contains no await and runs synchronously. A null
        /// parameter leaves Dashboard, Title and Uri all unset.
        /// </summary>
        public override async void Prepare(DashboardInfo parameter)
        {
            if (parameter == null)
                return;
            Dashboard = parameter;
            Title = Resources.DashboardSummaryTitle;
            try
            {
                // The Uri constructor throws ArgumentNullException for a null SummaryLink and
                // UriFormatException for an unparseable one. Both cases are caught and logged
                // below, and Uri keeps its previous value.
                Uri = new Uri(parameter.SummaryLink);
            }
            catch (ArgumentNullException ex)
            {
                LogContext.HandledException(ex);
            }
            catch (UriFormatException ex)
            {
                LogContext.HandledException(ex);
            }
        }

        public IMvxAsyncCommand<DashboardInfo> OpenBoardCommand
            => _openBoardCommand ?? (_openBoardCommand = new MvxAsyncCommand<DashboardInfo>(OnOpenBoardCommand));

        private async Task OnOpenBoardCommand(DashboardInfo board)
        {
            LogContext.Trace(new Log("Name='{0}', Id={1}", board.DisplayName, board.Id));
            // Passes true as the second argument, whereas a tap in the boards list passes false
            // for the same kind of board.
            await _navigationWithSkipService.NavigateAsync(board, true).ConfigureAwait(false);
        }
    }
}
