/*
 * Abstract base activity for list screens whose view model exposes a ListViewModel. It binds the
 * shared error panel to that view model's error message and refresh command. It sets the search
 * bar's left margin once the first layout pass is done. It tracks the screen orientation so
 * decorative shapes and the error panel follow rotation. On dark theme, or battery saver on older
 * Android versions, it tints the navigation and value buttons.
 */
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using MvvmCross.Binding.BindingContext;
using MvvmCross.ViewModels;
using MvvmCross.Plugin.Visibility;
using LorreVo.Core;
using LorreVo.Core.ViewModels;
using LorreVo.Droid.Controls;
using LorreVo.Droid.Helpers;
using Xamarin.Essentials;
using Orientation = Android.Content.Res.Orientation;
using LorreVo.Core.Constants;

namespace LorreVo.Droid.Views
{
    public abstract class ListView<TViewModel> : BaseActivity<TViewModel> where TViewModel : class, IMvxViewModel
    {
        private SearchBar _searchBar;

        /// <summary>
        /// Last known orientation, set in OnCreate and updated on every configuration change;
        /// AdjustShapes reads it.
        /// </summary>
        private Orientation _currentOrientation;

        public ListView(int layoutResourceId) : base(layoutResourceId)
        {
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // SetupErrorView runs first because it assigns _searchBar, which OnResume and
            // OnConfigurationChanged use later.
            SetupErrorView();
            _currentOrientation = Resources.Configuration.Orientation;
            AdjustShapes();
            // The three arguments are fields inherited from the base activity.
            SetTheme(currentSystemTheme, currentAndroidVersion, currentBatteryState);
        }

        protected void SetupErrorView()
        {
            var errorView = FindViewById<RelativeLayout>(Resource.Id.error_view);
            var errorMessage = FindViewById<TextView>(Resource.Id.error_message);
            var refreshButton = FindViewById<Button>(Resource.Id.refresh_button);
            var binding = this.CreateBindingSet<ListView<TViewModel>, TViewModel>();

            // The bindings use the string path ListViewModel.ErrorMessage, so TViewModel must
            // expose a ListViewModel property. The converter turns the message into the panel's
            // visibility, so the panel follows the message instead of being toggled in code.
            binding.Bind(errorView).For(v => v.Visibility).To("ListViewModel.ErrorMessage").WithConversion<MvxVisibilityValueConverter>();
            binding.Bind(errorMessage).To("ListViewModel.ErrorMessage");
            binding.Bind(refreshButton).To("ListViewModel.RefreshTappedCommand");
            // None of the bindings above take effect until Apply is called.
            binding.Apply();

            _searchBar = FindViewById<SearchBar>(Resource.Id.searchbar);
            _searchBar.ViewTreeObserver.GlobalLayout += ViewTreeObserver_GlobalLayout;
        }

        private void ViewTreeObserver_GlobalLayout(object sender, System.EventArgs e)
        {
            // Unsubscribes first so the margin is set only once, after the first layout pass, when
            // the back button's width has been measured rather than being zero.
            _searchBar.ViewTreeObserver.GlobalLayout -= ViewTreeObserver_GlobalLayout;
            _searchBar.SetLeftMargin(GetBackButtonWidth());
        }

        protected override void OnResume()
        {
            base.OnResume();
            _searchBar.RefreshClearIcon();
        }

        public override void OnConfigurationChanged(Android.Content.Res.Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);
            // Only a switch between portrait and landscape counts. Portrait to Landscape gives
            // true, Landscape to Landscape gives false, and any other orientation value on either
            // side gives false.
            var orientationChanged = (_currentOrientation == Orientation.Portrait && newConfig.Orientation == Orientation.Landscape) ||
                (_currentOrientation == Orientation.Landscape && newConfig.Orientation == Orientation.Portrait);
            // Stored even when no switch is detected, so the next comparison starts from the
            // latest value.
            _currentOrientation = newConfig.Orientation;
            if (orientationChanged)
            {
                AdjustShapes(newConfig);
            }

            // A search bar that was open before a rotation gets Open called again; a closed one is
            // left as it is.
            if (orientationChanged && _searchBar.IsOpened)
            {
                _searchBar.Open();
            }
        }

        private void AdjustShapes(Configuration newConfig = null)
        {
            var shapeImage = FindViewById<AppCompatImageView>(Resource.Id.shape2);
            var errorShapeImage = FindViewById<AppCompatImageView>(Resource.Id.error_cross);
            var refreshButton = FindViewById<Button>(Resource.Id.refresh_button);
            var idiom = DeviceInfo.Idiom;

            // Uses the orientation stored in OnConfigurationChanged, or on the first call from
            // OnCreate the one the screen starts in.
            var isLandscape = _currentOrientation == Orientation.Landscape;
            var isPhone = idiom == DeviceIdiom.Phone;
            // Not every layout has this shape, so a missing one is skipped; when present, it is
            // hidden only on a phone in landscape.
            if (shapeImage != null)
            {
                shapeImage.Visibility = isLandscape && isPhone ? ViewStates.Gone : ViewStates.Visible;
            }

            // newConfig is null only on the call from OnCreate, so the error panel is rearranged
            // only for a real configuration change.
            if (newConfig != null)
            {
                ErrorViewRotationHelper.ReloadErrorView(this, newConfig, errorShapeImage, refreshButton);
            }
        }

        private void SetTheme(int themeId, int androidVersion, bool isSaverModeOn)
        {
            var backButton = (ImageButton)FindViewById(Resource.Id.backButton);
            var reloadButton = (ImageButton)FindViewById(Resource.Id.nav_bar_reload_button);
            var overall = (ImageButton)FindViewById(Resource.Id.value_overall);
            var performance = (ImageButton)FindViewById(Resource.Id.value_performance);
            var feasibility = (ImageButton)FindViewById(Resource.Id.value_feasibility);
            var safety = (ImageButton)FindViewById(Resource.Id.value_safety);
            var crossBoards = (ImageButton)FindViewById(Resource.Id.cross_boards);

            // Each of the seven buttons is used without a null check, so every layout of a
            // subclass must contain them all. When the condition is false, the layout's own colors
            // stay.
            if ((themeId == SystemThemes.Dark) || ((androidVersion <= AppConstants.BatterySaverDarkThemeMaxApiLevel) & isSaverModeOn))
            {
                backButton.SetColorFilter(Color.ParseColor("#ffffff"));
                reloadButton.SetColorFilter(Color.ParseColor("#ffffff"));
                overall.SetColorFilter(Color.ParseColor("#ffffff"));
                performance.SetColorFilter(Color.ParseColor("#ffffff"));
                feasibility.SetColorFilter(Color.ParseColor("#ffffff"));
                safety.SetColorFilter(Color.ParseColor("#ffffff"));
                crossBoards.SetColorFilter(Color.ParseColor("#ffffff"));
            }
        }
    }
}
