/*
 * Marks charts as cached, either directly for the chart on screen or in a batch that loads each
 * chart in a background web view. In a batch, each chart's load is awaited before the next one
 * starts, and each load gets twenty seconds. Both paths share one cancellation source: starting
 * either one cancels the previous source and installs a new one. CancelCaching cancels that source
 * and every per-chart source still listed. A successful load sets the chart's IsCached and
 * CacheDate, notifies the cache service and raises OnChartCached. The semaphore field also marks
 * that a batch is running.
 */
using LoggingServices;
using LorreVo.Core.Contracts.Primitives;
using LorreVo.Core.Contracts.Services;
using LorreVo.Core.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace LorreVo.Core.Services
{
    public class ChartCachingService : IChartCachingService
    {
        private readonly IWebViewCacheHelperFactory _webViewCacheHelperFactory;
        private readonly ICacheService _cacheService;
        /// <summary>
        /// Shared by CacheChart and CacheCharts; every call cancels the current source before
        /// replacing it, so only the newest one can still be uncancelled.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
        /// <summary>
        /// Per-chart sources for loads in flight; the list itself is the lock because the batch
        /// loop adds entries, background tasks remove them and CancelCaching walks it.
        /// </summary>
        private List<CancellationTokenSource> _webviewCancellationTokenSources = new List<CancellationTokenSource>();

        private const int _concurrentChartsLoading = 3;
        /// <summary>
        /// 20000 ms is 20 s, armed by CancelAfter on a chart's own source once its URL load has
        /// been requested.
        /// </summary>
        private const int _oneChartTimeoutInMs = 20000;
        /// <summary>
        /// Non-null only while CacheCharts runs, which is how a second batch call sees the first
        /// and returns at once.
        /// </summary>
        private SemaphoreSlim _semaphore;
        public event EventHandler OnChartCached;
        public event EventHandler OnChartCachingFailed;

        private static readonly ILogContext LogContext = LogHelper.CreateContext(typeof(ChartCachingService));

        public ChartCachingService(IWebViewCacheHelperFactory webViewCacheHelperFactory, ICacheService cacheService)
        {
            _webViewCacheHelperFactory = webViewCacheHelperFactory;
            _cacheService = cacheService;
        }

        /// <summary>
        /// Nothing is loaded here: the chart is recorded as cached on the spot, unless it is a
        /// non-live chart whose cache is still fresh.
        /// </summary>
        public void CacheChart(ChartInfo chart)
        {
            LogContext.Trace("Cache current chart: " + chart?.DisplayName);
            if  (chart == null)
            {
                return;
            }

            // A running batch holds this same source in a local, so cancelling it stops that batch
            // at its next check.
            if (_cancellationTokenSource != null && !_cancellationTokenSource.IsCancellationRequested)
            {
                _cancellationTokenSource.Cancel();
            }
            _cancellationTokenSource = new CancellationTokenSource();

            try
            {
                if (chart.IsCached && (!chart.IsLive))
                {
                    // Fresh means cached within the last RefreshFrequencyInMinutes: with a
                    // frequency of 30 and a cache date 10 minutes ago, the date is later than now
                    // minus 30 minutes, so caching is skipped. A date exactly on the boundary
                    // counts as fresh here, while the batch's > test treats it as stale.
                    if (chart.CacheDate >= DateTime.UtcNow.AddMinutes(-chart.RefreshFrequencyInMinutes))
                    {
                        LogContext.Trace($"Caching current chart omitted for: {chart.DisplayName}, is live: {chart.IsLive}");
                        return;
                    }
                }

                if (_cancellationTokenSource.IsCancellationRequested)
                {
                    return;
                }

                LogContext.Trace($"Trying to save chart in Database as cached: (is live: {chart.IsLive}) " + chart.DisplayName);
                chart.IsCached = true;
                chart.CacheDate = DateTime.UtcNow;
                // The cache service is told before the event fires, so OnChartCached handlers run
                // after it has been informed.
                _cacheService.OnChartCached(chart.Id);
                OnChartCached?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Walks the charts in order and skips fresh non-live ones. Each remaining chart is loaded
        /// through a web view helper inside Task.Run, and that task is awaited before the loop
        /// moves on.
        /// </summary>
        public async Task CacheCharts(IEnumerable<ChartInfo> charts)
        {
            LogContext.Trace($"Charts count: {charts?.Count()}, Semaphore null: {_semaphore == null}");

            // Null or empty input does nothing, and so does a call made while another batch holds
            // the semaphore; that later batch is dropped, not queued.
            if (charts == null || !charts.Any() || _semaphore != null)
            {
                return;
            }

            if (_cancellationTokenSource != null && !_cancellationTokenSource.IsCancellationRequested)
            {
                _cancellationTokenSource.Cancel();
            }
            // The batch keeps its own source: a later CacheChart cancels it and replaces the field.
            var cancellationTokenSource = _cancellationTokenSource = new CancellationTokenSource();
            _semaphore = new SemaphoreSlim(_concurrentChartsLoading);
            try
            {
                foreach (ChartInfo chart in charts)
                {
                  
                    if (chart.IsCached && (!chart.IsLive))
                    {
                        if (chart.CacheDate > DateTime.UtcNow.AddMinutes(-chart.RefreshFrequencyInMinutes))
                        {
                            LogContext.Trace($"Cache omitted with chart: {chart.DisplayName}, is live: {chart.IsLive}");
                            continue;
                        }
                    }

                    // Checked before and after the wait, so a cancel arriving during the wait
                    // stops the batch before another load starts; the outer finally still resets
                    // the semaphore.
                    if (cancellationTokenSource.IsCancellationRequested)
                    {
                        return;
                    }

                    await _semaphore.WaitAsync().ConfigureAwait(false);

                    if (cancellationTokenSource.IsCancellationRequested)
                    {
                        return;
                    }

                    try
                    {
                        // Each chart gets its own source so that the timeout or CancelCaching can
                        // stop one load. Its token also goes to Task.Run, so if the source is
                        // cancelled before the task starts, the task ends as cancelled. The await
                        // then throws TaskCanceledException, which the catch below turns into
                        // moving on to the next chart.
                        var webViewCancellationTokenSource = new CancellationTokenSource();

                        lock (_webviewCancellationTokenSources)
                        {
                            _webviewCancellationTokenSources.Add(webViewCancellationTokenSource);
                        }

                        await Task.Run(async () =>
                        {
                            try
                            {
                                if (cancellationTokenSource.IsCancellationRequested)
                                {
                                    return;
                                }

                                var webViewCacheHelper = _webViewCacheHelperFactory.Create(chart, webViewCancellationTokenSource.Token);

                                webViewCacheHelper.LoadUrl(chart.IsLive);

                                // The 20 s timeout starts only after LoadUrl returns, so it
                                // measures the load itself and not the creation of the helper.
                                webViewCancellationTokenSource.CancelAfter(_oneChartTimeoutInMs);

                                var caching_result = await webViewCacheHelper.Wait().ConfigureAwait(false);

                                LogContext.Trace($"Caching loading in background done: (succeeded: {caching_result}, is live: {chart.IsLive}, name: {chart.DisplayName})");
                                // A true result is the only path that marks the chart cached and
                                // raises OnChartCached.
                                if (caching_result)
                                {                                   
                                    LogContext.Trace($"Trying to save chart in Database as cached: (is live: {chart.IsLive}, name: {chart.DisplayName})");
                                    chart.IsCached = true;
                                    chart.CacheDate = DateTime.UtcNow;
                                    _cacheService.OnChartCached(chart.Id);
                                    OnChartCached?.Invoke(this, EventArgs.Empty);
                                }
                                return;
                                
                            }
                            catch (Exception)
                            {
                                return;
                            }
                            finally
                            {
                                // The chart's source leaves the list however its load ended.
                                lock (_webviewCancellationTokenSources)
                                {
                                    _webviewCancellationTokenSources.Remove(webViewCancellationTokenSource);
                                }
                                // Runs for every outcome, including swallowed exceptions. A
                                // non-live chart that is still uncached counts as failed, and live
                                // charts are never flagged. A stale chart that was cached before
                                // keeps IsCached true, so a failed refresh of it raises no failure
                                // event.
                                if (!chart.IsCached && (!chart.IsLive))
                                {
                                    chart.CachingFailed = true;
                                    OnChartCachingFailed?.Invoke(this, EventArgs.Empty);
                                }
                                // Gives back the slot this chart took at the WaitAsync above.
                                _semaphore.Release();
                            }
                        }, webViewCancellationTokenSource.Token);
                    }
                    catch (TaskCanceledException)
                    {
                        continue;
                    }
                    catch (ObjectDisposedException)
                    {
                        continue;
                    }
                    catch (SemaphoreFullException)
                    {
                        continue;
                    }
                    finally
                    {
                        // no need to release semaphore once more - calling Task.Run() will trigger it  
                    }
                }
            }
            finally
            {
                // The semaphore was created without a maximum count, so it accepts these extra
                // releases; clearing the field afterwards lets a later CacheCharts call past the
                // guard at the top.
                _semaphore.Release(_concurrentChartsLoading);
                _semaphore = null;
            }
        }

        /// <summary>
        /// Cancels the shared source, which stops a batch at its next check. It also cancels every
        /// per-chart source still listed, which signals the token each web view helper was created
        /// with.
        /// </summary>
        public void CancelCaching()
        {
            LogContext.Trace();
            _cancellationTokenSource?.Cancel();
            lock (_webviewCancellationTokenSources)
            {
                foreach (CancellationTokenSource cts in _webviewCancellationTokenSources)
                {
                    cts.Cancel();
                }
            }
        }
    }
}
