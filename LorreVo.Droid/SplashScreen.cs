/*
 * Launcher activity that shows the splash layout while MvvmCross starts and also handles incoming
 * links and notification data. OnCreate reads notification extras, creates the notification
 * channels and moves a viewed link into UrlNavigationRequest for later navigation. It finishes at
 * once when an existing task was brought forward and removes the task when the package name is not
 * the expected one. OnResume removes the task when a debugger is attached or the build is
 * debuggable.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.OS;
using MvvmCross.Platforms.Android.Views;
using LorreVo.Core.Helpers;
using LorreVo.Droid.Helpers;
using Xamarin.Essentials;

namespace LorreVo.Droid
{
    /// <summary>
    /// Makes https links for one host open this activity with the ActionView action.
    /// </summary>
    [IntentFilter(new[] { Intent.ActionView },
        Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable },
        DataScheme = "https",
        DataHost = "rapport.fentavio.com")]
    [Activity(MainLauncher = true,
        Icon = "@drawable/ic_launcher",
        Theme = "@style/Theme.Splash",
        NoHistory = true,
        LaunchMode = LaunchMode.SingleTop,
        ScreenOrientation = ScreenOrientation.Portrait)]
    
    public class SplashScreen : MvxSplashScreenActivity
    {
        public SplashScreen() : base(Resource.Layout.SplashScreen)
        {
        }

        protected override void OnCreate(Bundle? bundle)
        {
            base.OnCreate(bundle);

            CheckForBackgroundNotificationData();
            CreateNotificationChannels();

            Application.SetTheme(Resource.Style.MainTheme);

            Platform.Init(this, bundle);

            // The link is copied into UrlNavigationRequest and the intent data replaced with an
            // empty URI, so a later read of the intent does not find the same link again.
            if (Intent.Action == Intent.ActionView)
            {
                var urlNavigationRequestString = Intent.DataString;
                Intent.SetData(Uri.Empty);
                Intent = Intent;
                UrlNavigationRequest.UrlNavigationRequestString = urlNavigationRequestString;
            }

            // The system sets BroughtToFront when an existing task is brought forward, so this
            // splash instance finishes and the screen already in that task shows.
            if (Intent.Flags.HasFlag(ActivityFlags.BroughtToFront))
            {
                Finish();
                return;
            }

            // Any package name other than the expected one finishes the activity and removes its
            // task.
            if (IsAppRenamed(this))
            {
                FinishAndRemoveTask();
            }
        }

        protected override void OnResume()
        {
            base.OnResume();

            // Checked on every resume, not only the first; a connected debugger or a debuggable
            // build removes the task.
            if (Debug.IsDebuggerConnected || IsDebuggable(this))
            {
                FinishAndRemoveTask();
                return;
            }
        }

        // Each extra is compared by its string form to "true". The app-update key opens the store
        // listing and the general key sets navigation to the notifications path. Both checks run
        // for every key, so one bundle can trigger both.
        private void CheckForBackgroundNotificationData()
        {
            if (Intent.Extras != null)
            {
                foreach (var key in Intent.Extras.KeySet())
                {
                    var value = Intent.Extras.Get(key);

                    if (key == Constants.NotificationKeyAppUpdate && value.ToString() == "true")
                    {
                        var intent = new Intent(Intent.ActionView)
                            .SetData(Android.Net.Uri.Parse("https://play.google.com/store/apps/details?id=com.fentavio.cis.rapport"));
                        // Starting an activity from the application context rather than an
                        // activity requires NewTask.
                        intent.AddFlags(ActivityFlags.NewTask);
                        // The store app is tried first through SetPackage; if it is not installed,
                        // ActivityNotFoundException falls back to the same intent with no package,
                        // so any handler of the web link can open it.
                        try
                        {
                            Application.Context.StartActivity(new Intent(intent)
                                .SetPackage("com.android.vending"));
                        }
                        catch (ActivityNotFoundException)
                        {
                            Application.Context.StartActivity(intent);
                        }
                    }

                    if (key == Constants.NotificationKeyGeneral && value.ToString() == "true")
                    {
                        UrlNavigationRequest.UrlNavigationRequestString = Constants.NotificationsDataPath;
                    }
                }
            }
        }

        private void CreateNotificationChannels()
        {
            // Notification channels exist only from Android 8.0 (O). Creating a channel whose ID
            // already exists makes no duplicate, and this runs on each creation of the activity.
            if (Build.VERSION.SdkInt < BuildVersionCodes.O)
            {
                return;
            }

            var notificationManager = (NotificationManager)GetSystemService(NotificationService);

            var channelAppUpdates = new NotificationChannel(PlatformConstants.APP_UPDATE_CHANNEL_ID,
                LorreVo.Core.Resources.AndroidNotificationChannelNameAppUpdates, NotificationImportance.Default)
            {
                Description = LorreVo.Core.Resources.AndroidNotificationChannelDescriptionAppUpdates
            };

            var channelGeneral = new NotificationChannel(PlatformConstants.GENERAL_NOTIFICATIONS_CHANNEL_ID,
                LorreVo.Core.Resources.AndroidNotificationChannelNameGeneral, NotificationImportance.Default)
            {
                Description = LorreVo.Core.Resources.AndroidNotificationChannelDescriptionGeneral
            };

            notificationManager.CreateNotificationChannel(channelAppUpdates);
            notificationManager.CreateNotificationChannel(channelGeneral);
        }

        internal static bool IsDebuggable(Context context)
        {
            // Tests the Debuggable bit in the installed app's flags; it is internal, so other code
            // in the assembly can call it.
            return (context.ApplicationInfo.Flags & ApplicationInfoFlags.Debuggable) != 0;
        }

        static bool IsAppRenamed(Context context)
        {
            return context.PackageName != "com.fentavio.cis.rapport";
        }
    }
}
