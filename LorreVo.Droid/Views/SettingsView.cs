/*
 * Settings screen that sets up its navigation bar and gives its root view a dark background under
 * the dark-theme rule.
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
    /// NoHistory keeps the activity out of the back stack, so it is finished once the user
    /// navigates away.
    /// </summary>
    [Activity(Label = "SettingsView", Theme = "@style/AppTheme", NoHistory = true)]
    public class SettingsView : BaseActivity<SettingsViewModel>
    {
        public SettingsView() : base(Resource.Layout.view_settings)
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

        private void SetTheme(int themeId, int androidVersion, bool isSaverModeOn)
        {
            View settingsView = FindViewById(Resource.Id.settings_view);

            // The theme state comes from fields inherited from the base activity. Dark theme, or
            // battery saver on an API level at or below the maximum, triggers the dark background;
            // otherwise the layout's own background is kept.
            if ((themeId == SystemThemes.Dark) || ((androidVersion <= AppConstants.BatterySaverDarkThemeMaxApiLevel) & isSaverModeOn))
                {
                    settingsView.SetBackgroundColor(Color.ParseColor("#000000"));
                }
        }
    }
}
