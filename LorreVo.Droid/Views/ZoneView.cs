/*
 * Activity that shows one chart's web address in a WebView through a WebViewHelper, with an error
 * overlay, share buttons, a collapsible rate bar and dark-theme colouring. Data binding pushes the
 * view model's Uri into the Uri property, whose setter works out whether the cached copy is stale
 * and starts the load. Binding also pushes IsUseful into ChartRateSelected, which recolours the
 * yes and no buttons. Helper events drive the overlay: network and load errors cancel chart
 * caching and offer a refresh, while PDF and NTLM outcomes show only a message. A finished load
 * raises CacheLoadedChart, which caches the current chart and the last displayed list.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.ConstraintLayout.Widget;
using AndroidX.Core.Content;
using AndroidX.Transitions;
using MvvmCross.Binding.BindingContext;
using MvvmCross.ViewModels;
using LorreVo.Core.Contracts.Primitives;
using LorreVo.Core.Contracts.Services;
using LorreVo.Core.ViewModels;
using LorreVo.Droid.Controls;
using LorreVo.Droid.Helpers;
using LorreVo.Droid.Services;
using LorreVo.Core.Constants;
using Com.Tomergoldst.Tooltips;

namespace LorreVo.Droid.Views
{
    [Activity(Label = "ZoneView", Theme = "@style/AppTheme",
        ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize)]
    public class ZoneView : BaseActivity<ZoneViewModel>
    {
        /// <summary>
        /// Theme id that both colour methods compare against to choose dark styling.
        /// </summary>
        private const int DarkThemeId = SystemThemes.Dark;

        /// <summary>
        /// Resolved in the constructor rather than in OnCreate, so it is available before any
        /// lifecycle callback runs.
        /// </summary>
        private readonly ITooltipService _tooltipService;
        private WebView _webView;
        private WebViewHelper _webViewHelper;
        private ISharingService _sharingService;
        private IChartCachingService _chartCachingService;
        /// <summary>
        /// Starts false, so the first toggle in OnCreate makes the rate bar visible.
        /// </summary>
        private bool _zoneRateIsVisible;
        private AppCompatImageView _showRateButtonImage;
        private Button _rateYesButton;
        private Button _rateNoButton;
        private RelativeLayout _errorView;
        private TextView _errorMessageView;
        private Button _refreshButton;

        public ZoneView() : base(Resource.Layout.zoneView)
        {
            _tooltipService = MvvmCross.Mvx.IoCProvider.Resolve<ITooltipService>();
        }

        private System.Uri _uri;
        /// <summary>
        /// The setter runs whenever binding delivers a new view-model Uri. It hides any earlier
        /// error, cancels caching from the previous load and reloads.
        /// </summary>
        public System.Uri Uri
        {
            get => _uri;
            set
            {
                _errorView.Visibility = ViewStates.Gone;
                _uri = value;

                // True when the chart was never cached, or when a non-live chart's cache is older
                // than its refresh frequency. With a 30-minute frequency and a cache 45 minutes
                // old, CacheDate is earlier than now minus 30 minutes, so the result is true. A
                // cached live chart never counts as stale here.
                var isNotCached =
                    !ViewModel.CurrentChart.IsCached
                    || (!ViewModel.CurrentChart.IsLive && ViewModel.CurrentChart.CacheDate <
                        DateTime.UtcNow.AddMinutes(-ViewModel.CurrentChart.RefreshFrequencyInMinutes));

                _chartCachingService.CancelCaching();
                // Passes the staleness flag computed above; the refresh button and the reload
                // handler pass true every time.
                _webViewHelper.LoadUri(ViewModel.Uri, isNotCached);
            }
        }

        private bool? _chartRateSelected;
        public bool? ChartRateSelected
        {
            get => _chartRateSelected;
            set
            {
                _chartRateSelected = value;
                // The colours depend on the current theme, platform version and battery-saver
                // state as well as on the selection.
                OnChartRateSelectedSetColors(value, currentSystemTheme, currentAndroidVersion, currentBatteryState);
            }
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            _sharingService = MvvmCross.Mvx.IoCProvider.Resolve<ISharingService>();
            _chartCachingService = MvvmCross.Mvx.IoCProvider.Resolve<IChartCachingService>();

            var zoneViewRateBar = FindViewById<View>(Resource.Id.include);
            _showRateButtonImage = FindViewById<AppCompatImageView>(Resource.Id.show_rate_button_image);
            // Tapping anywhere on the included rate bar switches it between shown and hidden.
            zoneViewRateBar.Click += ClickHandler;

            ToggleRateBarVisibility();

            _rateYesButton = FindViewById<Button>(Resource.Id.rate_yes_button);
            _rateNoButton = FindViewById<Button>(Resource.Id.rate_no_button);
            InitZoneViewNavigationButtons();

            // Both reload events share one handler, which moves the work onto the UI thread.
            ViewModel.ReloadOnReauthentication += ReloadHandler;
            ViewModel.ReloadOnPowerBiLogin += ReloadHandler;

            // Lets the web view contents be inspected through a desktop debugger, in a debuggable build only.
            WebView.SetWebContentsDebuggingEnabled(SplashScreen.IsDebuggable(this));
            // The helper is built through the container, and its commands and events are wired
            // before the web view is attached to it.
            _webViewHelper = MvvmCross.Mvx.IoCProvider.IoCConstruct<WebViewHelper>();
            _webViewHelper.BindUnauthorizedCommand(ViewModel.UnauthorizedCommand);
            _webViewHelper.BindPowerBiLoginCommand(ViewModel.PowerBiLoginCommand);
            _webViewHelper.RequestTimeOut += RequestTimeOutHandler;
            _webViewHelper.NoInternet += NoInternetHandler;
            _webViewHelper.LoadError += LoadErrorHandler;
            _webViewHelper.WrongUrl += WrongUrlHandler;
            _webViewHelper.CacheLoadedChart += CacheLoadedChartHandler;
            _webViewHelper.NtlmAccessDenied += NtlmAccessDeniedHandler;
            _webViewHelper.NtlmUnauthorized += NtlmUnauthorizedHandler;
            _webViewHelper.LoadPdfFile += LoadPdfFileHandler;

            var downloadManagerContainer = FindViewById<FrameLayout>(Resource.Id.webview_download_manager);
            _webView = FindViewById<WebView>(Resource.Id.webview_ssrs_viewer);
            // The two callbacks receive file uris for Excel downloads and for PDFs; both do
            // nothing when given null.
            _webViewHelper.AttachWebView(this, _webView, downloadManagerContainer, DownloadExcelFileAction, OpenPdfFileAction);

            _errorView = FindViewById<RelativeLayout>(Resource.Id.refresh_view);
            _errorMessageView = FindViewById<TextView>(Resource.Id.error_view_message);
            _refreshButton = FindViewById<Button>(Resource.Id.refresh_button);
            _refreshButton.Click += ClickHandlerRefreshButton;

            // Binding is applied only after the error view, the caching service and the helper are
            // assigned, because the Uri setter uses all three as soon as the first value arrives.
            var set = this.CreateBindingSet<ZoneView, ZoneViewModel>();
            set.Bind(this).For(x => x.Uri).To(vm => vm.Uri);
            set.Bind(this).For(v => v.ChartRateSelected).To(vm => vm.IsUseful);
            set.Apply();

            // Only the two share buttons get tap actions here; the other buttons are set up with
            // no action.
            InitNavBarButton(Resource.Id.zoneview_prev_chart, false, null, false);
            InitNavBarButton(Resource.Id.zoneview_next_chart, false, null, false);
            InitNavBarButton(Resource.Id.zoneview_share_screen, false, OnShareImageTapped, false);
            InitNavBarButton(Resource.Id.zoneview_share_url, true, OnShareTapped, true);
            InitNavBarButton(Resource.Id.exit_view, false, null, false);

            var lottieAnimationView = FindViewById<Com.Airbnb.Lottie.LottieAnimationView>(Resource.Id.startup_image);
            lottieAnimationView.Speed = PlatformConstants.ProgressBarSpeed;

            SetDarkTheme(currentSystemTheme, currentAndroidVersion, currentBatteryState);
        }

        public override void OnWindowFocusChanged(bool hasFocus)
        {
            base.OnWindowFocusChanged(hasFocus);
            // Runs on every focus change; ShowTooltips itself limits the tooltips to the first
            // time.
            ShowTooltips();
        }

        public override void OnBackPressed()
        {
            // The helper returns false when the web view has nothing to go back to, and only then
            // is the activity closed.
            if (!_webViewHelper.Back())
            {
                base.OnBackPressed();
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Cancelling on destroy stops caching work that was started for this screen from
            // running on after it is gone.
            _webViewHelper.CacheLoadedChart -= CacheLoadedChartHandler;
            _chartCachingService.CancelCaching();
        }

        /// <summary>
        /// PDF and NTLM outcomes show a message with the refresh button made invisible rather than
        /// gone. The overlay keeps its layout but offers no retry.
        /// </summary>
        void LoadPdfFileHandler(object sender, EventArgs e)
        {
            _errorMessageView.Text = Core.Resources.PdfRedirection;
            _refreshButton.Visibility = ViewStates.Invisible;
            _errorView.Visibility = ViewStates.Visible;
        }

        void NtlmUnauthorizedHandler(object sender, EventArgs e)
        {
            _errorMessageView.Text = Core.Resources.NtlmUnauthorized;
            _refreshButton.Visibility = ViewStates.Invisible;
            _errorView.Visibility = ViewStates.Visible;
        }

        void NtlmAccessDeniedHandler(object sender, EventArgs e)
        {
            _errorMessageView.Text = Core.Resources.AccessDenied;
            _refreshButton.Visibility = ViewStates.Invisible;
            _errorView.Visibility = ViewStates.Visible;
        }

        /// <summary>
        /// The timeout, no-connection, load-error and wrong-url handlers cancel any caching in
        /// progress because the page did not load. They also show the refresh button so the user
        /// can retry.
        /// </summary>
        void RequestTimeOutHandler(object sender, EventArgs e)
        {
            _chartCachingService.CancelCaching();
            _errorMessageView.Text = Core.Resources.WebviewRequestTimeOut;
            _refreshButton.Visibility = ViewStates.Visible;
            _errorView.Visibility = ViewStates.Visible;
        }

        void NoInternetHandler(object sender, EventArgs e)
        {
            _chartCachingService.CancelCaching();
            _errorMessageView.Text = Core.Resources.NoInternet;
            _refreshButton.Visibility = ViewStates.Visible;
            _errorView.Visibility = ViewStates.Visible;
        }

        void LoadErrorHandler(object sender, EventArgs e)
        {
            _chartCachingService.CancelCaching();
            _errorMessageView.Text = Core.Resources.WebviewGenericError;
            _refreshButton.Visibility = ViewStates.Visible;
            _errorView.Visibility = ViewStates.Visible;
        }

        void WrongUrlHandler(object sender, EventArgs e)
        {
            _chartCachingService.CancelCaching();
            _errorMessageView.Text = Core.Resources.WrongUrl;
            _refreshButton.Visibility = ViewStates.Visible;
            _errorView.Visibility = ViewStates.Visible;
        }

        void ClickHandlerRefreshButton(object sender, EventArgs e)
        {
            // A retry hides the overlay and reloads with the flag set to true, whatever the age of
            // the cache.
            _errorView.Visibility = ViewStates.Gone;
            _webViewHelper.LoadUri(ViewModel.Uri, true);
        }

        void CacheLoadedChartHandler(object sender, EventArgs e)
        {
            // Caches the chart that just loaded, then the charts of the last displayed list.
            _chartCachingService.CacheChart(ViewModel.CurrentChart);
            _chartCachingService.CacheCharts(ViewModel.LastDisplayedList);
        }

        void ReloadHandler()
        {
            // The view model's reload events may arrive off the UI thread, and views must only be
            // changed on that thread.
            RunOnUiThread(() =>
            {
                _errorView.Visibility = ViewStates.Gone;
                _webViewHelper.LoadUri(ViewModel.Uri, true);
            });
        }

        void ClickHandler(object sender, EventArgs e)
        {
            ToggleRateBarVisibility();
        }

        private void ShowTooltips()
        {
            // The flag is stored before the tooltips are shown, so they appear only once even when
            // the window gains focus again.
            if (!Xamarin.Essentials.Preferences.Get(Core.Helpers.Constants.ChartDetailsTooltipsShown, false))
            {
                Xamarin.Essentials.Preferences.Set(Core.Helpers.Constants.ChartDetailsTooltipsShown, true);
                _tooltipService.ShowTooltip(this, Resource.Id.zoneview_content, Resource.Id.zoneview_share_url,
                                            Core.Resources.TooltipShare, ToolTip.PositionBelow, ToolTip.AlignRight);
                _tooltipService.ShowTooltip(this, Resource.Id.zoneview_content, Resource.Id.prev_chart_button,
                                            Core.Resources.TooltipPreviousButton, ToolTip.PositionBelow, ToolTip.AlignLeft, yOffset: -24);
                _tooltipService.ShowTooltip(this, Resource.Id.zoneview_content, Resource.Id.next_chart_button,
                                            Core.Resources.TooltipNextButton, ToolTip.PositionBelow, ToolTip.AlignRight, yOffset: 24);
                _tooltipService.ShowTooltip(this, Resource.Id.zoneview_content, Resource.Id.include,
                                            Core.Resources.TooltipRateButton, yOffset: 24);
            }
        }

        private void InitZoneViewNavigationButtons()
        {
            // Each navigation button is given the other's id, which ties the two together for
            // dragging.
            var prevButton = FindViewById<DraggableButton>(Resource.Id.prev_chart_button);
            prevButton.AttachViewToDrag(Resource.Id.next_chart_button);
            var nextButton = FindViewById<DraggableButton>(Resource.Id.next_chart_button);
            nextButton.AttachViewToDrag(Resource.Id.prev_chart_button);
        }

        private void ToggleRateBarVisibility()
        {
            // The flag is flipped first, so the branch below describes the new state.
            _zoneRateIsVisible = !_zoneRateIsVisible;
            var set = new ConstraintSet();

            var layout = (ConstraintLayout)FindViewById(Resource.Id.zoneview_page);

            set.Clone(layout);
            // When shown, the container's top constraint is cleared and its bottom is pinned to
            // the page bottom, so it sits inside the page with a down chevron. When hidden, its
            // bottom constraint is cleared and its top is pinned to the page bottom, which pushes
            // it just below the visible page, with an up chevron.
            if (_zoneRateIsVisible)
            {
                _showRateButtonImage.SetImageResource(Resource.Drawable.rate_small_chevron_down);
                set.Clear(Resource.Id.recyclerView, ConstraintSet.Top);
                set.Connect(Resource.Id.recyclerView, ConstraintSet.Bottom, Resource.Id.zoneview_page,
                            ConstraintSet.Bottom);
            }
            else
            {
                _showRateButtonImage.SetImageResource(Resource.Drawable.rate_small_chevron_up);
                set.Clear(Resource.Id.recyclerView, ConstraintSet.Bottom);
                set.Connect(Resource.Id.recyclerView, ConstraintSet.Top, Resource.Id.zoneview_page,
                            ConstraintSet.Bottom);
            }
            // The delayed transition has to begin before the constraints are applied, so the
            // change animates instead of jumping.
            TransitionManager.BeginDelayedTransition(layout);
            set.ApplyTo(layout);
        }

        void OnShareImageTapped()
        {
            // The snapshot can come back null, and in that case nothing is shared.
            var uriFile = _webView.ToPng(this);
            if (uriFile != null)
            {
                _sharingService.ShareFile(this, uriFile);
            }
        }

        void OnChartRateSelectedSetColors(bool? value, int themeId, int androidVersion, bool isSaverModeOn)
        {
            var defaultColor = new Color(ContextCompat.GetColor(this, Resource.Color.colorPrimaryDark));
            var selectedColor = new Color(ContextCompat.GetColor(this, Resource.Color.white));

            // A null selection leaves both buttons unselected; true selects only yes, and false
            // selects only no.
            var isYesSelected = value.HasValue && value.Value;
            var isNoSelected = value.HasValue && !value.Value;

            // Because && binds tighter than ||, dark styling applies under the dark theme, or when
            // the platform version is at or below the battery-saver limit with saver on. A version
            // equal to that limit with saver on is styled dark even under a light theme.
            if (themeId == DarkThemeId || androidVersion <= AppConstants.BatterySaverDarkThemeMaxApiLevel && isSaverModeOn)
            {
                // In dark styling, unselected icons take the accent colour and unselected text is
                // white; selected items are white.
                _rateYesButton.SetIconColor(WidgetExtensions.DrawablePosition.Left,
                                            isYesSelected ? Resource.Color.white : Resource.Color.colorAccent);
                _rateYesButton.SetTextColor(isYesSelected ? selectedColor : Color.White);
                _rateNoButton.SetIconColor(WidgetExtensions.DrawablePosition.Left,
                                           isNoSelected ? Resource.Color.white : Resource.Color.colorAccent);
                _rateNoButton.SetTextColor(isNoSelected ? selectedColor : Color.White);
            }
            else
            {
                // In light styling, unselected icons and text take the dark primary colour, while
                // selected items stay white.
                _rateYesButton.SetIconColor(WidgetExtensions.DrawablePosition.Left,
                                            isYesSelected ? Resource.Color.white : Resource.Color.colorPrimaryDark);
                _rateYesButton.SetTextColor(isYesSelected ? selectedColor : defaultColor);
                _rateNoButton.SetIconColor(WidgetExtensions.DrawablePosition.Left,
                                           isNoSelected ? Resource.Color.white : Resource.Color.colorPrimaryDark);
                _rateNoButton.SetTextColor(isNoSelected ? selectedColor : defaultColor);
            }
        }

        private void OnShareTapped()
        {
            // Shares the view model's Url, which is a separate property from the Uri that the web
            // view loads.
            _sharingService.ShareUrl(this, Android.Net.Uri.Parse(ViewModel.Url));
        }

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
                _sharingService.OpenPdfFile(this, uri);
            }
        }

        /// <summary>
        /// The activity declares orientation and screen-size changes as handled, so it is not
        /// recreated on rotation, and the error view is adjusted here by hand.
        /// </summary>
        public override void OnConfigurationChanged(Android.Content.Res.Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);
            ReloadErrorView(newConfig);
        }

        private void ReloadErrorView(Android.Content.Res.Configuration newConfig)
        {
            var errorImageView = FindViewById<AppCompatImageView>(Resource.Id.error_view_image);
            var refreshButton = FindViewById<Button>(Resource.Id.refresh_button);
            ErrorViewRotationHelper.ReloadErrorView(this, newConfig, errorImageView, refreshButton);
        }

        /// <summary>
        /// Uses the same dark condition as the button colours, here with explicit parentheses, and
        /// colours the container that the rate-bar toggle moves.
        /// </summary>
        void SetDarkTheme(int themeId, int androidVersion, bool isSaverModeOn)
        {
            var layout = (ConstraintLayout)FindViewById(Resource.Id.recyclerView);
            if (themeId == DarkThemeId || (androidVersion <= AppConstants.BatterySaverDarkThemeMaxApiLevel && isSaverModeOn))
            {
                layout.SetBackgroundColor(Color.ParseColor("#333333"));
            }
            else
            {
                layout.SetBackgroundColor(Color.ParseColor("#ffffff"));
            }
        }
    }
}
