/*
 * Turns each incoming Firebase message into a system notification. Title and body come from the
 * message's notification part. The data map picks the channel, what a tap opens and the
 * notification id. An app-update flag uses the update channel, opens a store page and reuses one
 * fixed id. A general flag opens StartupView carrying a serialized request for
 * NotificationsViewModel. A message with neither flag still shows a notice on the general channel,
 * with no tap action set.
 */
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Net;
using AndroidX.Core.App;
using Firebase.Messaging;
using MvvmCross;
using MvvmCross.ViewModels;
using LorreVo.Core.Helpers;
using LorreVo.Core.ViewModels;
using LorreVo.Droid.Helpers;
using LorreVo.Droid.Views;

namespace LorreVo.Droid.Services
{
    [Service]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class CustomFirebaseMessagingService : FirebaseMessagingService
    {
        // Fixed id: posting another update notice replaces the one already shown instead of adding
        // a second.
        private const int _appUpdateNotificationId = 23124530;

        public override void OnMessageReceived(RemoteMessage message)
        {
            // A data-only message has no notification part: its notice has no title or text.
            CreateNotification(message.GetNotification()?.Title, message.GetNotification()?.Body, message.Data);
        }

        private void CreateNotification(string messageTitle, string messageBody, IDictionary<string, string> customData)
        {
            var isAppUpdateNotification = IsAppUpdateNotification(customData);
            var isGeneralNotification = IsGeneralNotification(customData);

            var notificationBuilder = new NotificationCompat.Builder(this, isAppUpdateNotification ? PlatformConstants.APP_UPDATE_CHANNEL_ID : PlatformConstants.GENERAL_NOTIFICATIONS_CHANNEL_ID)
                                                   .SetSmallIcon(Resource.Drawable.ic_stat_name)
                                                   .SetContentTitle(messageTitle)
                                                   .SetContentText(messageBody)
                                                   .SetAutoCancel(true); // Dismiss the notification from the notification area when the user taps on it.

            if (isAppUpdateNotification)
            {
                var resultIntent = new Intent(Intent.ActionView, Uri.Parse("https://play.google.com/store/apps/details?id=com.example.mobileapp"));
                var resultPendingIntent = PendingIntent.GetActivity(Application.Context, 0, resultIntent, PendingIntentFlags.OneShot);

                notificationBuilder.SetContentIntent(resultPendingIntent);
            }

            // Not else-if: when both flags are "true", this intent replaces the store intent,
            // while the channel and id stay those of the update notice.
            if (isGeneralNotification)
            {
                var viewRequestNotifications = MvxViewModelRequest<NotificationsViewModel>.GetDefaultRequest();

                var notificationSerializer = Mvx.IoCProvider.Resolve<MvvmCross.ViewModels.IMvxNavigationSerializer>();
                // Serialized with the navigation serializer registered in IoC, so whatever reads
                // this extra must use the same serializer to rebuild the request.
                var viewRequestSerialized = notificationSerializer.Serializer.SerializeObject(viewRequestNotifications);

                var resultNotificationIntent = new Intent(Application.Context, typeof(StartupView));

                // SingleTop: if StartupView is already at the top of its task, it receives this
                // intent instead of a new instance being started.
                resultNotificationIntent.AddFlags(ActivityFlags.SingleTop);
                resultNotificationIntent.PutExtra(Constants.NotificationVMRequestKey, viewRequestSerialized);

                // A request code of its own, so each notice keeps its own one-shot pending intent.
                var resultPendingIntent = PendingIntent.GetActivity(Application.Context, new System.Random().Next(), resultNotificationIntent, PendingIntentFlags.OneShot);

                notificationBuilder.SetContentIntent(resultPendingIntent);
            }

            var notificationManager = NotificationManagerCompat.From(this);
            // Non-update notices each get a random id, so they stack rather than replace one
            // another.
            notificationManager.Notify(isAppUpdateNotification ? _appUpdateNotificationId : new System.Random().Next(int.MinValue, int.MaxValue), notificationBuilder.Build());
        }

        private bool IsGeneralNotification(IDictionary<string, string> customData)
        {
            // Only the exact string "true" counts; a missing key, "True" or any other value gives
            // false.
            return customData.ContainsKey(Constants.NotificationKeyGeneral)
                && customData[Constants.NotificationKeyGeneral] == "true";
        }

        private bool IsAppUpdateNotification(IDictionary<string, string> customData)
        {
            return customData.ContainsKey(Constants.NotificationKeyAppUpdate)
                && customData[Constants.NotificationKeyAppUpdate] == "true";
        }
    }
}
