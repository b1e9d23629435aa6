using System.Net;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Webkit;
using LoggingServices;
using MvvmCross.Commands;
using LorreVo.Core.Helpers;
using WebView = Android.Webkit.WebView;

namespace LorreVo.Droid.Helpers
{
    /// <summary>
    /// WebViewClient for PowerBiLoginWebView.
    /// </summary>
    /// <seealso cref="Android.Webkit.WebViewClient" />
    public class WebViewClientPowerBiLogin : WebViewClient
    {
        private static readonly ILogContext LogContext = LorreVo.Core.Helpers.LogHelper.CreateContext(typeof(WebViewClientPowerBiLogin));

        private IMvxAsyncCommand<bool> _closeCommand;
        private IMvxAsyncCommand _errorCommand;
        private Android.Widget.FrameLayout _progressBarLayout;
        private WebView _webView;
        private string _uri;

        /// <summary>
        /// Initializes a new instance of the <see cref="WebViewClientPowerBiLogin"/> class.
        /// </summary>
        /// <param name="webView">The web view.</param>
        /// <param name="progressBarLayout">progress bar layout.</param>
        /// <param name="uri">The Power BI Uri.</param>
        public WebViewClientPowerBiLogin(WebView webView, Android.Widget.FrameLayout progressBarLayout, string uri)
        {
            _progressBarLayout = progressBarLayout;
            _webView = webView;
            _uri = uri;
            Setup();
        }

        /// <summary>
        /// Binds the close command.
        /// </summary>
        /// <param name="command">The close command.</param>
        public void BindCloseCommand(IMvxAsyncCommand<bool> command)
        {
            _closeCommand = command;
        }

        /// <summary>
        /// Binds the error command.
        /// </summary>
        /// <param name="command">The error command.</param>
        public void BindErrorCommand(IMvxAsyncCommand command)
        {
            _errorCommand = command;
        }

        /// <summary>
        /// Triggered when page is started to load.
        /// </summary>
        /// <param name="view">The Web view.</param>
        /// <param name="url">The URL.</param>
        /// <param name="favicon">The favicon.</param>
        public override void OnPageStarted(WebView view, string url, Bitmap favicon)
        {
            base.OnPageStarted(view, url, favicon);
            _webView.Animate().Alpha(0);
            _webView.Enabled = false;
            _progressBarLayout.Visibility = Android.Views.ViewStates.Visible;
        }

        /// <summary>
        /// Triggered when page is finished to load.
        /// </summary>
        /// <param name="view">The Web view.</param>
        /// <param name="url">The URL.</param>
        public override void OnPageFinished(WebView view, string url)
        {
            base.OnPageFinished(view, url);
            _progressBarLayout.Visibility = Android.Views.ViewStates.Gone;
            _webView.Animate().Alpha(1);
            _webView.Enabled = true;
            _webView.Visibility = Android.Views.ViewStates.Visible;
            if (url.StartsWith(Constants.PowerBiSuccessfulKMSIRedirectionUrl))
            {
                LogContext.Trace(new Log($"Successful login's indication with url: {url}"));
                _closeCommand?.Execute(true);
            }
        }

        /// <summary>
        /// Triggered when the old error is received.
        /// </summary>
        /// <param name="view">The Web view.</param>
        /// <param name="errorCode">The error code.</param>
        /// <param name="description">The description.</param>
        /// <param name="failingUrl">The failing URL.</param>
        public override async void OnReceivedError(WebView view, [GeneratedEnum] ClientError errorCode, string description, string failingUrl)
        {
            LogContext.Trace(new Log("Url={0}, ErrorCode={1}, Description={2}", failingUrl, errorCode, description));
            base.OnReceivedError(view, errorCode, description, failingUrl);
            _webView.Visibility = Android.Views.ViewStates.Invisible;
            _closeCommand?.Execute(true);
        }

        /// <summary>
        /// Triggered when the new error is received.
        /// </summary>
        /// <param name="view">The Web view.</param>
        /// <param name="request">The request which throws the error.</param>
        /// <param name="errorResponse">The error.</param>
        public override async void OnReceivedHttpError(WebView view, IWebResourceRequest request, WebResourceResponse errorResponse)
        {
            LogContext.Trace(new Log("Url={0}, StatusCode={1}, Reason={2}", request.Url, errorResponse.StatusCode, errorResponse.ReasonPhrase));
            if (errorResponse.StatusCode == (int)HttpStatusCode.Forbidden || errorResponse.StatusCode == (int)HttpStatusCode.Unauthorized || errorResponse.StatusCode == (int)HttpStatusCode.InternalServerError)
            {
                _webView.Visibility = Android.Views.ViewStates.Invisible;
                if (_errorCommand != null)
                {
                    await _errorCommand.ExecuteAsync(null);
                }
                _closeCommand?.Execute(true);
            }
            else
            {
                base.OnReceivedHttpError(view, request, errorResponse);
            }
        }

        private void Setup()
        {
            _webView.SetWebViewClient(this);
            _webView.Settings.JavaScriptEnabled = true;
            _webView.Settings.DomStorageEnabled = true;
            _webView.Visibility = Android.Views.ViewStates.Invisible;
            _progressBarLayout.Visibility = Android.Views.ViewStates.Gone;
            EnableCorrectScalingAndZoomingInWebView();

            _webView.LoadUrl(_uri);
        }

        private void EnableCorrectScalingAndZoomingInWebView()
        {
            _webView.SetInitialScale(1);
            _webView.Settings.LoadWithOverviewMode = true;
            _webView.Settings.UseWideViewPort = true;
            _webView.Settings.SetSupportZoom(true);
            _webView.Settings.BuiltInZoomControls = true;
            _webView.Settings.DisplayZoomControls = false;
        }
    }
}
