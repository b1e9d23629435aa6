/*
 * Launch activity that starts App Center analytics and crash reporting and shows an animated
 * loading image. When the launching intent carries a serialized view-model request under the
 * notification key, it deserializes the request and shows that view model in place of itself. Each
 * time it resumes, it looks for signs of a rooted device and, if it finds any, finishes and
 * removes the whole task.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Java.Lang;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using MvvmCross.Platforms.Android.Views;
using MvvmCross.ViewModels;
using MvvmCross.Views;
using LorreVo.Core.Helpers;
using LorreVo.Core.ViewModels;
using LorreVo.Droid.Helpers;
using File = Java.IO.File;

namespace LorreVo.Droid.Views
{
    [Activity(Label = "StartupView", Theme = "@style/AppTheme", NoHistory = false,
        ScreenOrientation = ScreenOrientation.Portrait)]
    public class StartupView : MvxActivity<StartupViewModel>
    {
        protected override void OnCreate(Bundle bundle)
        {
            // App Center is started before the base activity is created, so crash reporting is
            // already running while the base setup runs.
            AppCenter.Start(PlatformConstants.AppCenterId, typeof(Analytics), typeof(Crashes));
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.startupView);
            var lottieAnimationView = FindViewById<Com.Airbnb.Lottie.LottieAnimationView>(Resource.Id.startup_image);
            lottieAnimationView.Speed = PlatformConstants.ProgressBarSpeed;

            // Runs last, after the layout is set, so a notification launch can replace this screen
            // at once.
            NavigateToRequestIfPresent();
        }

        protected override void OnResume()
        {
            base.OnResume();
            // Checked on every resume, not only on create, so returning to the app from the
            // background is also stopped on a rooted device.
            if (IsDeviceRooted())
            {
                FinishAndRemoveTask();
            }
        }

        private void NavigateToRequestIfPresent()
        {
            if (Intent.Extras != null)
            {
                // A bundle holds each key at most once, so the request is handled at most one time
                // even though the loop keeps going after a match.
                foreach (var key in Intent.Extras.KeySet())
                {
                    if (key == Constants.NotificationVMRequestKey)
                    {
                        var launchData = Intent.GetStringExtra(Constants.NotificationVMRequestKey);
                        if (launchData == null)
                        {
                            // A matching key with no string value ends the search without
                            // navigating, which leaves the normal startup flow in place.
                            break;
                        }

                        var viewDispatcher = MvvmCross.Mvx.IoCProvider.Resolve<IMvxViewDispatcher>();
                        var serializer = MvvmCross.Mvx.IoCProvider.Resolve<IMvxNavigationSerializer>();
                        var request =
                            serializer.Serializer.DeserializeObject<MvxViewModelRequest>(launchData);

                        // This activity is finished before the requested view model is shown, so
                        // the startup screen does not stay on the back stack beneath it.
                        Finish();
                        viewDispatcher.ShowViewModel(request);
                    }
                }
            }
        }

        private static bool IsDeviceRooted()
        {
            // Each directory in the PATH variable is probed for a file named su; for a PATH of
            // /sbin:/system/bin this checks /sbin/su and /system/bin/su, and any hit counts as
            // rooted.
            var paths = JavaSystem.Getenv("PATH").Split(":");

            var isPathRooted = paths.Any(s => new File(s, "su").Exists());
            if (isPathRooted)
            {
                return true;
            }

            // Only reached when no PATH entry matched; if any one of these fixed file or directory
            // paths exists, the device also counts as rooted.
            var commonRootPaths = new[]
                { "/system/app/Superuser.apk", "/system/etc/init.d/99SuperSUDaemon", "/dev/com.koushikdutta.superuser.daemon/", "/system/xbin/daemonsu" };

            var isPathCommonRooted = commonRootPaths.Any(s => new File(s).Exists());

            return isPathCommonRooted;
        }
    }
}
