/*
 * Shows the contact screen: the layout is given to the base constructor, and OnCreate sets up five
 * navigation-bar buttons. It then paints the support content black when the dark theme is active
 * or when a battery-saver condition calls for it.
 */
using Android.App;
using Android.OS;
using Android.Views;
using Android.Content;
using MvvmCross;
using AndroidX.AppCompat.App;
using LorreVo.Droid.Helpers;
using LorreVo.Core.ViewModels;
using LorreVo.Core.Constants;
using LorreVo.Core;
using static Android.Widget.PopupMenu;
using Android.Graphics.Drawables;
using Android.Widget;
using Android.Webkit;
using AndroidX.Core.Content.PM;
using LorreVo.Core.Contracts.Services;
using Debug = System.Diagnostics.Debug;
using Java.Util;
using Android.Provider;
using Android.Graphics;

namespace LorreVo.Droid.Views
{
    /// <summary>
    /// Contacts Activity view class. Holds Contact Details links.
    /// </summary>
    [Activity(Label = "ContactView", Theme = "@style/AppTheme", NoHistory = true)]
    public class ContactView : BaseActivity<ContactViewModel>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ContactView"/> class.
        /// </summary>
        public ContactView() : base(Resource.Layout.activity_contact_content)
        {
        }

        /// <inheritdoc/>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            InitNavBarButton(Resource.Id.back_button, false, null, false);
            InitNavBarButton(Resource.Id.info_navbar_button, false, null, false);
            // Only the support button passes true as the last argument; the other four pass false.
            InitNavBarButton(Resource.Id.support_navbar_button, false, null, true);
            InitNavBarButton(Resource.Id.support_navbar_shadowButton, false, null, false);
            InitNavBarButton(Resource.Id.contact_copyButton, false, null, false);
            // The theme, Android version and battery state come from fields of the base activity.
            SetTheme(currentSystemTheme, currentAndroidVersion, currentBatteryState);
        }

        private void SetTheme(int themeId, int androidVersion, bool isSaverModeOn)
        {
            View view = FindViewById(Resource.Id.supportContent);
            // Black is used for the dark theme, or on Android versions up to
            // BatterySaverDarkThemeMaxApiLevel while battery saver is on; otherwise the layout's
            // own background stays unchanged.
            if (themeId == SystemThemes.Dark || (androidVersion <= AppConstants.BatterySaverDarkThemeMaxApiLevel && isSaverModeOn))
            {
                view.SetBackgroundColor(Android.Graphics.Color.ParseColor("#000000"));
            }
        }
    }
}
