/*
 * Shows the boards list with swipe-to-refresh, a toggleable search bar and a recycler list whose
 * cell layouts follow the dark or light theme. OnCreate runs the base setup first, then hands the
 * refresh layout to the list view model and sets the toolbar buttons. Next it themes the screen,
 * which chooses the cell templates. Only after that does it build the RecyclerViewManager with
 * those templates.
 */
using System;
using LorreVo.Droid.Services;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using AndroidX.AppCompat.App;
using AndroidX.DrawerLayout.Widget;
using Android.Graphics.Drawables;
using Android.Views;
using Google.Android.Material.Tabs;
using AndroidX.ViewPager.Widget;
using AndroidX.SwipeRefreshLayout.Widget;
using Android.Widget;
using Java.Lang;
using MvvmCross.Platforms.Android.Binding.Views;
using MvvmCross.Binding.Bindings.Target.Construction;
using MvvmCross.Platforms.Android.Views;
using LorreVo.Core.ViewModels;
using AndroidX.Fragment.App;
using Android.Graphics;
using Android.Net;
using MvvmCross;
using AndroidX.RecyclerView.Widget;
using LoggingServices;
using LorreVo.Core.Helpers;
using Android.Text;
using LorreVo.Droid.Helpers;
using LorreVo.Droid.Controls;
using Com.Airbnb.Lottie;
using LorreVo.Core.Constants;

namespace LorreVo.Droid.Views
{    
    [Activity(Label = "BoardsView", Theme="@style/AppTheme", ConfigurationChanges = global::Android.Content.PM.ConfigChanges.Orientation | global::Android.Content.PM.ConfigChanges.ScreenSize)]
    public class BoardsView : ListView<BoardsViewModel>
    {
        /// <summary>
        /// Resolved from the MvvmCross container when the activity object is constructed.
        /// </summary>
        private readonly ISharingService _sharingService = Mvx.IoCProvider.Resolve<ISharingService>();
        private SwipeRefreshLayout _refreshLayout;
        private SearchBar _searchBar;
        private RecyclerViewManager _recyclerViewManager;

        /// <summary>
        /// Cell layout IDs for the two list modes, set by SetTheme; they stay 0 until it runs.
        /// </summary>
        private int itemTemplate;
        private int itemTemplateList;

        public BoardsView() : base(Resource.Layout.subview_boards)
        {

        }

        protected override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            _refreshLayout = FindViewById<SwipeRefreshLayout>(Resource.Id.master_refresh_layout);
            _refreshLayout.Refresh += RefreshHandler;
            // The list view model receives the refresh layout wrapped in a presenter, while the
            // pull gesture itself goes through RefreshHandler.
            ViewModel.ListViewModel.ListRefreshPresenter = new ListRefreshPresenter(_refreshLayout);

            _searchBar = FindViewById<SearchBar>(Resource.Id.search_bar);

            // Search is shown and toggles the search bar. Home is shown and re-enabled, but its
            // navigation comes from the base click handler, so no action is passed.
            InitNavBarButton(Resource.Id.btn_search, true, OnSearchTapped);
            InitNavBarButton(Resource.Id.btn_home, true, null);
            InitNavBarButton(Resource.Id.btn_share, false, OnShareTapped);
            // Report stays Invisible and keeps its width; share and read-more are Gone.
            InitNavBarButton(Resource.Id.btn_report, false, null, true);
            InitNavBarButton(Resource.Id.btn_read_more, false, null);

            LottieAnimationView loadingAnim = FindViewById<LottieAnimationView>(Resource.Id.lottie_loading);
            loadingAnim.Speed = PlatformConstants.ProgressBarSpeed;

            // Must come before the RecyclerViewManager below, which receives the template IDs that
            // this call chooses.
            SetTheme(currentSystemTheme, currentAndroidVersion, currentBatteryState);

            _recyclerViewManager = new RecyclerViewManager(Resource.Id.boards_view_listview, this, Resource.Id.btn_home, itemTemplate, itemTemplateList);
        }

        async void OnSearchTapped()
        {
            await _searchBar.ToggleSearchBar().ConfigureAwait(false);
        }

        void OnShareTapped()
        {
            // ViewModel.Url is parsed into an Android Uri for the sharing service.
            _sharingService.ShareUrl(this, Android.Net.Uri.Parse(ViewModel.Url));
        }

        /// <summary>
        /// A pull-down gesture runs the list view model's refresh command.
        /// </summary>
        void RefreshHandler(object sender, EventArgs e)
        {
            ViewModel.ListViewModel.RefreshGestureCommand.Execute();
        }

        /// <summary>
        /// Separate from the private base SetTheme, which has already coloured the toolbar. Dark
        /// uses a black background, a #333333 search bar and the dark cell layouts. Light uses a
        /// WhiteSmoke background, a white search bar and the normal cells.
        /// </summary>
        void SetTheme(int themeId, int androidVersion, bool isSaverModeOn)
        {
            var layout = this.FindViewById(Resource.Id.subview_boards);
            if (themeId == SystemThemes.Dark || androidVersion <= AppConstants.BatterySaverDarkThemeMaxApiLevel & isSaverModeOn == true)
            {
                layout.SetBackgroundColor(Color.Black);
                _searchBar.SetBackgroundColor(Color.ParseColor("#333333"));
                itemTemplate = Resource.Layout.cells_engagement_square_dark;
                itemTemplateList = Resource.Layout.cells_engagement_list_dark;
            }
            else
            {
                layout.SetBackgroundColor(Color.WhiteSmoke);
                _searchBar.SetBackgroundColor(Color.ParseColor("#FFFFFF"));
                itemTemplate = Resource.Layout.cells_engagement_square;
                itemTemplateList = Resource.Layout.cells_engagement_list;
            }
        }        
    }
}
