/*
 * Navigates from an engagement or a dashboard to the first page that still offers a choice,
 * skipping list pages that would hold only one item. An engagement with one dashboard skips the
 * boards list and continues with its first board. A dashboard with one chart and no summary to
 * show skips the zones list and opens that chart directly.
 */
using MvvmCross.Navigation;
using LorreVo.Core.Contracts.Primitives;
using LorreVo.Core.Contracts.Services;
using LorreVo.Core.ViewModels;
using System.Collections.Generic;
using System.Linq;
using System;
using System.Threading.Tasks;

namespace LorreVo.Core.Services
{
    public class NavigationWithSkipService : INavigationWithSkipService
    {
        private readonly IMvxNavigationService _navigationService;
        private readonly IBoardSource _boardSource;
        private readonly IZoneSource _zoneSource;

        /// <summary>
        /// Never filled, so the chart page gets an empty sibling list.
        /// </summary>
        private List<ChartInfo> List { get; set; }

        public NavigationWithSkipService(IMvxNavigationService navigationService, IBoardSource boardSource, IZoneSource zoneSource)
        {
            List = new List<ChartInfo>();
            _navigationService = navigationService;
            _boardSource = boardSource;
            _zoneSource = zoneSource;
        }

        public async Task NavigateAsync(EngagementInfo engagement)
        {
            // Any count other than one, including zero, shows the boards list.
            if (engagement.DashboardsCount != 1)
            {
                await _navigationService.Navigate<BoardsViewModel, EngagementInfo>(engagement).ConfigureAwait(false);
            }
            else
            {
                var boards = await _boardSource.GetBoards(engagement.Id, false, default).ConfigureAwait(false);
                // A null board list ends without any navigation.
                if (boards == null) return;
                var dashboard = boards.First();
                // Reuses the dashboard overload with skipDashboardSummary left false, so the
                // summary page can still appear.
                await NavigateAsync(dashboard).ConfigureAwait(false);
            }
        }

        public async Task NavigateAsync(DashboardInfo board, bool skipDashboardSummary = false)
        {

            // The summary page wins when it is enabled and has a link, unless the caller asks to
            // skip it.
            if (board.IsSummaryEnabled && !string.IsNullOrWhiteSpace(board.SummaryLink) && !skipDashboardSummary)
            {
                await _navigationService.Navigate<BoardSummaryViewModel, DashboardInfo>(board).ConfigureAwait(false);
            }
            else if (board.ChartsCount != 1)
            {
                await _navigationService.Navigate<ZonesViewModel, DashboardInfo>(board).ConfigureAwait(false);
            }
            else
            {
                var zones = await _zoneSource.GetZones(board.Id, false, default);
                if (zones == null) return;
                var zone = zones.First();
                // A null zone list ends without navigation. Otherwise the first zone goes straight
                // to the chart page.
                await NavigateAsyncToChart(zone).ConfigureAwait(false);
            }
        }

        public async Task NavigateAsyncToChart(ChartInfo chart)
        {
            // A chart without a Url leads nowhere.
            if (chart.Url != null)
            {
                // ZoneViewModel takes the chart paired with its sibling list. This tuple type
                // matches the key in UrlNavigationService's parameter map.
                await _navigationService.Navigate<ZoneViewModel, Tuple<ChartInfo, IEnumerable<ChartInfo>>>(Tuple.Create(chart, (IEnumerable<ChartInfo>)List)).ConfigureAwait(false);
            }
        }
    }
}
