using System;
using System.Threading.Tasks;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Webkit;
using MvvmCross;
using LorreVo.Core.Contracts.Services;
using LorreVo.Core.Helpers;
using WebView = Android.Webkit.WebView;

namespace LorreVo.Droid.Helpers
{
    /// <summary>
    /// WebViewClient helper which changes the tracking of the pages load states.
    /// </summary>
    /// <seealso cref="Android.Webkit.WebViewClient" />
    public class WebViewClientCacheHelper : WebViewClient
    {
        private readonly WebViewCacheHelper _cacheHelper;
        private readonly IXamarinEssentials _xamarinEssentials;

        /// <summary>
        /// Initializes a new instance of the <see cref="WebViewClientCacheHelper" /> class.
        /// </summary>
        /// <param name="cacheHelper">The page load state tracker.</param>
        /// <param name="xamarinEssentials">The interface to Xamarin Essentials methods.</param>
        public WebViewClientCacheHelper(WebViewCacheHelper cacheHelper, IXamarinEssentials xamarinEssentials)
        {
            _cacheHelper = cacheHelper;
            _xamarinEssentials = xamarinEssentials;
        }

        /// <summary>
        /// Triggered when page is finished to load.
        /// </summary>
        /// <param name="view">The Web view.</param>
        /// <param name="url">The URL.</param>
        public override void OnPageFinished(WebView view, string url)
        {
            base.OnPageFinished(view, url);
            _cacheHelper.PageFinished();
        }

        /// <summary>
        /// Triggered when error is received.
        /// </summary>
        /// <param name="view">The Web view.</param>
        /// <param name="request">The request related to the error.</param>
        /// <param name="error">The error.</param>
        public override void OnReceivedError(WebView view, IWebResourceRequest request, WebResourceError error)
        {
            base.OnReceivedError(view, request, error);
            if (request.IsForMainFrame)
            {
                _cacheHelper.PageError(new Exception(error.ToString()));
            }
        }

        /// <summary>
        /// Triggered when old error is received.
        /// </summary>
        /// <param name="view">The Web view.</param>
        /// <param name="errorCode">The error code.</param>
        /// <param name="description">The error description.</param>
        /// <param name="failingUrl">The failing URL.</param>
        public override void OnReceivedError(WebView view, [GeneratedEnum] ClientError errorCode, string description, string failingUrl)
        {
            base.OnReceivedError(view, errorCode, description, failingUrl);
            _cacheHelper.PageError(new Exception($"errorCode: {errorCode}, description: {description}, failingUrl: {failingUrl}"));
        }

        /// <summary>
        /// Triggered when error is received.
        /// </summary>
        /// <param name="view">The Web view.</param>
        /// <param name="request">The request related to the error.</param>
        /// <param name="errorResponse">The error response.</param>
        public override void OnReceivedHttpError(WebView view, IWebResourceRequest request, WebResourceResponse errorResponse)
        {
            base.OnReceivedHttpError(view, request, errorResponse);
            if (request.IsForMainFrame)
            {
                _cacheHelper.PageError(new Exception(errorResponse.ToString()));
            }
        }

        /// <summary>
        /// Triggered when authentication must be done.
        /// </summary>
        /// <param name="view">The Web view.</param>
        /// <param name="handler">The handler.</param>
        /// <param name="host">The host.</param>
        /// <param name="realm">The realm.</param>
        public override async void OnReceivedHttpAuthRequest(WebView view, HttpAuthHandler handler, string host, string realm)
        {
            // Credentials go only to the report server itself, and once a request: a repeated
            // challenge means they were refused.
            if (!string.Equals(host, "reports.intranet.example", StringComparison.OrdinalIgnoreCase) || !handler.UseHttpAuthUsernamePassword())
            {
                handler.Cancel();
                return;
            }

            string username = await _xamarinEssentials.SecureStorageGetAsync(Constants.StorageKeyUserLogin).ConfigureAwait(false);
            string password = await _xamarinEssentials.SecureStorageGetAsync(Constants.StorageKeyUserPassword).ConfigureAwait(false);
            if (username == null || password == null)
            {
                handler.Cancel();
                return;
            }
            handler.Proceed(username.Trim(), password.Trim());
        }
    }
}
