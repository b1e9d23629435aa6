/*
 * Shows the notifications list in a swipe-to-refresh recycler view bound to
 * NotificationsViewModel. OnCreate finds the refresh layout and recycler view, sends the pull
 * gesture to the list view model's refresh command, and gives that view model a
 * ListRefreshPresenter built around the refresh layout. The recycler's layout manager and item
 * template are applied in OnResumed, which the base activity's Resumed event calls. Every nav bar
 * button is set up disabled, and SetTheme can switch the backgrounds to dark.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using AndroidX.SwipeRefreshLayout.Widget;
using Com.Airbnb.Lottie;
using LoggingServices;
using MvvmCross.DroidX.RecyclerView;
using LorreVo.Core.Contracts.Other;
using LorreVo.Core.Helpers;
using LorreVo.Core.ViewModels;
using LorreVo.Droid.Helpers;
using LorreVo.Core.Constants;

namespace LorreVo.Droid.Views
{
    /// <summary>
    /// NoHistory removes this activity from the back stack as soon as the user leaves it.
    /// </summary>
    [Activity(Label = "NotificationsView",NoHistory= true, Theme = "@style/AppTheme")]
    public class NotificationsView : ListView<NotificationsViewModel>
    {
        private static readonly ILogContext LogContext = LogHelper.CreateContext(typeof(NotificationsView));

        private SwipeRefreshLayout _refreshLayout;

        private MvxRecyclerView _recyclerView;

        public NotificationsView() : base(Resource.Layout.NotificationsView)
        {
        }
        
        protected override void OnCreate(Bundle savedInstanceState)
        {
            LogContext.Trace();

            base.OnCreate(savedInstanceState);

            _refreshLayout = FindViewById<SwipeRefreshLayout>(Resource.Id.list_refresh_layout);
            // Each pull on the refresh layout ends up in RefreshLayout_Refresh.
            _refreshLayout.Refresh += RefreshLayout_Refresh;

            _recyclerView = FindViewById<MvxRecyclerView>(Resource.Id.list_recyclerView);

            // The layout manager and item template are set again on every resume through the base
            // activity's Resumed event.
            if (this is IBaseActivity baseActivity)
            {
                baseActivity.Resumed += OnResumed;
            }

            // This must come after _refreshLayout is found, because the presenter is built around
            // it.
            ViewModel.ListViewModel.ListRefreshPresenter = new ListRefreshPresenter(_refreshLayout);

            InitNavBarButton(Resource.Id.navigation_bar_search, false);
            InitNavBarButton(Resource.Id.navigation_bar_notification, false);
            InitNavBarButton(Resource.Id.navigation_bar_share, false);
            // Unlike the other buttons, the back button is also passed a null callback and a
            // trailing true.
            InitNavBarButton(Resource.Id.navigation_bar_back, false, null, true);
            InitNavBarButton(Resource.Id.navigation_bar_settings, false);

            var spinner = FindViewById<LottieAnimationView>(Resource.Id.spinner);
            spinner.Speed = PlatformConstants.ProgressBarSpeed;

            // SetTheme must run after _refreshLayout and _recyclerView are assigned, because the
            // dark branch colours both of them.
            SetTheme(currentSystemTheme, currentAndroidVersion, currentBatteryState);
        }

        private void OnResumed()
        {
            // A grid with a span count of 1 shows one column. A new layout manager is created on
            // each resume.
            _recyclerView.SetLayoutManager(new GridLayoutManager(this, 1));
            _recyclerView.ItemTemplateId = Resource.Layout.NotificationListItemView;

        }

        void RefreshLayout_Refresh(object sender, System.EventArgs e)
        {
            ViewModel.ListViewModel.RefreshGestureCommand.Execute();
        }


        private void SetTheme(int themeId, int androidVersion, bool isSaverModeOn)
        {
            var background = FindViewById(Resource.Id.list_recyclerView_container);
            var error = FindViewById(Resource.Id.error_view);
            // Only the dark branch changes colours; otherwise the layout's own colours stay as
            // they are.
            int set = (themeId == SystemThemes.Dark) || ((androidVersion <= AppConstants.BatterySaverDarkThemeMaxApiLevel) && isSaverModeOn) ? 1 : 0; // dark mode

            switch (set)
            {
                case 1:
                    _refreshLayout.SetBackgroundColor(Android.Graphics.Color.ParseColor("#000000"));
                    _recyclerView.SetBackgroundColor(Android.Graphics.Color.ParseColor("#000000"));
                    background.SetBackgroundColor(Android.Graphics.Color.ParseColor("#000000"));
                    error.SetBackgroundColor(Android.Graphics.Color.ParseColor("#000000"));
                    break;
            }
        }
    }
}
