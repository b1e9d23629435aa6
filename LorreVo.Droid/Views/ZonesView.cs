/*
 * Lists a zone's charts with pull-to-refresh, a search bar, a horizontal tag strip, and keeps the
 * chart cache in step with the list. The view model's list is bound to CachingIntermediate, so
 * each new list instance goes to the caching service; caching restarts on resume and is cancelled
 * on pause, and live charts' cache is cleared on destroy. SetTheme picks colours and item layouts
 * before the RecyclerViewManager is created with those layouts. Tablets get a slideshow button;
 * phones set up the back button differently.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using AndroidX.SwipeRefreshLayout.Widget;
using Com.Airbnb.Lottie;
using MvvmCross;
using MvvmCross.Binding.BindingContext;
using MvvmCross.DroidX.RecyclerView;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using LorreVo.Core.Contracts.Other;
using LorreVo.Core.Contracts.Primitives;
using LorreVo.Core.Contracts.Services;
using LorreVo.Core.ViewModels;
using LorreVo.Droid.Adapters;
using LorreVo.Droid.Controls;
using LorreVo.Droid.Helpers;
using LorreVo.Droid.Services;
using LorreVo.Core.Constants;

namespace LorreVo.Droid.Views
{
    [Activity(Label = "ZonesView", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize, Theme = "@style/AppTheme")]
    public class ZonesView : ListView<ZonesViewModel>
    {
        SwipeRefreshLayout _refreshLayout;
        SearchBar _searchBar;
        RecyclerViewManager _recyclerViewManager;
        int itemTemplate;
        int itemTemplateList;
        /// <summary>
        /// The last list handed to the caching service, compared by reference in
        /// CachingIntermediate.
        /// </summary>
        private IEnumerable<ChartInfo> _cached;

        public ZonesView() : base(Resource.Layout.ListView)
        {
        }

        /// <summary>
        /// Both services are resolved during field initialisation, before OnCreate runs.
        /// </summary>
        private readonly ISharingService _sharingService = Mvx.IoCProvider.Resolve<ISharingService>();
        private readonly IChartCachingService _chartCachingService = Mvx.IoCProvider.Resolve<IChartCachingService>();
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            var recyclerView = FindViewById<MvxRecyclerView>(Resource.Id.tags_recyclerView);

            recyclerView.SetLayoutManager(new LinearLayoutManager(this, LinearLayoutManager.Horizontal, false));
            // The tag adapter uses this activity's binding context, so tag items bind against the
            // same view model.
            recyclerView.Adapter = new TagMvxRecyclerAdapter(this, (IMvxAndroidBindingContext)BindingContext, powerManager);

            _refreshLayout = FindViewById<SwipeRefreshLayout>(Resource.Id.list_refresh_layout);
            _refreshLayout.Refresh += RefreshHandler;
            // Gives the list view model a handle on the swipe layout so it can drive the refresh
            // state.
            ViewModel.ListViewModel.ListRefreshPresenter = new ListRefreshPresenter(_refreshLayout);

            _searchBar = FindViewById<SearchBar>(Resource.Id.search_bar);
            _searchBar.SetTagList(FindViewById<FrameLayout>(Resource.Id.tags_container));

            InitNavBarButton(Resource.Id.navigation_bar_search, true, OnSearchTapped);
            InitNavBarButton(Resource.Id.navigation_bar_notification, true);
            InitNavBarButton(Resource.Id.navigation_bar_share, false, OnShareTapped);
            InitNavBarButton(Resource.Id.navigation_bar_settings, false);

            // Tablets get a slideshow button wired to OpenSlideshow; phones pass no handler and an
            // extra true to the back button.
            if (Xamarin.Essentials.DeviceInfo.Idiom == Xamarin.Essentials.DeviceIdiom.Tablet)
            {
                InitNavBarButton(Resource.Id.navigation_bar_back, false);
                InitNavBarButton(Resource.Id.navigation_bar_slideshow, true, OpenSlideshow);
            }
            else
            {
                InitNavBarButton(Resource.Id.navigation_bar_back, false, null, true);
            }

            var spinner = FindViewById<LottieAnimationView>(Resource.Id.spinner);
            spinner.Speed = PlatformConstants.ProgressBarSpeed;
            var set = this.CreateBindingSet<ZonesView, ZonesViewModel>();
            // Every time the list is replaced, the binding sets CachingIntermediate, which starts
            // caching.
            set.Bind(this).For(s => s.CachingIntermediate).To(vm => vm.ListViewModel.List);
            set.Apply();

            // Must run before the RecyclerViewManager below, since it sets itemTemplate and
            // itemTemplateList, which are still zero before this call.
            SetTheme(currentSystemTheme, currentAndroidVersion, currentBatteryState);

            _recyclerViewManager = new RecyclerViewManager(Resource.Id.list_recyclerView
                                               , this
                                               , Resource.Id.navigation_bar_background
                                               , itemTemplate
                                               , itemTemplateList);
        }

        private async void OpenSlideshow()
        {
            // Nothing follows the await, so ConfigureAwait(false) only avoids returning to the UI
            // thread.
            await ViewModel.SlideshowCommand.ExecuteAsync().ConfigureAwait(false);
        }

        async void OnSearchTapped()
        {
            await _searchBar.ToggleSearchBar().ConfigureAwait(false);
        }

        void OnShareTapped()
        {
            // ViewModel.Url is parsed into an Android URI and shared as plain text.
            _sharingService.ShareUrl(this, Android.Net.Uri.Parse(ViewModel.Url));
        }

        void RefreshHandler(object sender, EventArgs e)
        {
            // Pull-to-refresh delegates to the list view model's command.
            ViewModel.ListViewModel.RefreshGestureCommand.Execute();
        }

        protected override void OnResume()
        {
            base.OnResume();
            // OnPause cancels caching, so it is restarted here for the current list whenever the
            // screen returns.
            _chartCachingService.CacheCharts(ViewModel.ListViewModel.List);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Cached data of live charts is dropped when the activity is destroyed.
            ViewModel.ClearCacheForLiveCharts();
        }

        protected override void OnPause()
        {
            base.OnPause();
            _chartCachingService.CancelCaching();
        }

        public IEnumerable<ChartInfo> CachingIntermediate
        {
            get => _cached;
            set
            {
                // The comparison is by reference: the same list instance does not restart caching,
                // but a new list with equal contents does.
                if (_cached == value)
                    return;
                _cached = value;
                _chartCachingService.CacheCharts(value);
            }
        }

        private void SetTheme(int themeId, int androidVersion, bool isSaverModeOn)
        {
            var bottomNavigationContainer = FindViewById(Resource.Id.navigation_bar_background);
            var searchBackground = FindViewById<TextView>(Resource.Id.tags_search);
            // Dark is chosen when the system theme is dark, or when battery saver is on and the
            // API level is at most BatterySaverDarkThemeMaxApiLevel. Example: light theme, API
            // level within the limit, saver on gives 1; saver off gives 0.
            int set = (themeId == SystemThemes.Dark) || ((androidVersion <= AppConstants.BatterySaverDarkThemeMaxApiLevel) && isSaverModeOn) ? 1 : 0; // dark mode

            switch (set)
            {
                case 1:
                    // The dark palette uses black backgrounds with a dark grey search bar and the
                    // dark item layouts; the light branch mirrors it.
                    _refreshLayout.SetBackgroundColor(Android.Graphics.Color.ParseColor("#000000"));
                    bottomNavigationContainer.SetBackgroundColor(Android.Graphics.Color.ParseColor("#000000"));
                    _searchBar.SetBackgroundColor(Android.Graphics.Color.ParseColor("#333333"));
                    itemTemplate = Resource.Layout.ItemRecyclerViewDark;
                    itemTemplateList = Resource.Layout.ItemRecyclerViewListDark;
                    break;
                default: // light or system default
                    _refreshLayout.SetBackgroundColor(Android.Graphics.Color.ParseColor("#f5f5f5"));
                    bottomNavigationContainer.SetBackgroundColor(Android.Graphics.Color.ParseColor("#f5f5f5"));
                    _searchBar.SetBackgroundColor(Android.Graphics.Color.ParseColor("#ffffff"));
                    itemTemplate = Resource.Layout.ItemRecyclerView;
                    itemTemplateList = Resource.Layout.ItemRecyclerViewList;
                    break;
            }
        }
    }
}
