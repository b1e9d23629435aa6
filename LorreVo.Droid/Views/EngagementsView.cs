/*
 * Shows the engagements list, which the base class always treats as root: there is no back button,
 * and a home tap does nothing. Setup mirrors the boards screen. After base OnCreate, swipe refresh
 * is wired to the list view model and the toolbar buttons are set. Then theme-dependent cell
 * templates are chosen, and a RecyclerViewManager is built with those templates and told the
 * system theme. Back finishes the activity.
 */
using System;
using LorreVo.Droid.Services;

using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using MvvmCross.Platforms.Android.Views;
using LorreVo.Core.ViewModels;
using Android.Graphics;
using Android.Net;
using MvvmCross;
using AndroidX.RecyclerView.Widget;
using LorreVo.Droid.Helpers;
using LorreVo.Droid.Controls;
using AndroidX.SwipeRefreshLayout.Widget;
using LoggingServices;
using LorreVo.Core.Helpers;
using Com.Airbnb.Lottie;
using LorreVo.Core.Constants;

namespace LorreVo.Droid.Views
{    
    [Activity(Label = "EngagementsView", Theme="@style/AppTheme", ConfigurationChanges = global::Android.Content.PM.ConfigChanges.Orientation | global::Android.Content.PM.ConfigChanges.ScreenSize)]
    public class EngagementsView : ListView<EngagementsViewModel>
    {
        static readonly ILogContext LogContext = LogHelper.CreateContext(typeof(EngagementsView));

        private readonly ISharingService _sharingService = Mvx.IoCProvider.Resolve<ISharingService>();
        private SwipeRefreshLayout _refreshLayout;
        private SearchBar _searchBar;
        private RecyclerViewManager _recyclerViewManager;

        private int itemTemplate;
        private int itemTemplateList;

        public EngagementsView() : base(Resource.Layout.subview_engagements)
        {

        }

        protected override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            // Traced before base.OnCreate, so the entry is logged even if the base setup throws.
            LogContext.Trace();

            base.OnCreate(savedInstanceState);


            _refreshLayout = FindViewById<SwipeRefreshLayout>(Resource.Id.master_refresh_layout);
            _refreshLayout.Refresh += RefreshHandler;
            // The list view model gets the refresh layout through a presenter; the gesture itself
            // is routed through RefreshHandler.
            ViewModel.ListViewModel.ListRefreshPresenter = new ListRefreshPresenter(_refreshLayout);

            _searchBar = FindViewById<SearchBar>(Resource.Id.search_bar);

            InitNavBarButton(Resource.Id.btn_search, true, OnSearchTapped);
            // Home is shown and enabled, yet on this root screen the base handler ignores taps.
            InitNavBarButton(Resource.Id.btn_home, true, null);
            InitNavBarButton(Resource.Id.btn_share, false, OnShareTapped);
            // Unlike on the boards screen, report is Gone here and takes no toolbar space.
            InitNavBarButton(Resource.Id.btn_report, false, null);
            InitNavBarButton(Resource.Id.btn_read_more, false, null);

            LottieAnimationView loadingAnim = FindViewById<LottieAnimationView>(Resource.Id.lottie_loading);
            loadingAnim.Speed = PlatformConstants.ProgressBarSpeed;

            // Chooses itemTemplate and itemTemplateList, so it has to run before the manager below
            // is built.
            SetTheme(currentSystemTheme, currentAndroidVersion, currentBatteryState);

            _recyclerViewManager = new RecyclerViewManager(Resource.Id.engagements_view_listview, this, Resource.Id.btn_home, itemTemplate, itemTemplateList);
            // Only the system theme id is passed to the manager, after it has been constructed.
            _recyclerViewManager.SetDarkTheme(currentSystemTheme);                        
        }

        async void OnSearchTapped()
        {
            await _searchBar.ToggleSearchBar().ConfigureAwait(false);
        }

        void OnShareTapped()
        {
            _sharingService.ShareUrl(this, Android.Net.Uri.Parse(ViewModel.Url));
        }

        void RefreshHandler(object sender, EventArgs e)
        {
            ViewModel.ListViewModel.RefreshGestureCommand.Execute();
        }

        /// <summary>
        /// Runs the normal back handling, then Finish closes this activity.
        /// </summary>
        public override void OnBackPressed() 
        { 
            base.OnBackPressed(); 
            this.Finish(); 
        }

        /// <summary>
        /// Uses the same dark test as the base. Dark puts #333333 behind the refresh layout and
        /// search bar and uses the dark cells; light uses #f3f3f3 for both and the normal cells.
        /// </summary>
        void SetTheme(int themeId, int androidVersion, bool isSaverModeOn)
        {
            if (themeId == SystemThemes.Dark || androidVersion <= AppConstants.BatterySaverDarkThemeMaxApiLevel & isSaverModeOn == true)
            {
                _refreshLayout.SetBackgroundColor(Color.ParseColor("#333333"));
                _searchBar.SetBackgroundColor(Color.ParseColor("#333333"));
                itemTemplate = Resource.Layout.cells_engagement_square_dark;
                itemTemplateList = Resource.Layout.cells_engagement_list_dark;
            }
            else
            {
                _refreshLayout.SetBackgroundColor(Color.ParseColor("#f3f3f3"));
                _searchBar.SetBackgroundColor(Color.ParseColor("#f3f3f3"));
                itemTemplate = Resource.Layout.cells_engagement_square;
                itemTemplateList = Resource.Layout.cells_engagement_list;
            }

        }        

    }
}
