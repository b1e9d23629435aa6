/*
 * Shows the about screen on the shared activity base. After the base has inflated subview_about
 * and applied its own colours, this screen hides every toolbar action. In the dark case it then
 * repaints the toolbar black over the base's grey.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using LoggingServices;
using LorreVo.Core;
using LorreVo.Core.ViewModels;
using LorreVo.Droid.Controls;
using LorreVo.Droid.Helpers;
using LorreVo.Droid.Services;
using LorreVo.Core.Constants;

namespace LorreVo.Droid.Views
{    
    [Activity(Label = "AboutView", Theme = "@style/AppTheme", NoHistory = true)]
    public class AboutView : BaseActivity<AboutViewModel>
    {
        public AboutView() : base(Resource.Layout.subview_about)
        {
        }

        protected override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            // Must run first: it inflates the layout and fills the theme, API-level and saver-mode
            // fields that are read at the end.
            base.OnCreate(savedInstanceState);

            InitNavBarButton(Resource.Id.btn_search, false, null);

            InitNavBarButton(Resource.Id.btn_home, false, null);
            // Only the report button becomes Invisible rather than Gone, so it still takes up its
            // width in the toolbar.
            InitNavBarButton(Resource.Id.btn_report, false, null, true);
            InitNavBarButton(Resource.Id.btn_share, false, null);

            InitNavBarButton(Resource.Id.btn_read_more, false, null);

            // Runs after the base's own theming, so in the dark case black replaces the #333333
            // toolbar colour set there.
            SetTheme(currentSystemTheme, currentAndroidVersion, currentBatteryState);
        }

        /// <summary>
        /// Its own SetTheme (the base one is private); only the dark case paints the toolbar black,
        /// and the light case leaves it as it is.
        /// </summary>
        void SetTheme(int themeId, int androidVersion, bool isSaverModeOn)
        {
            var toolbar = FindViewById<View>(Resource.Id.toolbar);
            if (themeId == SystemThemes.Dark || androidVersion <= AppConstants.BatterySaverDarkThemeMaxApiLevel & isSaverModeOn == true)
            {
                toolbar.SetBackgroundColor(Color.ParseColor("#000000"));
            }
        }
    }
}
