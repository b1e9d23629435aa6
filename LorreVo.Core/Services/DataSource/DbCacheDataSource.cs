/*
 * Serves engagements, boards, charts, the summary and notifications from SQLite tables in front of
 * the API sources, and stores each fresh answer. The list getters read their stored rows with
 * Rows, then ReadThrough either answers from them or fetches and passes the result to a store
 * step, mostly Replace; failures of an offline kind fall back to the stored rows. Charts are then
 * joined with the web-cache marks and click counts that OnChartCached and OnChartClicked keep in
 * separate tables. Notifications are merged into their table under a lock, and a check record
 * gives the next fetch its start time. Setup must create the tables before any read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LoggingServices;
using LorreVo.Core.Contracts.Primitives;
using LorreVo.Core.Contracts.Services;
using LorreVo.Core.Exceptions;
using LorreVo.Core.Helpers;
using LorreVo.Core.Models;
using WelvaTroCommon.Model.DataViews;

namespace LorreVo.Core.Services.DataSource
{
    /// <summary>
    /// SQLite read-through cache over the API sources: lists are fetched, stored and answered from
    /// the database when they are already stored (and no refresh is forced) or the device is offline.
    /// </summary>
    public class DbCacheDataSource : IBoardSource, IEngagementSource, IZoneSource, ISummarySource, ICacheService,
        IZoneClickHandler, IDbCacheDataSource, INotificationsSource, INotificationsStatusSource, IAutoRefreshService
    {
        private static readonly ILogContext LogContext = LogHelper.CreateContext(typeof(DbCacheDataSource));

        private readonly IDatabaseService _dbService;
        private readonly IZoneSource _zoneSource;
        private readonly IBoardSource _boardSource;
        private readonly IEngagementSource _engagementSource;
        private readonly ISummarySource _summarySource;
        private readonly IWebViewCacheClearingService _webViewCacheClearingService;
        private readonly INotificationsSource _notificationsSource;
        /// <summary>
        /// Guards only the read, compare and insert in FetchNotifications; the API request runs
        /// outside it.
        /// </summary>
        private readonly object _notificationsLock = new object();

        public DbCacheDataSource(IDatabaseService dbService, IZoneSource zoneSource, IBoardSource boardSource,
            IEngagementSource engagementSource, ISummarySource summarySource,
            IWebViewCacheClearingService webViewCacheClearingService, INotificationsSource notificationsSource)
        {
            _dbService = dbService;
            _zoneSource = zoneSource;
            _boardSource = boardSource;
            _engagementSource = engagementSource;
            _summarySource = summarySource;
            _webViewCacheClearingService = webViewCacheClearingService;
            _notificationsSource = notificationsSource;
        }

        /// <summary>
        /// Every call that is not given a connection of its own uses this shared one.
        /// </summary>
        private IDisposable Connection => _dbService.SharedConnection;

        /// <summary>
        /// Creates the nine tables that Rows reads by type name; it has to run before any getter.
        /// </summary>
        public void Setup()
        {
            _dbService.CreateTable<EngagementView>(Connection);
            _dbService.CreateTable<DashboardView>(Connection);
            _dbService.CreateTable<DbChartInfo>(Connection);
            _dbService.CreateTable<SummaryView>(Connection);
            _dbService.CreateTable<ChartClicks>(Connection);
            _dbService.CreateTable<ChartWebCache>(Connection);
            _dbService.CreateTable<LoginEvent>(Connection);
            _dbService.CreateTable<NotificationsCheckEvent>(Connection);
            _dbService.CreateTable<NotificationMessageView>(Connection);
        }

        public Task<EngagementInfo[]> GetEngagementList(bool forceRefresh, CancellationToken cancellationToken)
        {
            // The whole table is the stored list, so a fresh answer replaces every stored
            // engagement and drops any the API no longer sends.
            var stored = Rows<EngagementView>();
            return ReadThrough(forceRefresh, stored, EngagementInfo.FromEngagementView,
                () => _engagementSource.GetEngagementList(forceRefresh, cancellationToken),
                fresh => Replace(stored.Select(e => e.Id), fresh.Select(e => e.ToEngagementView())));
        }

        public Task<DashboardInfo[]> GetBoards(int engagementId, bool forceRefresh, CancellationToken cancellationToken)
            => GetBoards(forceRefresh, true, b => b.EngagementId == engagementId,
                () => _boardSource.GetBoards(engagementId, forceRefresh, cancellationToken));

        /// <summary>
        /// Takes the single element of either the stored match or the one-board fetch. With nothing
        /// stored for boardId, the board is returned but not stored.
        /// </summary>
        public async Task<DashboardInfo> GetBoard(int boardId, bool forceRefresh, CancellationToken cancellationToken)
            => (await GetBoards(forceRefresh, false, b => b.Id == boardId,
                async () => new[] { await _boardSource.GetBoard(boardId, forceRefresh, cancellationToken).ConfigureAwait(false) }).ConfigureAwait(false))[0];

        /// <summary>
        /// A single board is stored only in place of a stored one, so that a parent's stored rows
        /// always hold its whole list; the same goes for a single chart.
        /// </summary>
        private Task<DashboardInfo[]> GetBoards(bool forceRefresh, bool isList, Func<DashboardView, bool> where, Func<Task<DashboardInfo[]>> fetch)
        {
            var stored = Rows(where);
            return ReadThrough(forceRefresh, stored, DashboardInfo.FromDashboardView, fetch,
                fresh =>
                {
                    // Example: board 7 of engagement 3 is requested alone while nothing of
                    // engagement 3 is stored. Storing it would let GetBoards(3) find one stored
                    // row and answer [7] as the whole list. A forced list refresh deletes only
                    // this engagement's stored boards and keeps those of others.
                    if (isList || stored.Length > 0)
                    {
                        Replace(stored.Select(b => b.Id), fresh.Select(b => b.ToDashboardView()));
                    }
                });
        }

        public Task<ChartInfo[]> GetZones(int boardId, bool forceRefresh, CancellationToken cancellationToken)
            => GetZones(forceRefresh, true, c => c.DashboardId == boardId,
                () => _zoneSource.GetZones(boardId, forceRefresh, cancellationToken));

        public async Task<ChartInfo> GetZone(int zoneId, bool forceRefresh, CancellationToken cancellationToken)
            => (await GetZones(forceRefresh, false, c => c.Id == zoneId,
                async () => new[] { await _zoneSource.GetZone(zoneId, forceRefresh, cancellationToken).ConfigureAwait(false) }).ConfigureAwait(false))[0];

        /// <summary>
        /// Charts get their cache mark and click count; a chart the API sends unrated keeps its
        /// stored rating.
        /// </summary>
        private async Task<ChartInfo[]> GetZones(bool forceRefresh, bool isList, Func<DbChartInfo, bool> where, Func<Task<ChartInfo[]>> fetch)
        {
            var stored = Rows(where);
            var charts = await ReadThrough(forceRefresh, stored, c => c.ToChartInfo(), fetch, fresh =>
            {
                foreach (var chart in fresh)
                {
                    // Only a null rating from the API is filled in from storage; true or false
                    // from the API overrides the stored value.
                    chart.IsUseful ??= stored.FirstOrDefault(s => s.Id == chart.Id)?.IsUseful;
                }
                if (isList || stored.Length > 0)
                {
                    Replace(stored.Select(c => c.Id), fresh.Select(DbChartInfo.FromChartInfo));
                }
            }).ConfigureAwait(false);

            // Marks and clicks live in tables that Replace and ClearCache(true) leave alone, so
            // they are joined on every read, whether cached or fresh.
            var cacheMarks = Rows<ChartWebCache>().ToDictionary(c => c.Id);
            var clicks = Rows<ChartClicks>().ToDictionary(c => c.Id, c => c.Clicks);
            foreach (var chart in charts)
            {
                cacheMarks.TryGetValue(chart.Id, out var mark);
                chart.IsCached = mark?.WasCached == true;
                // A chart without a mark gets IsCached false and the default DateTime. A chart
                // without a click row gets UserClicks 0.
                chart.CacheDate = mark?.CacheDate ?? default;
                chart.UserClicks = clicks.GetValueOrDefault(chart.Id);
            }
            return charts;
        }

        /// <summary>
        /// The home screen follows the service's summary whenever it answers; the stored one serves
        /// offline.
        /// </summary>
        public async Task<SummaryView> GetSummary(bool forceRefresh, CancellationToken cancellationToken)
            => (await ReadThrough(true, Rows<SummaryView>(), s => s,
                async () => new[] { await _summarySource.GetSummary(forceRefresh, cancellationToken).ConfigureAwait(false) },
                fresh =>
                {
                    // ReadThrough is always forced here, so the summary source is asked on every
                    // call and forceRefresh only goes on to it. The table keeps just the latest
                    // summary.
                    _dbService.DeleteAll<SummaryView>(Connection);
                    _dbService.Insert(fresh[0], Connection);
                }).ConfigureAwait(false))[0];

        /// <summary>
        /// Without data the stored engagements, boards and charts are sent; with nothing stored the
        /// cache needs refreshing.
        /// </summary>
        public Task<bool> NeedsCacheRefreshing(CachedData cachedData = null, CancellationToken cancellationToken = default)
        {
            // Data from a caller is sent as given. Only the stored-data case has the empty
            // shortcut, which answers true with no request.
            if (cachedData == null)
            {
                cachedData = new CachedData
                {
                    EngagementIds = Rows<EngagementView>().Select(e => new CachedItem(e.Id, e.LastModifiedDate)).ToList(),
                    DashboardIds = Rows<DashboardView>().Select(b => new CachedItem(b.Id, b.LastModifiedDate, b.EngagementId)).ToList(),
                    ChartIds = Rows<DbChartInfo>().Select(c => new CachedItem(c.Id, c.LastModifiedDate, c.DashboardId)).ToList()
                };
                if (!cachedData.EngagementIds.Any() && !cachedData.DashboardIds.Any() && !cachedData.ChartIds.Any())
                {
                    return Task.FromResult(true);
                }
            }

            return _summarySource.NeedsCacheRefreshing(cachedData, cancellationToken);
        }

        public async Task RateChartAsUseful(int chartId, CancellationToken cancellationToken = default)
        {
            await _zoneSource.RateChartAsUseful(chartId, cancellationToken).ConfigureAwait(false);
            // The local rating changes only after the API call succeeds; a failure leaves it as it
            // was.
            KeepRate(chartId, true);
        }

        public async Task RateChartAsNotUseful(int chartId, CancellationToken cancellationToken = default)
        {
            await _zoneSource.RateChartAsNotUseful(chartId, cancellationToken).ConfigureAwait(false);
            KeepRate(chartId, false);
        }

        /// <summary>
        /// The same rating given twice clears it, as the chart screen shows.
        /// </summary>
        private void KeepRate(int chartId, bool? rate)
        {
            var chart = Rows<DbChartInfo>(c => c.Id == chartId).FirstOrDefault();
            if (chart != null)
            {
                // Examples: stored true and rate true gives null; stored null and rate false gives
                // false; stored false and rate true gives true. A chart that is not stored keeps
                // nothing.
                chart.IsUseful = chart.IsUseful == rate ? null : rate;
                _dbService.InsertOrReplace(chart, Connection);
            }
        }

        public async Task<bool?> GetRateForChart(int chartId, CancellationToken cancellationToken = default)
        {
            var chart = Rows<DbChartInfo>(c => c.Id == chartId).FirstOrDefault();
            bool? rate;
            try
            {
                rate = await _zoneSource.GetRateForChart(chartId, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception e) when (chart != null && IsOffline(e))
            {
                return chart.IsUseful;
            }

            if (chart != null)
            {
                // The service's answer, null included, overwrites the stored rating.
                chart.IsUseful = rate;
                _dbService.InsertOrReplace(chart, Connection);
            }
            return rate;
        }

        public void ClearCache(bool structureOnly)
        {
            // Both modes drop the stored lists and the summary. Only structureOnly false also
            // drops cache marks and the web view's cached responses. Clicks, notifications and the
            // login record survive either way.
            LogContext.Trace(new Log("structureOnly={0}", structureOnly));
            _dbService.DeleteAll<EngagementView>(Connection);
            _dbService.DeleteAll<DashboardView>(Connection);
            _dbService.DeleteAll<DbChartInfo>(Connection);
            _dbService.DeleteAll<SummaryView>(Connection);
            if (!structureOnly)
            {
                _dbService.DeleteAll<ChartWebCache>(Connection);
                _webViewCacheClearingService.RemoveAllCachedResponses();
            }
        }

        public void ClearCacheForCharts(IEnumerable<int> ids)
        {
            foreach (var id in ids)
            {
                // Removing a mark makes the next GetZones report the chart as not cached. Ids
                // without a mark are passed to Delete all the same.
                _dbService.Delete<ChartWebCache>(id, Connection);
            }
        }

        /// <summary>
        /// The date is UTC; a later call for the same chart overwrites the mark.
        /// </summary>
        public void OnChartCached(int chartId)
            => _dbService.InsertOrReplace(new ChartWebCache { Id = chartId, CacheDate = DateTime.UtcNow, WasCached = true }, Connection);

        /// <summary>
        /// Another user than the last one gets nothing of the last one's data.
        /// </summary>
        public void OnLoggedIn(string userName)
        {
            // The table holds at most one row, the last sign-in. With none, as on a first sign-in,
            // nothing is cleared. Names are compared exactly, case included.
            var last = Rows<LoginEvent>().FirstOrDefault();
            if (last != null && last.UserName != userName)
            {
                ClearCache(false);
                _dbService.DeleteAll<ChartClicks>(Connection);
                _dbService.DeleteAll<NotificationMessageView>(Connection);
                _dbService.DeleteAll<NotificationsCheckEvent>(Connection);
            }
            _dbService.DeleteAll<LoginEvent>(Connection);
            _dbService.Insert(new LoginEvent { DateTime = DateTime.UtcNow, UserName = userName }, Connection);
        }

        public void OnChartClicked(int chartId)
        {
            // A chart never clicked starts from 0, so its first click stores 1.
            var clicks = Rows<ChartClicks>(c => c.Id == chartId).FirstOrDefault() ?? new ChartClicks { Id = chartId };
            clicks.Clicks++;
            _dbService.InsertOrReplace(clicks, Connection);
        }

        /// <summary>
        /// The stored alerts are answered when the device is offline, and marked read when shown in
        /// the foreground.
        /// </summary>
        public async Task<NotificationMessageView[]> GetNotificationsList(bool forceRefresh, bool fromBackground, CancellationToken cancellationToken, string sinceDateTimeUtcStr = null)
        {
            try
            {
                // The answer is always the stored rows; the fetch only adds to them.
                await FetchNotifications(fromBackground, cancellationToken, Connection, sinceDateTimeUtcStr).ConfigureAwait(false);
            }
            catch (Exception e) when (IsOffline(e) && Rows<NotificationMessageView>().Length > 0)
            {
                LogContext.HandledException(e);
            }

            // The array is read before the update, so the returned alerts keep their earlier
            // IsRead values and the caller can still tell which are new.
            var notifications = Rows<NotificationMessageView>().OrderByDescending(n => n.CreatedAt).ToArray();
            if (!fromBackground)
            {
                _dbService.Execute("UPDATE NotificationMessageView SET IsRead = 1", Connection);
            }
            return notifications;
        }

        /// <summary>
        /// Counts stored unread alerts only; no request is made.
        /// </summary>
        public int GetNotificationsStatus()
            => _dbService.QueryNotifications("SELECT * FROM NotificationMessageView WHERE IsRead = 0", Connection).Count;

        public void RefreshNotificationList(bool fromBackground, CancellationToken cancellationToken, IDisposable connection)
        {
            // Returns at once while the fetch runs on the thread pool; its failures are logged,
            // never thrown. It uses the given connection instead of the shared one.
            Task.Run(async () =>
            {
                try
                {
                    await FetchNotifications(fromBackground, cancellationToken, connection).ConfigureAwait(false);
                }
                catch (Exception e)
                {
                    LogContext.HandledException(e);
                }
            });
        }

        /// <summary>
        /// Asks for what is new since the last check and keeps only alerts not stored yet.
        /// </summary>
        private async Task FetchNotifications(bool fromBackground, CancellationToken cancellationToken, IDisposable connection, string since = null)
        {
            // Taken before the request, so an alert created during it also falls in the next
            // window; Except below drops it if it is already stored.
            var checkedAt = DateTime.UtcNow;
            var lastCheck = _dbService.Get<NotificationsCheckEvent>("SELECT * FROM NotificationsCheckEvent", connection).FirstOrDefault();
            // An explicit since wins. Otherwise the last check time is marked as UTC and written
            // in round-trip ("o") format. With no earlier check, null is sent.
            since ??= lastCheck == null ? null : DateTime.SpecifyKind(lastCheck.DateTimeUtc, DateTimeKind.Utc).ToString("o");

            var fresh = await _notificationsSource.GetNotificationsList(true, fromBackground, cancellationToken, since).ConfigureAwait(false);
            // Screens start fetches of their own while one runs; each merge sees the other's rows.
            lock (_notificationsLock)
            {
                var stored = _dbService.Get<NotificationMessageView>("SELECT * FROM NotificationMessageView", connection);
                // Except compares with NotificationComparer and, being a set operation, also drops
                // duplicates within the fresh answer.
                foreach (var notification in fresh.Except(stored, new NotificationComparer()))
                {
                    _dbService.Insert(notification, connection);
                }
                // The check time moves on only after a successful fetch, so a failed fetch is
                // retried from the old time.
                _dbService.DeleteAll<NotificationsCheckEvent>(connection);
                _dbService.Insert(new NotificationsCheckEvent { DateTimeUtc = checkedAt }, connection);
            }
        }

        /// <summary>
        /// Answers from the stored rows unless a refresh is forced or nothing is stored; a failed
        /// request falls back to them as well when the device is offline.
        /// </summary>
        private async Task<T[]> ReadThrough<TRow, T>(bool forceRefresh, TRow[] stored, Func<TRow, T> fromRow, Func<Task<T[]>> fetch, Action<T[]> store)
        {
            // Examples: not forced with 3 stored rows returns them with no request. Forced with 3
            // stored and offline, the fetch fails and the 3 rows come back. Forced or not, with
            // nothing stored and offline, the exception reaches the caller.
            if (!forceRefresh && stored.Length > 0)
            {
                return stored.Select(fromRow).ToArray();
            }

            T[] fresh;
            try
            {
                fresh = await fetch().ConfigureAwait(false);
            }
            catch (Exception e) when (stored.Length > 0 && IsOffline(e))
            {
                LogContext.HandledException(e);
                return stored.Select(fromRow).ToArray();
            }

            // store runs only for fetched data, never for an answer from storage; an exception it
            // throws reaches the caller.
            store(fresh);
            return fresh;
        }

        /// <summary>
        /// WebRequestService reports a request that never reached the server as
        /// NoInternetConnectionException, or, with the device online, as the HttpRequestException or
        /// TimeoutException itself; a read that the server did not answer with its data throws an
        /// HttpRequestException as well.
        /// </summary>
        private static bool IsOffline(Exception e)
            => e is NoInternetConnectionException || e is System.Net.Http.HttpRequestException || e is TimeoutException;

        private void Replace<TRow>(IEnumerable<int> oldIds, IEnumerable<TRow> rows) where TRow : class, new()
        {
            // ToList copies the ids before anything is deleted. Deleting first removes rows the
            // fresh answer no longer holds; InsertOrReplace then writes the rest.
            foreach (var id in oldIds.ToList())
            {
                _dbService.Delete<TRow>(id, Connection);
            }
            foreach (var row in rows)
            {
                _dbService.InsertOrReplace(row, Connection);
            }
        }

        private TRow[] Rows<TRow>(Func<TRow, bool> where = null) where TRow : class, new()
        {
            // The table name is the row type's name, and the filter runs in memory after the whole
            // table is read. For example, Rows<DbChartInfo>(c => c.DashboardId == 5) reads every
            // chart and keeps board 5's.
            var rows = _dbService.Get<TRow>($"SELECT * FROM {typeof(TRow).Name}", Connection);
            return (where == null ? rows : rows.Where(where)).ToArray();
        }
    }
}
