/*
 * Shows a board summary page in a web view managed by WebViewHelper, and replaces it with an error
 * panel when loading fails. OnCreate wires the helper's failure events to handlers. Each handler
 * sets the panel's message and whether its refresh button is shown. OnCreate then attaches the web
 * view and loads the view model's Uri. The refresh button, a re-authentication event from the view
 * model and the helper's PDF callback all go back through the same panel and LoadUri. A one-time
 * tooltip appears on a window focus change and is hidden again on pause.
 */
using Android.App;
using Android.OS;
using Android.Webkit;
using Android.Widget;
using MvvmCross;
using MvvmCross.Commands;
using LorreVo.Core;
using LorreVo.Core.Contracts.Primitives;
using LorreVo.Core.ViewModels;
using LorreVo.Droid.Helpers;
using LorreVo.Droid.Services;
using Com.Tomergoldst.Tooltips;
using Xamarin.Essentials;
using ViewStates = Android.Views.ViewStates;

namespace LorreVo.Droid.Views
{
    [Activity(Label = "BoardSummaryView", Theme = "@style/AppTheme")]
    public class BoardSummaryView : BaseActivity<BoardSummaryViewModel>
    {
        /// <summary>
        /// Resolved when the activity object is constructed, before OnCreate, so it is already
        /// usable in the focus and pause callbacks.
        /// </summary>
        private readonly ITooltipService _tooltipService = Mvx.IoCProvider.Resolve<ITooltipService>();
        
        private WebView _webView;
        
        private WebViewHelper _webViewHelper;
        
        private RelativeLayout _errorView;
        
        private TextView _errorMessageView;
        
        private Button _refreshButton;
        
        private ISharingService _sharingService;
        
        public BoardSummaryView() : base(Resource.Layout.view_boardsummary)
        {
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // The view model raises this event after re-authentication, and ReloadHandler then
            // reloads the page.
            ViewModel.ReloadOnReauthentication += ReloadHandler;
            _sharingService = Mvx.IoCProvider.Resolve<ISharingService>();
            _webViewHelper = Mvx.IoCProvider.IoCConstruct<WebViewHelper>();
            _webViewHelper.BindUnauthorizedCommand(ViewModel.UnauthorizedCommand);
            // All failure handlers are attached before AttachWebView and the first LoadUri below,
            // so an error from the very first load already reaches the panel.
            _webViewHelper.NtlmAccessDenied += NtlmAccessDeniedHandler;
            _webViewHelper.NtlmUnauthorized += NtlmUnauthorizedHandler;
            _webViewHelper.NoInternet += NoInternetHandler;
            _webViewHelper.LoadError += LoadErrorHandler;
            var container = FindViewById<FrameLayout>(Resource.Id.webview_container);
            _webView = FindViewById<WebView>(Resource.Id.main_webview);
            _errorView = FindViewById<RelativeLayout>(Resource.Id.error_view);
            _errorMessageView = FindViewById<TextView>(Resource.Id.error_message);
            _refreshButton = FindViewById<Button>(Resource.Id.refresh_button);

            // The panel starts hidden and is shown only by a handler; Gone also frees its layout
            // space for the web view.
            _errorView.Visibility = ViewStates.Gone;
            _refreshButton.Click += ClickHandler;

            _webViewHelper.AttachWebView(this, _webView, container, null, OpenPdfFileAction);

            // A null Uri is never passed to the helper. The wrong-URL message is shown instead,
            // with no refresh button, since reloading the same null value cannot help.
            if (ViewModel.Uri == null)
            {
                ShowErrorViewForWrongUrl();
            }
            else
            {
                _webViewHelper.LoadUri(ViewModel.Uri, true);
            }

            // Only the board view button is given an action (OnGoToBoard); the other four get
            // false and no handler.
            InitNavBarButton(Resource.Id.backButton, false);
            InitNavBarButton(Resource.Id.nav_bar_reload_button, false);
            InitNavBarButton(Resource.Id.dashboard_view_button, false);
            InitNavBarButton(Resource.Id.settings_button, false);
            InitNavBarButton(Resource.Id.board_view_button, true, OnGoToBoard);
        }

        public override void OnBackPressed()
        {
            // Back is offered to the helper first; only when it returns false does the activity
            // handle back itself.
            if (!_webViewHelper.Back())
            {
                base.OnBackPressed();
            }
        }

        public override void OnWindowFocusChanged(bool hasFocus)
        {
            base.OnWindowFocusChanged(hasFocus);
            // Runs on every focus change, gained or lost; the stored flag in ShowTooltips limits
            // the tooltip to one showing.
            ShowTooltips();
        }

        protected override void OnPause()
        {
            base.OnPause();
            _tooltipService.HideTooltips();
        }

        private void LoadErrorHandler(object sender, System.EventArgs e)
        {
            _errorMessageView.Text = LorreVo.Core.Resources.WebviewGenericError;
            // Load errors and a lost connection can be retried, so these two handlers show the
            // refresh button, while the access and authorization handlers hide it.
            _refreshButton.Visibility = ViewStates.Visible;
            _errorView.Visibility = ViewStates.Visible;
        }

        private void NoInternetHandler(object sender, System.EventArgs e)
        {
            _errorMessageView.Text = LorreVo.Core.Resources.NoInternet;
            _refreshButton.Visibility = ViewStates.Visible;
            _errorView.Visibility = ViewStates.Visible;
        }
        
        private void ShowErrorViewForWrongUrl()
        {
            _errorView.Visibility = ViewStates.Visible;
            _errorMessageView.Text = LorreVo.Core.Resources.WrongUrl;
            // Invisible rather than Gone, so the button keeps its place in the panel's layout
            // while hidden.
            _refreshButton.Visibility = ViewStates.Invisible;
        }
        
        private void ClickHandler(object sender, System.EventArgs e)
        {
            // Hides the panel before reloading; a failed retry shows it again through the same
            // event handlers.
            _errorView.Visibility = ViewStates.Gone;
            _webViewHelper.LoadUri(ViewModel.Uri, true);
        }

        private void NtlmAccessDeniedHandler(object sender, System.EventArgs e)
        {
            _errorMessageView.Text = LorreVo.Core.Resources.AccessDenied;
            _errorView.Visibility = ViewStates.Visible;
            _refreshButton.Visibility = ViewStates.Invisible;
        }

        private void NtlmUnauthorizedHandler(object sender, System.EventArgs e)
        {
            _errorMessageView.Text = LorreVo.Core.Resources.NtlmUnauthorized;
            _errorView.Visibility = ViewStates.Visible;
            _refreshButton.Visibility = ViewStates.Invisible;
        }
        
        private void OnGoToBoard()
        {
            ViewModel.OpenBoardCommand.Execute(ViewModel.Dashboard);
        }

        private void ReloadHandler()
        {
            // View changes must run on the UI thread, so the work is posted there whichever thread
            // raises the event.
            RunOnUiThread(() =>
            {
                _errorView.Visibility = ViewStates.Gone;
                _webViewHelper.LoadUri(ViewModel.Uri, true);
            });
        }

        private void ShowTooltips()
        {
            if (!Preferences.Get(Core.Helpers.Constants.DashboardSummaryTooltipsShown, false))
            {
                // The flag is stored before the tooltip is shown, so the tooltip is not tried
                // again even if showing it fails; Preferences keeps the flag across app restarts.
                Preferences.Set(Core.Helpers.Constants.DashboardSummaryTooltipsShown, true);
                _tooltipService.InitializeTooltips();
                _tooltipService.ShowTooltip(this, Resource.Id.report_bug_button, Resource.Id.board_view_button, LorreVo.Core.Resources.TooltipKpis, ToolTip.PositionBelow, ToolTip.AlignRight);
            }
        }

        private void OpenPdfFileAction(Android.Net.Uri uri)
        {
            // A null uri is ignored. Otherwise the panel explains the PDF redirection without a
            // refresh button, and the sharing service opens the file.
            if (uri != null)
            {
                _errorMessageView.Text = LorreVo.Core.Resources.PdfRedirection;
                _refreshButton.Visibility = ViewStates.Invisible;
                _errorView.Visibility = ViewStates.Visible;
                _sharingService.OpenPdfFile(this, uri);
            }
        }
    }
}
