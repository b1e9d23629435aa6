/*
 * Controls the WebView that shows reports: AttachWebView binds the view, its progress overlay and
 * the share and open actions, and must run before LoadUri or any WebView callback because they all
 * use those fields. LoadUri either loads the page or, for PDF addresses, downloads the file into
 * the cache and passes a content URI to the open action. The WebViewClient overrides then fade the
 * page in or keep it hidden, start and cancel a request-timeout timer, intercept navigations for
 * Power BI login, SSO login pages and CSV downloads, answer NTLM challenges from secure storage,
 * and report outcomes through the public events and bound commands.
 */
using System;
using System.Linq;
using Android.Content;
using System.Threading;
using LorreVo.Core;
using System.Threading.Tasks;
using Android.Webkit;
using MvvmCross.Views;
using MvvmCross.Commands;
using LorreVo.Core.Contracts.Other;
using LorreVo.Core.Contracts.Services;
using Android.OS;
using Android.App;
using Java.IO;
using Android.Widget;
using LoggingServices;
using LorreVo.Core.Helpers;

namespace LorreVo.Droid.Helpers
{
    public class WebViewHelper : WebViewClient
    {
        private static readonly LoggingServices.ILogContext LogContext = LorreVo.Core.Helpers.LogHelper.CreateContext(typeof(WebViewHelper));

        private IAuthorizationService _authorizationService;
        private readonly IWebRequestService _webRequestService;
        private readonly IXamarinEssentials _xamarinEssentials;
        private WebView _webView;
        private Activity _activity;
        private FrameLayout _progressBarLayout;
        private IMvxCommand _unauthorizedErrorCommand;
        private IMvxCommand<string> _powerBiLoginCommand;
        /// <summary>
        /// Set by each non-PDF LoadUri and consumed by the next OnPageFinished, which wipes the
        /// history so Back cannot return to pages from before the load; while it is set, Back
        /// reports false.
        /// </summary>
        private bool _clearHistory;
        private Action<Android.Net.Uri> _shareFileAction;
        private Action<Android.Net.Uri> _openFileAction;
        /// <summary>
        /// Cancelled by OnPageFinished, by an NTLM challenge and by the next page start, any of
        /// which stops the pending timeout.
        /// </summary>
        private CancellationTokenSource _requestTimeoutCancellationTokenSource;
        /// <summary>
        /// Cancelling it during OpenPdfFile's final delay stops that PDF from being opened;
        /// OnPageFinished and the next OpenPdfFile both do so.
        /// </summary>
        private CancellationTokenSource _pdfRedirectionCancellationTokenSource;
        /// <summary>
        /// Reset on every page start and set by OnReceivedError; while set, OnPageFinished does not
        /// make the WebView visible.
        /// </summary>
        private bool _errorReceived;
        private string _lastLoadedUri;
        /// <summary>
        /// Set when an NTLM challenge cannot be answered, cleared by LoadUri and checked in
        /// OnPageFinished.
        /// </summary>
        private bool _ntlmUnauthorized = false;

        /// <summary>
        /// Subfolders of the app cache directory; GetUriForFile needs a FileProvider with the
        /// package name plus _authoritySuffix as authority whose paths include them, or it throws.
        /// </summary>
        private static readonly string _sharedCsvFilesPath = "csv_files";
        private static readonly string _cachedPdfFilesPath = "pdf_files";
        private static readonly string _authoritySuffix = ".fileprovider";

        public event EventHandler RequestTimeOut;
        public event EventHandler NoInternet;
        public event EventHandler LoadError;
        public event EventHandler WrongUrl;
        public event EventHandler CacheLoadedChart;
        public event EventHandler NtlmAccessDenied;
        public event EventHandler NtlmUnauthorized;
        public event EventHandler LoadPdfFile; //Report might need a bit of time to render page content, so we wait to open a pdf file until webview page "thinks" it is loaded

        public WebViewHelper(IAuthorizationService authorizationService, IWebRequestService webRequestService,
            IXamarinEssentials xamarinEssentials)
        {
            _authorizationService = authorizationService;
            _webRequestService = webRequestService;
            _xamarinEssentials = xamarinEssentials;
        }

        public void BindUnauthorizedCommand(IMvxCommand command)
        {
            _unauthorizedErrorCommand = command;

            // Invoke AuthorizationExpired command if NTLM failed during its initialization
            if (_authorizationService.AuthorizationInfo is null)
            {
                command.Execute();
            }
        }

        public void BindPowerBiLoginCommand(IMvxCommand<string> command)
        {
            _powerBiLoginCommand = command;
        }

        /// <summary>
        /// The WebView starts invisible and stays so until a page finishes without error; page
        /// scripts can reach the JSInterface as the "Android" object, and downloads go through
        /// BlobDownloadListener.
        /// </summary>
        public void AttachWebView(Activity activity, WebView webView, FrameLayout progressBarLayout, Action<Android.Net.Uri> actionOnShare, Action<Android.Net.Uri> actionOnOpen)
        {
            LogContext.Trace();

            _webView = webView;
            _webView.Settings.JavaScriptEnabled = true;
            _webView.Settings.DomStorageEnabled = true;
            _webView.SetWebViewClient(this);
            _webView.Visibility = Android.Views.ViewStates.Invisible;

            EnableCorrectScalingAndZoomingInWebView();

            _activity = activity;
            _shareFileAction = actionOnShare;
            _openFileAction = actionOnOpen;

            _progressBarLayout = progressBarLayout;
            _progressBarLayout.Visibility = Android.Views.ViewStates.Gone;

            _webView.AddJavascriptInterface(new JSInterface(activity, actionOnShare), "Android");
            _webView.SetDownloadListener(new BlobDownloadListener(webView));
        }

        public void LoadUri(System.Uri uri, bool shouldUpdateCache = true)
        {
            // A null URI only hides the overlay and raises WrongUrl; the WebView is left as it
            // was.
            if(uri == null)
            {
                if (_progressBarLayout.Visibility == Android.Views.ViewStates.Visible)
                {
                    _progressBarLayout.Visibility = Android.Views.ViewStates.Gone;
                }
                WrongUrl?.Invoke(this, EventArgs.Empty);
                return;
            }

            LogContext.Trace(new Log($"[LoadUri] Uri: {uri}, should update cache: {shouldUpdateCache}"));

            // Updating the cache means loading from the network without using the cache; otherwise
            // cached content is used when present, else the network.
            _webView.Settings.CacheMode = shouldUpdateCache ? CacheModes.NoCache : CacheModes.CacheElseNetwork;
            // Reset WebView even if it's PDF file, to avoid different issues with WebView
            _webView.OnResume();
            // Resuming undoes the OnPause and PauseTimers applied when a previous load timed out.
            _webView.ResumeTimers();
            _lastLoadedUri = uri.ToString();
            _ntlmUnauthorized = false;

            if (_progressBarLayout.Visibility == Android.Views.ViewStates.Gone)
            {
                _progressBarLayout.Visibility = Android.Views.ViewStates.Visible;
            }

            // Last dot-separated part of the address, compared case-sensitively:
            // "a/report.pdf/contents" gives "pdf/contents" and "a/report.pdf" gives "pdf", but
            // "a/report.pdf?x=1" gives "pdf?x=1" and is loaded as a page.
            var lastUrlComponent = uri.OriginalString.Split(".").Last();

            if (lastUrlComponent.Equals("pdf/contents") || lastUrlComponent.Equals("pdf"))
            {
                _progressBarLayout.Visibility = Android.Views.ViewStates.Gone;
                LoadPdfFile?.Invoke(this, EventArgs.Empty);
                // Runs without being awaited, so LoadUri returns while the PDF is downloaded and
                // opened.
                OpenPdfFile(uri.OriginalString, _openFileAction);
            }
            else
            {
                _webView.LoadUrl(uri.OriginalString);
                _clearHistory = true;
            }
        }

        public bool Back()
        {
            LogContext.Trace();

            var backForwardList = _webView.CopyBackForwardList();
            // Going back is refused while a fresh load is pending (_clearHistory set) and at the
            // first history entry; false tells the caller that nothing was navigated.
            if (backForwardList.CurrentIndex > 0 && !_clearHistory)
            {
                _webView.GoBack();
                return true;
            }
            else
            {
                return false;
            }
        }

        public override async void OnPageStarted(WebView view, string url, Android.Graphics.Bitmap favicon)
        {
            base.OnPageStarted(view, url, favicon);

            // Each page start clears the previous error, hides the page behind the overlay and
            // disables it until OnPageFinished.
            _errorReceived = false;

            _progressBarLayout.Visibility = Android.Views.ViewStates.Visible;
            _webView.Animate().Alpha(0);
            _webView.Enabled = false;

            // The callback returns to the WebView at this await; the timer runs on, and a newer
            // page start cancels it.
            await SetRequestListener(view).ConfigureAwait(false);
        }

        public override void OnPageFinished(WebView view, string url)
        {
            //Cancelling request timeout check after the page was loaded
            _requestTimeoutCancellationTokenSource?.Cancel();

            // All redirections was finished
            _pdfRedirectionCancellationTokenSource?.Cancel();

            // Consumes the flag from LoadUri: after ClearHistory the current page is the only
            // history entry, so Back returns false until the user navigates further.
            if (_clearHistory)
            {
                _clearHistory = false;
                _webView.ClearHistory();
            }

            base.OnPageFinished(view, url);
            _progressBarLayout.Visibility = Android.Views.ViewStates.Gone;

            // An unanswered NTLM challenge ends here with the page still faded out and disabled.
            if (_ntlmUnauthorized)
            {
                LogContext.Trace(new Log("NtlmAuthorization failed, user is unauthorized"));
                NtlmUnauthorized?.Invoke(this, EventArgs.Empty);
                return;
            }

            // Case-sensitive substring checks on the final URL; a denied page also stays faded out
            // and disabled.
            if (url.Contains("mbldenied") || url.Contains("AccessDenied"))
            {
                LogContext.Trace(new Log("NtlmAuthorization failed, access is denied"));
                NtlmAccessDenied?.Invoke(this, EventArgs.Empty);
                return;
            }

            _webView.Animate().Alpha(1);
            _webView.Enabled = true;

            // When page is loaded from the cache we attach actions to remained elements on the page
            if(_lastLoadedUri == url)
            {
                // Raised only when the finished URL equals the requested one character for
                // character; a load that ended on a redirected address does not raise it.
                CacheLoadedChart?.Invoke(this, EventArgs.Empty);
            }

            if (!_errorReceived)
            {
                // Only shown when no error arrived since the page started; a page that failed
                // keeps the visibility OnReceivedError set.
                if (_webView.Visibility == Android.Views.ViewStates.Invisible)
                {
                    _webView.Visibility = Android.Views.ViewStates.Visible;
                }
            }
        }

        public override void OnReceivedError(WebView view, [Android.Runtime.GeneratedEnum] ClientError errorCode, string description, string failingUrl)
        {
            LogContext.Trace(new Log("Url={0}, ErrorCode={1}, Description={2}", failingUrl, errorCode, description));
            base.OnReceivedError(view, errorCode, description, failingUrl);

            _errorReceived = true;

            // Case-insensitive because of ToUpper: a description like
            // "net::err_internet_disconnected" also counts as no connection.
            if (description?.ToUpper()?.Contains("ERR_INTERNET_DISCONNECTED") == true)
            {
                NoInternet?.Invoke(this, EventArgs.Empty);
                _webView.Visibility = Android.Views.ViewStates.Invisible;
                return;
            }

            LoadError?.Invoke(this, EventArgs.Empty);
            _webView.Visibility = Android.Views.ViewStates.Invisible;
        }

        public override void OnReceivedHttpError(global::Android.Webkit.WebView view, global::Android.Webkit.IWebResourceRequest request, global::Android.Webkit.WebResourceResponse errorResponse)
        {
            LogContext.Trace(new Log("Url={0}, StatusCode={1}, Reason={2}", request.Url, errorResponse.StatusCode, errorResponse.ReasonPhrase));
            // HTTP errors from hosts starting with "reports.example" are ignored completely: no
            // overlay change, no command and no base call.
            if (request.Url.Host.StartsWith("reports.example"))
            {
                return;
            }

            _progressBarLayout.Visibility = Android.Views.ViewStates.Gone;

            // The check uses the page URL, not the failing request's, so a 401 or 403 from any
            // resource of a non-Power BI page stops the load and runs the unauthorized command; on
            // Power BI pages, and for other codes, the base handler runs.
            if (!view.Url.StartsWith(Constants.PowerBiUrl))
            {
                if(errorResponse.StatusCode == (int)System.Net.HttpStatusCode.Forbidden || errorResponse.StatusCode == (int)System.Net.HttpStatusCode.Unauthorized)
                {
                    _webView.StopLoading();
                    _unauthorizedErrorCommand?.Execute();
                    return;
                }
            }

            base.OnReceivedHttpError(view, request, errorResponse);
        }

        /// <summary>
        /// Older Android versions call this string overload and newer ones the request overload;
        /// both share one decision, and true keeps the WebView from loading the URL.
        /// </summary>
        public override bool ShouldOverrideUrlLoading(WebView view, string url)
        {
            if (ShouldOverrideUrlLoading(url))
            {
                return true;
            }

            return base.ShouldOverrideUrlLoading(view, url);
        }

        public override bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request)
        {
            if (ShouldOverrideUrlLoading(request.Url.ToString()))
            {
                return true;
            }

            return base.ShouldOverrideUrlLoading(view, request);
        }

        /// <summary>
        /// The checks run in order and the first match wins: history match, Power BI login
        /// redirect, SSO login page, then a .csv file.
        /// </summary>
        private bool ShouldOverrideUrlLoading(string url)
        {
            LogContext.Trace(new Log("Url={0}", url));

            var backForwardList = _webView.CopyBackForwardList();

            if (backForwardList.CurrentIndex > 0)
            {
                // if at the previous index there is a history item with URI similar to the one being loaded, it means that we are back on track after deep linking timeout
                if (backForwardList.GetItemAtIndex(backForwardList.CurrentIndex - 1).Url == url)
                {
                    // Example: history [A, B] at B with a navigation to A goes back to A rather
                    // than adding a third entry; the navigation is cancelled even when Back
                    // declines because _clearHistory is set.
                    Back();
                    return true;
                }
            }

            if (url.StartsWith(Constants.PowerBiLoginRedirectionUri))
            {
                _webView.StopLoading();
                _powerBiLoginCommand?.Execute(url);
                return true;
            }

            if (_authorizationService.IsSsoLoginPageUrl(url))
            {
                _webView.StopLoading();
                _unauthorizedErrorCommand?.Execute();
                return true;
            }

            // Last dot-separated part compared ignoring case: "files/data.csv" and
            // "files/DATA.CSV" both download, "data.csv?x=1" does not.
            if (url.Split('.').Last().Equals("csv", StringComparison.OrdinalIgnoreCase))
            {
                DownloadFile(url, _shareFileAction);
                return true;
            }

            return false;
        }

        /// <summary> WebView has no standard callback for request timeout so we start the task which live its own life parallel to webview loading status </summary>
        private async System.Threading.Tasks.Task SetRequestListener(WebView view)
        {
            LogContext.Trace();

            // Captured for logging, since the WebView may be on another page when the timer ends.
            var url = view.Url;

            // Only one timer is live: a newer page start cancels the previous one, which then
            // exits through the OperationCanceledException handler below.
            if(_requestTimeoutCancellationTokenSource != null && !_requestTimeoutCancellationTokenSource.IsCancellationRequested)
            {
                _requestTimeoutCancellationTokenSource.Cancel();
            }

            _requestTimeoutCancellationTokenSource = new CancellationTokenSource();

            try
            {
                await Task.Run(async () =>
                {
                    await Task.Delay(Constants.RequestTimeoutIntervalInMiliSeconds, _requestTimeoutCancellationTokenSource.Token).ConfigureAwait(false);

                    //If the task was active after 60000ms => show action
                    if (!_requestTimeoutCancellationTokenSource.Token.IsCancellationRequested)
                    {
                        LogContext.Trace(new Log("Request has timed out on Webview's loading for url: " + url));
                        // UI changes are posted to the main thread because this runs on a
                        // thread-pool thread.
                        Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() =>
                        {
                            _progressBarLayout.Visibility = Android.Views.ViewStates.Gone;
                            _webView.Visibility = Android.Views.ViewStates.Invisible;
                            // PauseTimers pauses JavaScript timers of all WebViews in the process;
                            // LoadUri resumes both on the next load.
                            view.OnPause();
                            view.PauseTimers();
                            RequestTimeOut?.Invoke(this, EventArgs.Empty);
                        });
                    }
                }, _requestTimeoutCancellationTokenSource.Token).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                // Cancellation during the delay lands here; TaskCanceledException derives from
                // OperationCanceledException.
                LogContext.Trace(new Log("Request timeout listener cancelled for url: " + url));
            }
        }

        private void EnableCorrectScalingAndZoomingInWebView()
        {
            // An initial scale of 1 percent together with overview mode and a wide viewport makes
            // the page open zoomed out to fit its width; pinch zoom works without on-screen zoom
            // buttons.
            _webView.SetInitialScale(1);
            _webView.Settings.LoadWithOverviewMode = true;
            _webView.Settings.UseWideViewPort = true;
            _webView.Settings.SetSupportZoom(true);
            _webView.Settings.BuiltInZoomControls = true;
            _webView.Settings.DisplayZoomControls = false;
        }

        private async void DownloadFile(string url, Action<Android.Net.Uri> action)
        {
            LogContext.Trace(new Log("Url={0}", url));

            try
            {
                // Path.GetFileName takes the part after the last slash: "files/data.csv" gives
                // "data.csv", and a later download with the same name overwrites it because of
                // FileMode.Create.
                var fileName = global::System.IO.Path.GetFileName(url);

                var cachePath = new Java.IO.File(_activity.ApplicationContext.CacheDir, _sharedCsvFilesPath);
                cachePath.Mkdirs();

                var cancellationTokenSource = new CancellationTokenSource();
                using (var stream = await this._webRequestService.GetStreamAsync(url, cancellationTokenSource.Token).ConfigureAwait(false))
                {
                    using (var fileStream = new global::System.IO.FileStream(global::System.IO.Path.Combine(cachePath.AbsolutePath, fileName),
                                                           global::System.IO.FileMode.Create))
                    {
                        await stream.CopyToAsync(fileStream).ConfigureAwait(false);
                    }

                    var file = new Java.IO.File(cachePath, fileName);

                    // The share action gets a content URI from the FileProvider, not a file path.
                    var uri = AndroidX.Core.Content.FileProvider.GetUriForFile(_activity.ApplicationContext, _activity.ApplicationContext.PackageName + _authoritySuffix, file);

                    action?.Invoke(uri);
                }
            }
            catch (global::System.Security.SecurityException ex)
            {
                // Only these exception types are logged; a failed download does not reach the
                // share action.
                LogContext.HandledException(ex);
            }
            catch (global::System.IO.FileNotFoundException ex)
            {
                LogContext.HandledException(ex);
            }
            catch (global::System.IO.DirectoryNotFoundException ex)
            {
                LogContext.HandledException(ex);
            }
            catch (global::System.IO.PathTooLongException ex)
            {
                LogContext.HandledException(ex);
            }
            catch (ObjectDisposedException ex)
            {
                LogContext.HandledException(ex);
            }
            catch (global::System.IO.IOException ex)
            {
                LogContext.HandledException(ex);
            }
        }

        private async void OpenPdfFile(string url, Action<Android.Net.Uri> action)
        {
            LogContext.Trace(new Log("Url={0}", url));

            // A new PDF request cancels the wait of one still pending, so only the latest PDF gets
            // opened.
            if (_pdfRedirectionCancellationTokenSource != null && !_pdfRedirectionCancellationTokenSource.IsCancellationRequested)
            {
                _pdfRedirectionCancellationTokenSource.Cancel();
            }

            _pdfRedirectionCancellationTokenSource = new CancellationTokenSource();

            if (_pdfRedirectionCancellationTokenSource.Token.IsCancellationRequested)
            {
                return;
            }

            try
            {
                // A ".pdf/contents" address is named after its ".pdf" part, as each report's own.
                var fileName = global::System.IO.Path.GetFileName(url.EndsWith(".pdf/contents") ? url.Remove(url.Length - "/contents".Length) : url);

                var cachePath = new Java.IO.File(_activity.ApplicationContext.CacheDir, _cachedPdfFilesPath);

                var file = new Java.IO.File(cachePath, fileName);

                // A cached file with the same name is reused without downloading again, whatever
                // the address it came from.
                if (!file.Exists())
                {
                    cachePath.Mkdirs();

                    var cancellationTokenSource = new CancellationTokenSource();

                    using (var stream = await this._webRequestService.GetStreamAsync(url, cancellationTokenSource.Token).ConfigureAwait(false))
                    using (var fileStream = new global::System.IO.FileStream(global::System.IO.Path.Combine(cachePath.AbsolutePath, fileName),
                                               global::System.IO.FileMode.Create))
                    {
                        await stream.CopyToAsync(fileStream).ConfigureAwait(false);
                        file = new Java.IO.File(cachePath, fileName);
                    }
                }

                var uri = AndroidX.Core.Content.FileProvider.GetUriForFile(_activity.ApplicationContext, _activity.ApplicationContext.PackageName + _authoritySuffix, file);

                // The open is held back for this delay; if OnPageFinished or another PDF request
                // cancels the token meanwhile, TaskCanceledException is logged and neither the
                // open action nor CacheLoadedChart runs.
                await Task.Delay(PlatformConstants.PdfRedirectionTimeoutIntervalInMiliSeconds, _pdfRedirectionCancellationTokenSource.Token).ConfigureAwait(false);

                action?.Invoke(uri);
                CacheLoadedChart?.Invoke(this, EventArgs.Empty);
            }
            catch (TaskCanceledException ex)
            {
                LogContext.HandledException(ex);
            }
            catch (ObjectDisposedException ex)
            {
                LogContext.HandledException(ex);
            }
            catch (global::System.Security.SecurityException ex)
            {
                LogContext.HandledException(ex);
            }
            catch (global::System.IO.FileNotFoundException ex)
            {
                LogContext.HandledException(ex);
            }
            catch (global::System.IO.DirectoryNotFoundException ex)
            {
                LogContext.HandledException(ex);
            }
            catch (global::System.IO.PathTooLongException ex)
            {
                LogContext.HandledException(ex);
            }
            catch (global::System.IO.IOException ex)
            {
                LogContext.HandledException(ex);
            }
        }

        public override async void OnReceivedHttpAuthRequest(WebView view, HttpAuthHandler handler, string host, string realm)
        {
            // Challenges from any host other than exactly "reports.example", ignoring case, are
            // declined.
            if (!string.Equals(host, "reports.example", StringComparison.OrdinalIgnoreCase))
            {
                handler.Cancel();
                return;
            }
            LogContext.Trace(new Log($"[Ntlm authentication challenge - foreground] url: {view.Url}"));

            // The timeout timer is stopped so time spent answering the challenge does not count as
            // a request timeout; it is not restarted for this page.
            if (_requestTimeoutCancellationTokenSource != null && !_requestTimeoutCancellationTokenSource.IsCancellationRequested)
            {
                _requestTimeoutCancellationTokenSource.Cancel();
            }

            // A repeated challenge means the stored credentials were refused: the user is
            // unauthorized, as without stored credentials below.
            if (!handler.UseHttpAuthUsernamePassword())
            {
                // OnPageFinished sees this flag and raises NtlmUnauthorized instead of showing the
                // page.
                _ntlmUnauthorized = true;
                handler.Cancel();
                return;
            }

            LogContext.Trace(new Log("[Ntlm authentication challenge - foreground] handler proceed with the help of Secure Storage"));

            // The handler is answered after these awaits; this async void override has already
            // returned to the WebView by then.
            var username = await _xamarinEssentials.SecureStorageGetAsync(Constants.StorageKeyUserLogin).ConfigureAwait(false);
            var password = await _xamarinEssentials.SecureStorageGetAsync(Constants.StorageKeyUserPassword).ConfigureAwait(false);
            if (username == null || password == null)
            {
                _ntlmUnauthorized = true;
                handler.Cancel();
                return;
            }

            handler.Proceed(username.Trim(), password.Trim());
        }
    }
}
