/*
 * Common base for the app's MvvmCross activities; each subclass passes in its layout ID. OnCreate
 * inflates that layout and wires the toolbar, the right-hand side drawer and their buttons. It
 * also reads the system theme, battery-saver state and API level into protected fields and colours
 * the shared views to match. Subclasses call base.OnCreate first, then InitNavBarButton to show or
 * hide their own toolbar actions, and reuse the protected fields for their own theming. A
 * two-second timer keeps the unread-notification badge current on the UI thread, and static
 * handlers write unhandled exceptions to a daily crash file.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Database;
using Android.Graphics;
using Android.Net;
using Android.OS;
using Android.Views;
using Android.Widget;
using Google.Android.Material.ProgressIndicator;
using LorreVo.Core;
using LorreVo.Core.Contracts.ViewModels;
using LorreVo.Core.Services;
using LorreVo.Core.ViewModels;
using LorreVo.Droid.Helpers;
using LorreVo.Droid.Services;
using AndroidX.Browser.CustomTabs;
using MvvmCross;
using MvvmCross.Platforms.Android.Views;
using MvvmCross.ViewModels;
using Timer = System.Timers.Timer;
using Google.Android.FlexboxLayout;
using Orientation = Android.Widget.Orientation;
using LoggingServices;
using LorreVo.Core.Helpers;
using LorreVo.Core.Contracts.Services;
using LorreVo.Core.Services.DataSource;
using MvvmCross.Plugin.Messenger;
using Uri = Android.Net.Uri;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using AndroidX.Core.Content;
using AndroidX.DrawerLayout.Widget;
using System.IO;
using System.Transactions;
using LorreVo.Core.Constants;

namespace LorreVo.Droid.Views
{
    public abstract class BaseActivity<TViewModel> : MvxActivity<TViewModel>, IBaseActivity where TViewModel : class, IMvxViewModel
    {
        /// <summary>
        /// The layout that OnCreate inflates, fixed by the derived class's constructor call.
        /// </summary>
        private readonly int _layoutResourceId;
        private DrawerLayout _drawer;
        private TextView _toolBarTitle;
        /// <summary>
        /// These three fields are filled in OnCreate before any theming runs. This class and the
        /// derived SetTheme methods read them to choose dark or light colours.
        /// </summary>
        protected int currentSystemTheme;
        protected bool currentBatteryState;
        protected int currentAndroidVersion;
        protected PowerManager powerManager;
        private Timer timer;
        private ImageButton btnNotifications;
        protected Toolbar toolbar;
        /// <summary>
        /// True only for an IBaseViewModel other than the bug-report and contact view models. On
        /// those two screens, and for any other view model type, tapping the button does nothing.
        /// </summary>
        private bool IsReportBugButtonActive => ViewModel is IBaseViewModel && !(ViewModel is ReportBugViewModel) && !(ViewModel is ContactViewModel);

        /// <summary>
        /// Same rule for notifications: inactive on the notifications screen itself and for view
        /// models that are not IBaseViewModel.
        /// </summary>
        private bool IsNotificationsButtonActive => ViewModel is IBaseViewModel && !(ViewModel is NotificationsViewModel);
        /// <summary>
        /// Raised after every OnResume, including the first one that follows OnCreate.
        /// </summary>
        public event Action Resumed;

        /// <summary>
        /// When true, the back button is hidden and the home button does nothing.
        /// </summary>
        protected bool IsRootView
        {
            get
            {
                // The flags must be exactly NewTask plus ClearTask; an intent carrying any further
                // flag does not count as root here.
                if (Intent.Flags == (ActivityFlags.NewTask | ActivityFlags.ClearTask))
                    return true;
                // The engagements screen counts as root whatever flags started it.
                if (this is EngagementsView)
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Built from the open generic type, so every closed BaseActivity&lt;T&gt; passes the same
        /// type to CreateContext.
        /// </summary>
        static readonly ILogContext LogContext = LogHelper.CreateContext(typeof(BaseActivity<>));


        /// <summary>
        /// Exposes this activity as a plain Activity for callers that hold it only through the
        /// interface.
        /// </summary>
        public Activity Activity => this;

        public BaseActivity(int layoutResourceId)
        {
            _layoutResourceId = layoutResourceId;
            timer = new Timer();
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // The content must be set before any FindViewById below; otherwise those lookups
            // return null.
            SetContentView(_layoutResourceId);

            toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
            // Registering the toolbar gives SupportActionBar a value, which SetNavigationBarItems
            // relies on.
            SetSupportActionBar(toolbar);
            _drawer = FindViewById<DrawerLayout>(Resource.Id.drawer_layout);

            powerManager = (PowerManager)GetSystemService(Context.PowerService);
            // Read here because InitializeSideMenu and SetTheme, which run next, both branch on
            // these values.
            currentSystemTheme = (int)Xamarin.Essentials.AppInfo.RequestedTheme;
            currentBatteryState = powerManager.IsPowerSaveMode;
            currentAndroidVersion = (int)Build.VERSION.SdkInt;

            // Order matters: SetNavigationBarItems finds the toolbar title that SetTheme then
            // colours.
            SetNavigationBarItems();
            InitializeSideMenu();
            SetTheme(currentSystemTheme, currentAndroidVersion, currentBatteryState);
            SetTimer();

            // Every layout passed in must contain these eight views; if one is missing,
            // FindViewById returns null and the subscription throws.
            FindViewById(Resource.Id.btn_more).Click += OnMoreClick;
            FindViewById(Resource.Id.btn_notifications).Click += OnNotificationsClick;
            FindViewById(Resource.Id.btn_report_bug).Click += OnReportBugClick;
            FindViewById(Resource.Id.btn_home).Click += OnHomeClick;
            FindViewById(Resource.Id.sidemenu_about).Click += ClickHandlerAboutBtn;
            FindViewById(Resource.Id.sidemenu_contact).Click += ClickHandlerContactBtn;
            FindViewById(Resource.Id.sidemenu_settings).Click += ClickHandlerSettingsBtn;
            FindViewById(Resource.Id.sidemenu_logout).Click += ClickHandlerLogoutBtn;

            // Each BaseActivity<T> has its own static handlers, so every activity subscribes those of one
            // closed type, removed first: each crash is logged once however many activities were created.
            AppDomain.CurrentDomain.UnhandledException -= BaseActivity<IMvxViewModel>.CurrentDomainOnUnhandledException;
            AppDomain.CurrentDomain.UnhandledException += BaseActivity<IMvxViewModel>.CurrentDomainOnUnhandledException;
            TaskScheduler.UnobservedTaskException -= BaseActivity<IMvxViewModel>.TaskSchedulerOnUnobservedTaskException;
            TaskScheduler.UnobservedTaskException += BaseActivity<IMvxViewModel>.TaskSchedulerOnUnobservedTaskException;
        }

        protected override void OnResume()
        {
            base.OnResume();
            Resumed?.Invoke();
        }

        #region Actions

        void OnMoreClick(object sender, EventArgs e)
        {
            // GravityFlags.Right addresses the drawer anchored to the right edge, and each tap
            // toggles it open or closed.
            var moreGravity = (int)GravityFlags.Right;
            if (_drawer.IsDrawerOpen(moreGravity))
                _drawer.CloseDrawer(moreGravity);
            else _drawer.OpenDrawer(moreGravity);
        }

        void OnNotificationsClick(object sender, EventArgs e)
        {
            // The property has already checked the type, so the as-cast yields a non-null view
            // model.
            if (IsNotificationsButtonActive)
                (ViewModel as IBaseViewModel).OpenNotificationsCommand.Execute();
        }

        void OnReportBugClick(object sender, EventArgs e)
        {
            if (IsReportBugButtonActive)
                (ViewModel as IBaseViewModel).OpenBugReportCommand.Execute();
        }

        async void OnHomeClick(object sender, EventArgs e)
        {
            // On a root screen there is no further home to go to, so the tap is ignored.
            if (IsRootView)
                return;

            // The navigation service is resolved from the MvvmCross container at tap time. Nothing
            // runs after the await in this method.
            await Mvx.IoCProvider.Resolve<IHomeNavigationService>().NavigateToRootView(CancellationToken.None).ConfigureAwait(false);
        }

        #endregion Actions

        #region Initalisation

        private void InitializeSideMenu()
        {
            var copyright = FindViewById<TextView>(Resource.Id.copyright);
            copyright.Text = LorreVo.Core.Resources.Copyright;
            var version = FindViewById<TextView>(Resource.Id.version);
            var versionData = PackageManager.GetPackageInfo(PackageName, 0);

            // The label and version name are joined with one space; for example, VersionName 2.3
            // gives the label followed by " 2.3".
            version.Text = LorreVo.Core.Resources.Version + " " + versionData.VersionName;

            var logo = FindViewById<ImageButton>(Resource.Id.sidemenu_belvotec_logo);
            // Same dark rule as SetTheme: the system theme is dark, or the API level is at or
            // below the battery-saver limit while saver mode is on.
            if (currentSystemTheme == SystemThemes.Dark || currentAndroidVersion <= AppConstants.BatterySaverDarkThemeMaxApiLevel && currentBatteryState)
            {
                logo.SetImageResource(Resource.Drawable.belvotec_full_logo_dark);
            }
            else 
            {
                logo.SetImageResource(Resource.Drawable.belvotec_full_logo);
            }
        }

        private void SetNavigationBarItems()
        {
            // The built-in title is hidden because the layout's own toolbar_title TextView shows
            // the title instead.
            SupportActionBar.SetDisplayShowTitleEnabled(false);
            _toolBarTitle = FindViewById<TextView>(Resource.Id.toolbar_title);
            var backBtn = FindViewById<ImageButton>(Resource.Id.btn_go_back);
            var homeBtn = FindViewById<ImageButton>(Resource.Id.btn_home);

            // Root screens get no back button; all others get one wired to OnBackPressed.
            if (IsRootView)
            {
                backBtn.Visibility = ViewStates.Gone;
            }
            else
            {
                backBtn.Visibility = ViewStates.Visible;
                backBtn.Click += ClickHandlerBackButton;
            }

            // Home starts disabled on every screen; a subclass re-enables it by passing show =
            // true to InitNavBarButton.
            homeBtn.Enabled = false;
        }


        #endregion

        #region Public interface

        public int GetBackButtonWidth()
        {
            var backBtn = FindViewById<ImageButton>(Resource.Id.btn_go_back);

            // A Gone button takes no space, so 0 is returned. A Visible or Invisible one reports
            // its laid-out width, which is still 0 before the first layout pass.
            if (backBtn.Visibility != ViewStates.Gone)
            {
                return backBtn.Width;
            }
            return 0;
        }

        /// <summary>
        /// Shows or hides one toolbar view by ID. A shown view is made visible and enabled and gets
        /// a click handler that runs action; action may be null when the view's clicks are handled
        /// elsewhere. Each call with show = true adds one more handler, so call it once per view.
        /// </summary>
        public void InitNavBarButton(int resourceId, bool show, Action action = null, bool takeSpaceWhenInvisible = false)
        {
            View navBarItem = FindViewById<View>(resourceId);

            if (show)
            {
                navBarItem.Visibility = ViewStates.Visible;
                navBarItem.Enabled = true;
                navBarItem.Click += (s, e) => action?.Invoke();
            }
            else
            {
                // Hidden views keep their Enabled state. takeSpaceWhenInvisible chooses Invisible,
                // which keeps the view's width, over Gone, which removes the view from the layout.
                navBarItem.Visibility = takeSpaceWhenInvisible ? ViewStates.Invisible : ViewStates.Gone;                
            }
        }

        #endregion
        #region Event handlers

        /// <summary>
        /// The toolbar back button behaves like the system back key.
        /// </summary>
        private void ClickHandlerBackButton(object sender, System.EventArgs e)
        {
            OnBackPressed();
        }

        /// <summary>
        /// These side-menu entries only close the open drawers.
        /// </summary>
        private void ClickHandlerAboutBtn(object sender, System.EventArgs e)
        {
            _drawer.CloseDrawers();
        }
        private void ClickHandlerContactBtn(object sender, System.EventArgs e)
        {
            _drawer.CloseDrawers();

        }

        private void ClickHandlerSettingsBtn(object sender, System.EventArgs e)
        {
            _drawer.CloseDrawers();
        }
        private void ClickHandlerLogoutBtn(object sender, System.EventArgs e)
        {
            _drawer.CloseDrawers();
        }

        #endregion

        #region Crash handling

        /// <summary>
        /// Wraps the task's exception with a message naming its source, then logs it.
        /// </summary>
        static void TaskSchedulerOnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs unobservedTaskExceptionEventArgs)
        {
            var ex = new Exception("TaskSchedulerOnUnobservedTaskException", unobservedTaskExceptionEventArgs.Exception);
            LogUnhandledException(ex);
        }

        static void CurrentDomainOnUnhandledException(object sender, UnhandledExceptionEventArgs unhandledExceptionEventArgs)
        {
            // ExceptionObject is typed object; if it is not an Exception, the as-cast yields null
            // and the wrapper has no inner exception.
            var ex = new Exception("CurrentDomainOnUnhandledException", unhandledExceptionEventArgs.ExceptionObject as Exception);
            LogUnhandledException(ex);
        }

        /// <summary>
        /// Writes the crash to a per-day file and to the Android log. Every step sits inside the
        /// try, so a failure while logging cannot raise a second exception from the handler.
        /// </summary>
        static void LogUnhandledException(Exception exception)
        {
            try
            {
                var timestamp = DateTime.UtcNow;
                // The name comes from the UTC date with zero-padded month and day; for example,
                // month 3 and day 7 give -03-07. All crashes on the same day therefore share one
                // file name.
                string logFileName = $"fatal-{timestamp.Year}-{timestamp.Month:00}-{timestamp.Day:00}.log";

                // fatalLogs lives in the app's private files directory and is created on first
                // use.
                var logDirectoryPath = Path.Combine(Android.App.Application.Context.FilesDir.AbsolutePath, "fatalLogs");
                if (!Directory.Exists(logDirectoryPath))
                    Directory.CreateDirectory(logDirectoryPath);
                
                var filePath = Path.Combine(logDirectoryPath, logFileName);
                string errorMessage = $"Time: {timestamp}\r\nError: Unhandled Exception\r\n{exception.ToString()}";
                // WriteAllText replaces the file, so a later crash on the same UTC day overwrites
                // the earlier one.
                File.WriteAllText(filePath, errorMessage);

                // Also sent to logcat at error level with the tag Crash Report.
                Android.Util.Log.Error("Crash Report", errorMessage);
            }
            catch (Exception)
            {
                // just suppress any error logging exceptions
            }
        }
        #endregion
        /// <summary>
        /// Colours the shared toolbar and side-menu views. == and &lt;= bind tighter than &amp;, so
        /// the test reads: dark theme, or (version &lt;= limit &amp; saver on). This method is
        /// private, so derived classes declare their own SetTheme for their own views.
        /// </summary>
        void SetTheme(int themeId, int androidVersion, bool isSaverModeOn)
        {
            // Each of these IDs must exist in the inflated layout. A missing view gives null here,
            // and the colour call below then throws.
            var sideMenuIcon = (ImageButton)this.FindViewById(Resource.Id.btn_more);
            var notificationsBtn = (ImageButton)this.FindViewById(Resource.Id.btn_notifications);
            var btnReportBug = (ImageButton)this.FindViewById(Resource.Id.btn_report_bug);
            var btnReadMore = (Button)this.FindViewById(Resource.Id.btn_read_more);
            var btnMenu = (ImageButton)this.FindViewById(Resource.Id.btn_more_menu);
            var sideMenuDivider = this.FindViewById(Resource.Id.sidemenu_divider);
            var sideMenuVersion = this.FindViewById(Resource.Id.sidemenu_version);
            var searchBtn = (ImageButton)this.FindViewById(Resource.Id.btn_search);
            var homeBtn = (ImageButton)this.FindViewById(Resource.Id.btn_home);
            var goBackBtn = (ImageButton)this.FindViewById(Resource.Id.btn_go_back);
            var shareBtn = (ImageButton)this.FindViewById(Resource.Id.btn_share);

            // Example: a light system theme with the API level within the limit and saver mode on
            // makes the right-hand side true, so the dark branch runs.
            if (themeId == SystemThemes.Dark || androidVersion <= AppConstants.BatterySaverDarkThemeMaxApiLevel & isSaverModeOn == true)
            {
                // Dark: white icons and text on #333333 toolbar and side-menu strips.
                sideMenuIcon.SetColorFilter(Color.White);
                notificationsBtn.SetColorFilter(Color.White);
                btnReportBug.SetColorFilter(Color.White);
                btnMenu.SetColorFilter(Color.White);
                btnReadMore.SetTextColor(Color.White);
                sideMenuDivider.SetBackgroundColor(Color.ParseColor("#333333"));
                sideMenuVersion.SetBackgroundColor(Color.ParseColor("#333333"));
                toolbar.SetBackgroundColor(Color.ParseColor("#333333"));
                _toolBarTitle.SetTextColor(Color.White);
                searchBtn.SetColorFilter(Color.White);
                homeBtn.SetColorFilter(Color.White);
                goBackBtn.SetColorFilter(Color.White);
                shareBtn.SetColorFilter(Color.White);
            }
            else
            {
                // Light: black icons and text on white.
                sideMenuIcon.SetColorFilter(Color.Black);
                notificationsBtn.SetColorFilter(Color.Black);
                btnReportBug.SetColorFilter(Color.Black);
                btnMenu.SetColorFilter(Color.Black);
                btnReadMore.SetTextColor(Color.Black);
                sideMenuDivider.SetBackgroundColor(Color.White);
                sideMenuVersion.SetBackgroundColor(Color.White);
                toolbar.SetBackgroundColor(Color.White);
                _toolBarTitle.SetTextColor(Color.Black);
                searchBtn.SetColorFilter(Color.Black);
                homeBtn.SetColorFilter(Color.Black);
                goBackBtn.SetColorFilter(Color.Black);
                shareBtn.SetColorFilter(Color.Black);
            }
        }        

        /// <summary>
        /// Looks up both views on every call, so derived classes can call it directly at any point
        /// after OnCreate.
        /// </summary>
        protected void RefreshUnreadNotificationBadge()
        {
            btnNotifications = FindViewById<ImageButton>(Resource.Id.btn_notifications);
            TextView notifications = FindViewById<TextView>(Resource.Id.txt_notifcations);
            // Only an IBaseViewModel has a count; for any other type the badge is left as it is.
            if (ViewModel is IBaseViewModel baseViewModel)
                notifications.Text = baseViewModel.GetUnreadNotificationCount().ToString();
        }

        /// <summary>
        /// Runs on a thread-pool thread for each timer tick, so any view change must go through
        /// RunOnUiThread.
        /// </summary>
        private void AutoRefresh(Object source, System.Timers.ElapsedEventArgs e)
        {
            LogContext.Trace();

            // Task.Run only queues the hand-off; the refresh itself runs on the UI thread.
            Task.Run(() => RunOnUiThread(() =>
            {
                try
                {
                    RefreshUnreadNotificationBadge();
                }
                catch (AggregateException agEx)
                {
                    // An AggregateException is unwrapped, and its inner exception is rethrown with
                    // its original stack trace; other exceptions pass through unchanged.
                    ExceptionDispatchInfo.Capture(agEx.InnerException).Throw();
                }
            }));
        }

        /// <summary>
        /// Called once from OnCreate, so the first badge refresh comes about two seconds later
        /// rather than immediately.
        /// </summary>
        private void SetTimer()
        {
            // Create a timer
            timer = new Timer(2000);
            // Hook up the Elapsed event for the timer.
            timer.Elapsed += AutoRefresh;
            // automatically restart the timer interval after elapse
            timer.AutoReset = true;
            // enable the timer
            timer.Enabled = true;
        }
    }
}
