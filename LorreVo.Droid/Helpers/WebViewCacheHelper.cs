/*
 * Loads a chart page into an off-screen WebView with caching enabled and exposes the outcome
 * through Wait. The WebView is built on the UI thread with a WebViewClientCacheHelper that is
 * given this instance; PageFinished completes Wait with true, or with false once the token is
 * cancelled, and PageError faults it. Only the first of these outcomes takes effect.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Webkit;
using LorreVo.Core.Contracts.Primitives;
using LorreVo.Core.Contracts.Services;

namespace LorreVo.Droid.Helpers
{
    public class WebViewCacheHelper : IWebViewCacheHelper
    {
        private static readonly LoggingServices.ILogContext LogContext = LorreVo.Core.Helpers.LogHelper.CreateContext(typeof(WebViewCacheHelper));

        private readonly Context _context;
        private readonly ChartInfo _chart;
        private readonly CancellationToken _cancellationToken;
        private readonly IXamarinEssentials _xamarinEssentials;

        private WebView _webView;
        /// <summary>
        /// Settled at most once; later PageFinished or PageError calls throw
        /// InvalidOperationException from the TaskCompletionSource, which is logged and ignored.
        /// </summary>
        private readonly TaskCompletionSource<bool> _taskCompletionSource = new TaskCompletionSource<bool>();

        public WebViewCacheHelper(Context context, ChartInfo chart, IXamarinEssentials xamarinEssentials, CancellationToken cancellationToken)
        {
            _context = context;
            _chart = chart;
            _xamarinEssentials = xamarinEssentials;
            _cancellationToken = cancellationToken;

            // Not awaited: the polling runs in the background until the token is cancelled.
            CheckForCancellation();
        }

        private async Task CheckForCancellation()
        {
            await Task.Run(async () =>
            {
                // Polls every 500 ms, so Wait resolves with false up to half a second after
                // cancellation if the page has not finished first.
                while (!_cancellationToken.IsCancellationRequested)
                {
                    await Task.Delay(500).ConfigureAwait(false);
                }

                PageFinished();
            }, _cancellationToken).ConfigureAwait(false);
        }

        public void LoadUrl(bool isLive)
        {
            // A WebView may only be created and used on the UI thread, so the whole setup is
            // posted to the application's synchronization context; LoadUrl returns before loading
            // begins.
            Application.SynchronizationContext.Post((state) =>
            {
                _webView = new WebView(_context);

                var settings = _webView.Settings;
                settings.SetAppCacheEnabled(true);
                settings.AllowFileAccess = true;
                settings.JavaScriptEnabled = true;
                settings.DomStorageEnabled = true;
                settings.SetRenderPriority(WebSettings.RenderPriority.High);
                settings.MinimumFontSize = 16;
                settings.SetSupportZoom(true);
                settings.DisplayZoomControls = false;
                settings.BuiltInZoomControls = true;
                settings.UseWideViewPort = true;
                settings.LoadWithOverviewMode = true;

                _webView.SetWebViewClient(new WebViewClientCacheHelper(this, _xamarinEssentials));

                // Live charts are read from the cache when present, falling back to the network;
                // other charts use the default cache policy.
                settings.CacheMode = isLive ? CacheModes.CacheElseNetwork : CacheModes.Normal;

                _webView.LoadUrl(_chart.Url.ToString());
            }, null);
        }

        public void PageFinished()
        {
            try
            {
                _taskCompletionSource.SetResult(!_cancellationToken.IsCancellationRequested);
            }
            catch (ObjectDisposedException ex)
            {
                LogContext.HandledException(ex);
            }
            catch (InvalidOperationException ex)
            {
                LogContext.HandledException(ex);
            }
        }

        public void PageError(Exception ex)
        {
            try
            {
                _taskCompletionSource.SetException(ex);
            }
            catch (ObjectDisposedException e)
            {
                LogContext.HandledException(e);
            }
            catch (InvalidOperationException e)
            {
                LogContext.HandledException(e);
            }
        }

        public Task<bool> Wait()
        {
            return _taskCompletionSource.Task;
        }
    }
}
