/*
 * Hosts the login page in a WebView with a Lottie progress animation layered over it. On creation
 * it reads the login URI from the view model and gives the WebView, the progress container and
 * that URI to a WebViewClientPowerBiLogin. The view model's close and error commands are bound to
 * that client, so the page flow can end the screen or report a failure. Every navigation bar
 * button is initialised with false and no tap handler.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Webkit;
using Android.Widget;
using Com.Airbnb.Lottie;
using LorreVo.Core.ViewModels;
using LorreVo.Droid.Helpers;

namespace LorreVo.Droid.Views
{
    [Activity(Label = "PowerBiLoginWebView", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize, Theme = "@style/AppTheme")]
    public class PowerBiLoginWebView : BaseActivity<PowerBiLoginWebViewModel>
    {

        public PowerBiLoginWebView() : base(Resource.Layout.PowerBiLoginWebView)
        { 
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            
            // currentSystemTheme is an inherited field; it is captured before any view is looked
            // up.
            currentSystemTheme = (int)Xamarin.Essentials.AppInfo.RequestedTheme;

            var progressBarContainer = FindViewById<FrameLayout>(Resource.Id.progress_bar_container_powerbi_login);
            var progressBar = FindViewById<LottieAnimationView>(Resource.Id.progressBar_login);
            var webView = FindViewById<global::Android.Webkit.WebView>(Resource.Id.webView_login);
            // Remote debugging of web contents (for every WebView in the process) only in a debuggable build.
            global::Android.Webkit.WebView.SetWebContentsDebuggingEnabled(SplashScreen.IsDebuggable(this));
            // Uses the same animation speed constant as the other screens' spinners.
            progressBar.Speed = PlatformConstants.ProgressBarSpeed;
            var uri = ViewModel.LoginUri;
            var webViewClientPowerBiLogin = new WebViewClientPowerBiLogin(webView, progressBarContainer, uri);
            // The client triggers these commands, so it reaches the view model without holding a
            // reference to it.
            webViewClientPowerBiLogin.BindCloseCommand(ViewModel.CloseCommand);
            webViewClientPowerBiLogin.BindErrorCommand(ViewModel.ErrorCommand);

            InitNavBarButton(Resource.Id.navigation_bar_search, false);
            InitNavBarButton(Resource.Id.navigation_bar_notification, false);
            InitNavBarButton(Resource.Id.navigation_bar_share, false);
            InitNavBarButton(Resource.Id.navigation_bar_back, false);
            InitNavBarButton(Resource.Id.navigation_bar_settings, false);
        }
    }
}
