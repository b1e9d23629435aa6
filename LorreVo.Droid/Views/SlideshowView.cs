/*
 * Shows one chart page in a WebView, with an error panel laid over the page on failures. The view
 * model's Uri is bound to the Uri property, so each new address hides the panel and loads through
 * WebViewHelper, skipping the cache when the chart data is stale or live. Helper events (timeout,
 * no internet, load error and two authentication failures) fill the panel with a message, and only
 * the retryable ones show the refresh button. Refresh taps and re-authentication reload without
 * cache, Excel downloads go to the share chooser and PDFs open in another app.
 */
using System;
using System.Linq.Expressions;
using Xamarin.Essentials;
using Android.App;
using Android.Content.PM;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using MvvmCross;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Views;
using LorreVo.Core;
using LorreVo.Core.Contracts.Primitives;
using LorreVo.Core.ViewModels;
using LorreVo.Droid.Controls;
using LorreVo.Droid.Helpers;
using LorreVo.Droid.Services;

namespace LorreVo.Droid.Views
{
    [Activity(Label = "SlideshowView", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize, Theme = "@style/AppTheme")]
    public class SlideshowView : MvxActivity<SlideshowViewModel>
    {
        WebView _webView;
        WebViewHelper _webViewHelper;
        RelativeLayout _errorView;
        TextView _errorMessageView;
        Button _refreshButton;
        /// <summary>
        /// Resolved from the MvvmCross container during field initialisation, before OnCreate, so
        /// the container must already be set up.
        /// </summary>
        private ISharingService _sharingService = Mvx.IoCProvider.Resolve<ISharingService>();
        private int currentSystemTheme;

        private System.Uri _uri;
        public System.Uri Uri
        {
            get => _uri;
            set
            {
                // The setter uses _errorView and _webViewHelper, so it needs OnCreate to have
                // assigned them; the binding is applied only after that.
                _errorView.Visibility = ViewStates.Gone;
                _uri = value;
                // Cache is bypassed when the chart was never cached, is live, or is older than its
                // refresh period. Example: refresh every 30 minutes, cached 45 minutes ago: the
                // cutoff is 30 minutes ago, the cache date is earlier, so the page loads uncached.
                var isUncachedData = !ViewModel.CurrentChart.IsCached
                                        || ViewModel.CurrentChart.IsLive
                                        || ViewModel.CurrentChart.CacheDate < DateTime.UtcNow.AddMinutes(-ViewModel.CurrentChart.RefreshFrequencyInMinutes);
                _webViewHelper.LoadUri(value, isUncachedData);
            }
        }

        /// <summary>
        /// ConfigurationChanges lists orientation and screen size, so rotation arrives here instead
        /// of recreating the activity, and the error layout must be adjusted by hand.
        /// </summary>
        public override void OnConfigurationChanged(Android.Content.Res.Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);
            ReloadErrorView(newConfig);
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            currentSystemTheme = (int)AppInfo.RequestedTheme;

            // FLAG_SECURE stops screenshots and keeps the content off non-secure displays.
            Window.SetFlags(WindowManagerFlags.Secure, WindowManagerFlags.Secure);

            SetContentView(Resource.Layout.SlideshowView);

            // ReloadHandler moves the reload onto the UI thread before touching views.
            ViewModel.ReloadOnReauthentication += ReloadHandler;

            // Built through the container so its dependencies are injected; every event is
            // subscribed before the WebView is attached.
            _webViewHelper = Mvx.IoCProvider.IoCConstruct<WebViewHelper>();
            _webViewHelper.BindUnauthorizedCommand(ViewModel.UnauthorizedCommand);
            _webViewHelper.RequestTimeOut += RequestTimeOutHandler;
            _webViewHelper.NoInternet += NoInternetHandler;
            _webViewHelper.LoadError += LoadErrorHandler;
            _webViewHelper.NtlmUnauthorized += NtlmUnauthorizedHandler;
            _webViewHelper.NtlmAccessDenied += NtlmAccessDeniedHandler;

            var webViewContainerFrameLayout = FindViewById<FrameLayout>(Resource.Id.webView_container);
            _webView = FindViewById<WebView>(Resource.Id.webView);
            // The last two arguments are the callbacks the helper calls with a content URI for
            // Excel downloads and PDF links.
            _webViewHelper.AttachWebView(this, _webView, webViewContainerFrameLayout, DownloadExcelFileAction, OpenPdfFileAction);

            var backButton = FindViewById<ImageButton>(Resource.Id.backButton);
            backButton.Click += ClickHandlerBackButton;
            
            _errorView = FindViewById<RelativeLayout>(Resource.Id.error_view);
            _errorMessageView = FindViewById<TextView>(Resource.Id.error_message_view);
            _refreshButton = FindViewById<Button>(Resource.Id.page_refresh_button);
            _refreshButton.Click += ClickHandlerRefreshButton;

            // Applied after every view field is set, because the Uri setter uses _errorView and
            // _webViewHelper when the binding pushes a value.
            var set = this.CreateBindingSet<SlideshowView, SlideshowViewModel>();
            set.Bind(this).For(v => v.Uri).To(vm => vm.Uri);
            set.Apply();

            InitZoneViewNavigationButtons();
        }

        /// <summary>
        /// Authentication failures hide the refresh button with Invisible, which keeps its layout
        /// space, so no retry is offered.
        /// </summary>
        private void NtlmUnauthorizedHandler(object sender, EventArgs e)
        {
            _errorMessageView.Text = LorreVo.Core.Resources.NtlmUnauthorized;
            _refreshButton.Visibility = ViewStates.Invisible;
            _errorView.Visibility = ViewStates.Visible;
        }


        private void NtlmAccessDeniedHandler(object sender, EventArgs e)
        {
            _errorMessageView.Text = LorreVo.Core.Resources.AccessDenied;
            _refreshButton.Visibility = ViewStates.Invisible;
            _errorView.Visibility = ViewStates.Visible;
        }

        /// <summary>
        /// Timeout, no-internet and generic load errors show the refresh button, letting the user
        /// retry.
        /// </summary>
        private void RequestTimeOutHandler(object sender, EventArgs e)
        {
            _errorMessageView.Text = LorreVo.Core.Resources.WebviewRequestTimeOut;
            _refreshButton.Visibility = ViewStates.Visible;
            _errorView.Visibility = ViewStates.Visible;
        }

        private void NoInternetHandler(object sender, EventArgs e)
        {
            _errorMessageView.Text = LorreVo.Core.Resources.NoInternet;
            _refreshButton.Visibility = ViewStates.Visible;
            _errorView.Visibility = ViewStates.Visible;
        }
        private void LoadErrorHandler(object sender, EventArgs e)
        {
            _errorMessageView.Text = LorreVo.Core.Resources.WebviewGenericError;
            _refreshButton.Visibility = ViewStates.Visible;
            _errorView.Visibility = ViewStates.Visible;
        }

        /// <summary>
        /// Reloads the bound address with the cache bypassed, whatever the chart's cache state.
        /// </summary>
        private void ClickHandlerRefreshButton(object sender, EventArgs e)
        {
            _errorView.Visibility = ViewStates.Gone;
            _webViewHelper.LoadUri(ViewModel.Uri, true);
        }

        void ReloadHandler()
        {
            // Views may only be changed on the UI thread, so the reload is posted there.
            RunOnUiThread(() =>
            {
                _errorView.Visibility = ViewStates.Gone;
                _webViewHelper.LoadUri(ViewModel.Uri, true);
            });
        }

        /// <summary>
        /// A null URI is ignored; otherwise the file goes to the share chooser.
        /// </summary>
        private void DownloadExcelFileAction(Android.Net.Uri uri)
        {
            if (uri != null)
            {
                _sharingService.ShareFile(this, uri);
            }
        }

        private void OpenPdfFileAction(Android.Net.Uri uri)
        {
            if (uri != null)
            {
                // The redirect message covers the WebView area while the PDF is handed to an
                // external viewer.
                _errorMessageView.Text = LorreVo.Core.Resources.PdfRedirection;
                _refreshButton.Visibility = ViewStates.Invisible;
                _errorView.Visibility = ViewStates.Visible;
                _sharingService.OpenPdfFile(this, uri);
            }
        }

        void ClickHandlerBackButton(object sender, EventArgs e)
        {
            OnBackPressed();
        }
        private void InitZoneViewNavigationButtons()
        {
            // Each draggable button is registered with the other's id, linking the refresh button
            // and its root view for dragging.
            var buttonRefresh = FindViewById<DraggableButton>(Resource.Id.buttonRefresh);
            buttonRefresh.AttachViewToDrag(Resource.Id.refreshButtonRoot);
            var refreshButton = FindViewById<DraggableButton>(Resource.Id.refreshButtonRoot);
            refreshButton.AttachViewToDrag(Resource.Id.buttonRefresh);
        }

        private void ReloadErrorView(Android.Content.Res.Configuration newConfig)
        {
            var errorImage = FindViewById<AndroidX.AppCompat.Widget.AppCompatImageView>(Resource.Id.error_image_view);
            var pageRefreshButton = FindViewById<Button>(Resource.Id.page_refresh_button);
            // Portrait shows the error image and restores a padding_l bottom margin; landscape
            // hides the image and sets the margin to zero; any other orientation value leaves the
            // layout unchanged.
            if (newConfig.Orientation == Android.Content.Res.Orientation.Portrait)
            {
                errorImage.Visibility = ViewStates.Visible;
                // The cast requires the refresh button's parent to be a LinearLayout; any other
                // parent type throws InvalidCastException.
                var parameters = (Android.Widget.LinearLayout.LayoutParams)pageRefreshButton.LayoutParameters;

                // GetDimension returns pixels as a float, which the int cast truncates.
                var bottomMargin = Resources.GetDimension(Resource.Dimension.padding_l);
                parameters.SetMargins(parameters.LeftMargin, parameters.TopMargin, parameters.RightMargin, (int)bottomMargin);
                pageRefreshButton.LayoutParameters = parameters;
            }
            else if (newConfig.Orientation == Android.Content.Res.Orientation.Landscape)
            {
                errorImage.Visibility = ViewStates.Gone;
                var parameters = (Android.Widget.LinearLayout.LayoutParams)pageRefreshButton.LayoutParameters;
                parameters.SetMargins(parameters.LeftMargin, parameters.TopMargin, parameters.RightMargin, 0);
                pageRefreshButton.LayoutParameters = parameters;
            }
        }
    }
}
