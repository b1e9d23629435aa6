/*
 * Login screen that hands the sign-in itself to LoginViewModel and handles only input, colors and
 * navigation. OnCreate records the system theme, power-save state and API level, and wires the
 * password field and sign-in button. It also gives the view model a presenter built from the
 * progress animation and the button, and offers an update when the view model's minor version
 * check fails. The activity is SingleTask and declares an intent filter for a redirect scheme and
 * path. The redirect that finishes an external login therefore returns to this instance through
 * OnNewIntent, which passes the address to IAuthorizationService.ContinueLogin.
 */
using System;
using LoggingServices;
using Android.Content;
using Android.Text.Method;
using Android.Widget;
using Android.App;
using Android.Content.PM;
using Android.OS;
using MvvmCross;
using MvvmCross.Platforms.Android.Views;
using LorreVo.Core;
using LorreVo.Core.Contracts.Other;
using LorreVo.Core.Contracts.Services;
using LorreVo.Core.Helpers;
using LorreVo.Core.ViewModels;
using LorreVo.Droid.Controls;
using LorreVo.Droid.Helpers;
using LorreVo.Droid.Services;
using Com.Airbnb.Lottie;
using Xamarin.Essentials;
using AndroidX.AppCompat.App;
using Android.Graphics;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;
using LorreVo.Core.Constants;

namespace LorreVo.Droid.Views
{
    [Activity(
       Label = "LoginView",
       Theme = "@style/AppTheme",
       LaunchMode = LaunchMode.SingleTask,
       ScreenOrientation = ScreenOrientation.Portrait
  )]
    [IntentFilter(new[] { "android.intent.action.VIEW" },
        Categories = new[] { "android.intent.category.DEFAULT", "android.intent.category.BROWSABLE" },
        DataSchemes = new[] { "com.fentavio.cis.rapport" },
        DataPath = ":/oauth2redirect")]
    public class LoginView : MvxActivity<LoginViewModel>
    {
        private static readonly ILogContext LogContext = LogHelper.CreateContext(typeof(LoginView));

        private EditTextWithAction loginInput;

        private EditTextWithAction passwordInput;

        private Button loginButton;

        // These three theme fields are read once in OnCreate and decide the text colors in
        // SetColors.
        protected int currentSystemTheme;

        protected bool currentBatteryState;

        protected int currentAndroidVersion;

        protected PowerManager powerManager;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            powerManager = (PowerManager)GetSystemService(Context.PowerService);
            currentSystemTheme = (int)AppInfo.RequestedTheme;
            currentBatteryState = powerManager.IsPowerSaveMode;
            // Build.VERSION.Sdk is a string, so it is parsed to compare against the maximum API
            // level for battery-saver dark theme.
            currentAndroidVersion = int.Parse(Build.VERSION.Sdk);
            // The layout must be set before any FindViewById call below.
            SetContentView(Resource.Layout.view_login);

            loginInput = FindViewById<EditTextWithAction>(Resource.Id.login);
            passwordInput = FindViewById<EditTextWithAction>(Resource.Id.passwordInput);

            passwordInput.EditorAction += EditorActionHandler;
            // The password starts masked; tapping the field's right-hand icon runs
            // ShowHidePassword, which switches the masking.
            passwordInput.TransformationMethod = PasswordTransformationMethod.Instance;
            passwordInput.AddActionOnRightDrawableTap(ShowHidePassword);
            passwordInput.SetIconColor(WidgetExtensions.DrawablePosition.Right, Resource.Color.DrawableTintColor);

            loginButton = FindViewById<Button>(Resource.Id.sign_in_button);
            loginButton.Click += ClickHandler;

            var loginStatusLottieView = FindViewById<LottieAnimationView>(Resource.Id.login_status);
            loginStatusLottieView.Speed = PlatformConstants.ProgressBarSpeed;
            // During login the view model drives the progress animation and the button through
            // this presenter.
            ViewModel.LoginStatusPresenter = new LoginStatusPresenter(loginStatusLottieView, loginButton);
            SetColors();
            // A failed minor version check only adds the update alert; the rest of the screen is
            // already set up at this point.
            if (!ViewModel.CheckMinorVersion)
            {
                ShowDownloadNewVersionAlert();
            }
        }

        protected override async void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            var uri = intent.Data;
            // Only the redirect carries an address; another new intent just brings the screen back.
            if (uri == null)
            {
                return;
            }
            // The Android URI is converted to System.Uri through its string form before being
            // passed on.
            var urlToHandle = new Uri(uri.ToString());
            Mvx.IoCProvider.Resolve<IAuthorizationService>().ContinueLogin(urlToHandle);
        }

        private void ClickHandler(object sender, EventArgs e)
        {
            ViewModel.LoginCommand.Execute();
        }

        private void ShowHidePassword(EditTextWithAction input)
        {
            if (input.TransformationMethod == PasswordTransformationMethod.Instance)
            {
                input.TransformationMethod = HideReturnsTransformationMethod.Instance;
            }
            else
            {
                input.TransformationMethod = PasswordTransformationMethod.Instance;
            }

            // Puts the cursor at the end of the text after the masking mode changes.
            input.SetSelection(input.Text.Length);
        }

        public override void OnBackPressed()
        {
            // While credentials are being exchanged, back cancels that exchange and keeps the
            // screen open. Otherwise FinishAffinity closes this activity together with the ones
            // below it in the task.
            if (ViewModel.ExchangingCredentialsForCookiesTokenInProgress)
            {
                ViewModel.CancelLogin();
            }
            else
            {
                FinishAffinity();
            }
        }

        // Worked example for the mask: action id 3 gives 3 & 6 = 2, which is non-zero, so login
        // runs. Ids 0 and 1 give 0 and are ignored, and any id with bit 2 or bit 4 set also
        // triggers login.
        private void EditorActionHandler(object sender, TextView.EditorActionEventArgs e)
        {
            // MagicNumber: "Search" button on keyboard triggers actionId 3, so while typing credentials user can do 3 - OK and login. Another options: trigger only on OK button, additionaly on on all other phone options that triggers some action
            if (((int)e.ActionId & 6) != 0)
            {
                ViewModel.LoginCommand.Execute();
            }
        }

        private void SetColors()
        {
            // Dark theme, or power-save mode on an API level at or below the maximum, gives both
            // fields one color for text and hint; all other cases get the other color.
            if ((currentSystemTheme == SystemThemes.Dark) || ((currentAndroidVersion <= AppConstants.BatterySaverDarkThemeMaxApiLevel) && currentBatteryState))
            {
                loginInput.SetTextColor(Color.ParseColor("#ffffff"));
                loginInput.SetHintTextColor(Color.ParseColor("#ffffff"));
                passwordInput.SetTextColor(Color.ParseColor("#ffffff"));
                passwordInput.SetHintTextColor(Color.ParseColor("#ffffff"));
            }
            else
            {
                loginInput.SetTextColor(Color.ParseColor("#0070AD"));
                loginInput.SetHintTextColor(Color.ParseColor("#0070AD"));
                passwordInput.SetTextColor(Color.ParseColor("#0070AD"));
                passwordInput.SetHintTextColor(Color.ParseColor("#0070AD"));
            }
        }

        private void ShowDownloadNewVersionAlert()
        {
            LogContext.Trace("Alert appeared");
            // Built and shown on every OnCreate whose version check fails. Choosing Yes opens the
            // store page with a view intent and logs the address; choosing No only logs that the
            // alert closed.
            AlertDialog.Builder builder = new AlertDialog.Builder(this);
            builder.SetTitle("New update available");
            builder.SetMessage("Do you want to update your app to newest version?");
            builder.SetPositiveButton("Yes", (s, e) =>
              {
                  Intent intent = new Intent(Intent.ActionView);
                  intent.SetData(Android.Net.Uri.Parse("https://play.google.com/store/apps/details?id=com.fentavio.cis.rapport&gl=PL"));
                  StartActivity(intent);
                  LogContext.Trace(new Log("Opened url:{0}", "https://play.google.com/store/apps/details?id=com.fentavio.cis.rapport&gl=PL"));
              });
            builder.SetNegativeButton("No", (s, e) =>
              {
                  LogContext.Trace("Alert disappeared");
              });
            builder.Create().Show();
        }
    }
}
