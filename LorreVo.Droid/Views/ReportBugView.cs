/*
 * Report-bug screen that sets up its navigation bar, darkens its background for dark theme, and
 * cancels any report still being sent once the activity is paused.
 */
using Android.App;
using Android.Graphics;
using Android.OS;
using Android.Views;
using LorreVo.Core.ViewModels;
using LorreVo.Core.Constants;

namespace LorreVo.Droid.Views
{
    /// <summary>
    /// NoHistory keeps the activity out of the back stack, so leaving it finishes it.
    /// </summary>
    [Activity(Label = "ReportBugView", Theme = "@style/AppTheme", NoHistory = true)]
    public class ReportBugView : BaseActivity<ReportBugViewModel>
    {
        public ReportBugView() : base(Resource.Layout.view_report_bug)
        {
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            InitNavBarButton(Resource.Id.backButton, false);
            InitNavBarButton(Resource.Id.nav_bar_reload_button, false);
            // Only the settings button gets the extra true argument, and no button is given a
            // handler.
            InitNavBarButton(Resource.Id.settings_button, false, null, true);
            InitNavBarButton(Resource.Id.dashboard_view_button, false);
            InitNavBarButton(Resource.Id.board_view_button, false);
            SetTheme(currentSystemTheme, currentAndroidVersion, currentBatteryState);
        }

        protected override void OnPause()
        {
            base.OnPause();
            // Leaving the screen, even briefly, cancels a report that is still being sent.
            ViewModel.CancelSendingReport();
        }

        private void SetTheme(int themeId, int androidVersion, bool isSaverModeOn)
        {
            var reportBugView = FindViewById(Resource.Id.report_bug_view);

            // Dark theme, or battery saver on an API level at or below the maximum, gives a dark
            // background; otherwise the layout's background stays.
            if ((themeId == SystemThemes.Dark) || ((androidVersion <= AppConstants.BatterySaverDarkThemeMaxApiLevel) & isSaverModeOn))
            {
                reportBugView.SetBackgroundColor(Color.ParseColor("#000000"));
            }
        }
    }
}
