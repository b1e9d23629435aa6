/*
 * Serves engagements, dashboards, charts, the summary, chart ratings and notifications straight
 * from the web API. Each member builds a relative path and hands it to the injected web request
 * service, which performs the request and returns the reply as the requested type. The
 * forceRefresh and fromBackground parameters are never read here, and nothing is cached. The one
 * member with logic of its own is the cache check: a missing snapshot, or a server answer
 * rejecting the snapshot, becomes a request to refresh.
 */
using Acr.UserDialogs;
using LoggingServices;
using LorreVo.Core.Contracts.Primitives;
using LorreVo.Core.Contracts.Services;
using LorreVo.Core.Exceptions;
using LorreVo.Core.Helpers;
using WelvaTroCommon.Model.DataViews;
using Newtonsoft.Json;
using System.Threading;
using System.Threading.Tasks;

namespace LorreVo.Core.Services
{
    public class ApiDataSource : IZoneSource, IBoardSource, IEngagementSource, ISummarySource, INotificationsSource
    {
        /// <summary>
        /// Carries every request this class makes; the path constants below hold no host part.
        /// </summary>
        private readonly IWebRequestService _webRequestService;

        private const string _engagementsUrl = "engagements";
        /// <summary>
        /// {0} takes an engagement id in GetBoards, so engagement 7 lists its dashboards from
        /// dashboards/7/items.
        /// </summary>
        private const string _dashboardsUrl = "dashboards/{0}/items";
        private const string _dashboardUrl = "dashboards/{0}";
        /// <summary>
        /// {0} takes a board id in GetZones, so board 12 lists its charts from charts/12/items.
        /// </summary>
        private const string _chartsUrl = "charts/{0}/items";

        private const string _chartUrl = "charts/{0}";

        private const string _summaryUrl = "summary";


        private const string _checkcacheUrl = "mobilecache/validate";

        /// <summary>
        /// Same text as _chartUrl; GetZone reads the reply as a ChartInfo, while GetRateForChart
        /// reads it as a ChartView.
        /// </summary>
        private const string _chartRateCheck = "charts/{0}";
        private const string _chartRateAsUsefulUrl = "charts/{0}/useful";
        private const string _chartRateAsNotUsefulUrl = "charts/{0}/not-useful";

        /// <summary>
        /// {0} is filled with sinceDateTimeUtcStr exactly as given, without any encoding or date
        /// formatting here.
        /// </summary>
        private const string _notificationsUrl = "notifications/all?sinceUtc={0}";


        private static readonly ILogContext LogContext = LogHelper.CreateContext(typeof(ApiDataSource));


        public ApiDataSource(IWebRequestService webRequestService)
        {
            _webRequestService = webRequestService;
        }

        public Task<EngagementInfo[]> GetEngagementList(bool forceRefresh, CancellationToken cancellationToken)
        {
            LogContext.Trace();

            return _webRequestService.GetAsync<EngagementInfo[]>(_engagementsUrl, cancellationToken);
        }

        public Task<DashboardInfo[]> GetBoards(int engagementId, bool forceRefresh, CancellationToken cancellationToken)
        {
            LogContext.Trace();

            return _webRequestService.GetAsync<DashboardInfo[]>(string.Format(_dashboardsUrl, engagementId), cancellationToken);
        }

        public Task<ChartInfo[]> GetZones(int boardId, bool forceRefresh, CancellationToken cancellationToken)
        {
            LogContext.Trace();

            return _webRequestService.GetAsync<ChartInfo[]>(string.Format(_chartsUrl, boardId), cancellationToken);
        }

        public Task<SummaryView> GetSummary(bool forceRefresh, CancellationToken cancellationToken)
        {
            LogContext.Trace();

            return _webRequestService.GetAsync<SummaryView>(_summaryUrl, cancellationToken);
        }

        public Task<ChartInfo> GetZone(int zoneId, bool forceRefresh, CancellationToken cancellationToken)
        {
            LogContext.Trace(new Log("Id='{0}'", zoneId));

            return _webRequestService.GetAsync<ChartInfo>(string.Format(_chartUrl, zoneId), cancellationToken);
        }

        public Task<DashboardInfo> GetBoard(int boardId, bool forceRefresh, CancellationToken cancellationToken)
        {
            LogContext.Trace(new Log("Id='{0}'", boardId));

            return _webRequestService.GetAsync<DashboardInfo>(string.Format(_dashboardUrl, boardId), cancellationToken);
        }

        /// <summary>
        /// With no snapshot there is nothing to validate, so a refresh is always requested.
        /// Otherwise the snapshot is posted as JSON and the server's boolean is inverted: true from
        /// the validate endpoint means the cache still holds, so the method answers false.
        /// </summary>
        public async Task<bool> NeedsCacheRefreshing(CachedData cachedData = null, CancellationToken cancellationToken = default)
        {
            LogContext.Trace();
            if (cachedData == null) {
                return true;
            }

            var cachedDataStr = JsonConvert.SerializeObject(cachedData);
            return !await _webRequestService.PostAsync<bool>(_checkcacheUrl, cachedDataStr, cancellationToken).ConfigureAwait(false);
        }

        public Task RateChartAsUseful(int chartId, CancellationToken cancellationToken = default)
        {
            LogContext.Trace();

            // The body is only the id serialized as a JSON number, for example 42, repeating the
            // id already placed in the path.
            var resultJson = JsonConvert.SerializeObject(chartId);
            return _webRequestService.PostAsync(string.Format(_chartRateAsUsefulUrl, chartId), resultJson, cancellationToken);
        }

        public Task RateChartAsNotUseful(int chartId, CancellationToken cancellationToken = default)
        {
            LogContext.Trace();

            var resultJson = JsonConvert.SerializeObject(chartId);
            return _webRequestService.PostAsync(string.Format(_chartRateAsNotUsefulUrl, chartId), resultJson, cancellationToken);
        }

        /// <summary>
        /// Fetches the whole chart view and keeps only its nullable IsUseful flag, so a null from
        /// the server reaches the caller unchanged.
        /// </summary>
        public async Task<bool?> GetRateForChart(int chartId, CancellationToken cancellationToken = default)
        {
            LogContext.Trace();

            var result = await _webRequestService.GetAsync<ChartView>(string.Format(_chartRateCheck, chartId), cancellationToken).ConfigureAwait(false);

            return result.IsUseful;
        }

        public Task<NotificationMessageView[]> GetNotificationsList(bool forceRefresh, bool fromBackground, CancellationToken cancellationToken, string sinceDateTimeUtcStr = null)
        {
            LogContext.Trace();

            return _webRequestService.GetAsync<NotificationMessageView[]>(string.Format(_notificationsUrl, sinceDateTimeUtcStr), cancellationToken);
        }
    }
}
