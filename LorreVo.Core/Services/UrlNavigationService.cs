/*
 * Turns a link into a navigation. It resolves a zone or board id up to its parent ids, checks that
 * each level appears in the user's own lists, and opens the resulting back stack through the deep
 * navigation service. Each checked object becomes a view model parameter, and the view model is
 * chosen by the object's runtime type from _vmParamMap. A summary page is inserted for a board
 * that has one, and list pages are dropped when the user has only one engagement or board. A link
 * without an engagement id goes to the home view.
 */
using LorreVo.Core.Contracts.Primitives;
using LorreVo.Core.Contracts.Services;
using LorreVo.Core.Exceptions;
using LorreVo.Core.Helpers;
using LorreVo.Core.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace LorreVo.Core.Services
{
    public class UrlNavigationService : IUrlNavigationService
    {
        private readonly IDeepNavigationService _deepNavigationService;
        private readonly IEngagementSource _engagementSource;
        private readonly IBoardSource _boardSource;
        private readonly IZoneSource _zoneSource;
        private readonly IChartNavigationService _chartNavigationService;
        private readonly IHomeNavigationService _homeNavigationService;

        /// <summary>
        /// Maps a parameter's runtime type to the view model that takes it. The typeof(object) key
        /// stands for a null parameter, which loads the engagements list.
        /// </summary>
        private readonly Dictionary<Type, Type> _vmParamMap = new Dictionary<Type, Type>()
        {
            { typeof(object), typeof(EngagementsViewModel) },
            { typeof(EngagementInfo), typeof(BoardsViewModel) },
            { typeof(DashboardInfo), typeof(ZonesViewModel) },
            { typeof(Tuple<ChartInfo, IEnumerable<ChartInfo>>), typeof(ZoneViewModel) },
        };

        public UrlNavigationService(IDeepNavigationService deepNavigationService, IHomeNavigationService homeNavigationService, IEngagementSource engagementSource, IBoardSource boardSource, IZoneSource zoneSource, IChartNavigationService chartNavigationService)
        {
            _deepNavigationService = deepNavigationService;
            _engagementSource = engagementSource;
            _boardSource = boardSource;
            _zoneSource = zoneSource;
            _chartNavigationService = chartNavigationService;
            _homeNavigationService = homeNavigationService;
        }

        public async Task<bool> NavigateViaUrl(string url, CancellationToken cancellationToken)
        {

            // An unparseable link returns false. An id of 0 means that level is absent.
            if (!UrlGeneratorAndParser.ParseUrl(url, out var engagementId, out var boardId, out var zoneId))
            {
                return false;
            }
            // A zone id replaces the board and engagement ids from the link with the zone's own
            // parents. For example, a link to zone 42 takes zone 42's dashboard and engagement.
            if (zoneId != 0)
            {
                var zone = await _zoneSource.GetZone(zoneId, false, cancellationToken).ConfigureAwait(false);
                boardId = zone.DashboardId;
                engagementId = zone.EngagementId;
            }
            else if (boardId != 0)
            {
                var board = await _boardSource.GetBoard(boardId, false, cancellationToken).ConfigureAwait(false);
                engagementId = board.EngagementId;
            }
            // Returns true even though the user lands on the home view instead of a linked page.
            if (engagementId == 0)
            {
                await _homeNavigationService.NavigateToRootView(cancellationToken).ConfigureAwait(false);
                return true;
            }
            return await DeepNavigate(engagementId, boardId, zoneId, cancellationToken).ConfigureAwait(false);
        }

        private async Task<bool> DeepNavigate(int engagementId, int boardId, int zoneId, CancellationToken cancellationToken)
        {
            // NavigateViaUrl only calls this with a nonzero engagement id, so the false result
            // guards other callers.
            if (engagementId != 0)
            {
                var engagements = await _engagementSource.GetEngagementList(false, cancellationToken);
                var engagement = engagements.FirstOrDefault(s => s.Id == engagementId);
                // The leading null becomes the EngagementsViewModel at the bottom of the stack.
                var vmParams = new List<object> { null };
                int? boardCount = null;

                // An id missing from the user's list throws InsufficientPermissionsException,
                // which passes up to the caller of NavigateViaUrl. The board and zone checks below
                // do the same.
                if (engagement == null)
                {
                    throw new InsufficientPermissionsException(Resources.NoAccessEngagement);
                }
                vmParams.Add(engagement);
                if (boardId != 0)
                {
                    var boards = await _boardSource.GetBoards(engagementId, false, cancellationToken);
                    var board = boards.FirstOrDefault(s => s.Id == boardId);
                    // The board count is set only when a board id was given. Otherwise it stays
                    // null, so the boards list is always kept.
                    boardCount = boards.Length;
                    if (board == null)
                    {
                        throw new InsufficientPermissionsException(Resources.NoAccessBoard);
                    }
                    vmParams.Add(board);
                    if (zoneId != 0)
                    {
                        var zones = await _zoneSource.GetZones(boardId, false, cancellationToken);
                        var zone = zones.FirstOrDefault(s => s.Id == zoneId);
                        if (zone == null)
                        {
                            throw new InsufficientPermissionsException(Resources.NoAccessZone);
                        }
                        // Next and previous use the zones sorted by Order. The tuple keeps them in
                        // source order.
                        _chartNavigationService.RefreshAssignmentNextPrevious(zones.OrderBy(arg => arg.Order));
                        vmParams.Add(Tuple.Create(zone, (IEnumerable<ChartInfo>)zones));
                    }
                }
                // For example, one engagement, one board and a zone give the parameters null,
                // engagement, board and tuple. These map to Engagements, Boards, Zones and Zone
                // view models, and removing the first two leaves Zones beneath Zone.
                var dict = CreateParamsDictionary(engagements.Length, boardCount, vmParams.ToArray());

                return await _deepNavigationService.NavigateWithNewStack(dict, null);
            }
            return false;
        }

        private IDictionary<Type, object> CreateParamsDictionary(int? engagementCount, int? boardCount, params object[] parameters)
        {
            var dict = new Dictionary<Type, object>();
            foreach (var param in parameters)
            {
                // A board whose summary is enabled with a link gets a BoardSummaryViewModel entry
                // just before its ZonesViewModel entry, so the summary sits beneath the zones
                // page.
                if (param is WelvaTroCommon.Model.DataViews.DashboardView board && board.IsSummaryEnabled && !string.IsNullOrWhiteSpace(board.SummaryLink))
                {
                    dict.Add(typeof(BoardSummaryViewModel), param);
                }
                // The lookup uses the exact runtime type, so a type missing from the map throws
                // KeyNotFoundException. A repeated view model type makes Add throw.
                var vmType = _vmParamMap[param?.GetType() ?? typeof(object)];
                dict.Add(vmType, param);
            }
            // The boards list is dropped only when the engagements list is dropped too.
            if (engagementCount == 1)
            {
                dict.Remove(typeof(EngagementsViewModel));
                if (boardCount == 1)
                {
                    dict.Remove(typeof(BoardsViewModel));
                }
            }
            return dict;
        }
    }
}
