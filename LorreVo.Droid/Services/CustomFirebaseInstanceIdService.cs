/*
 * Android service that receives Firebase instance-ID refresh events, reads the current token and
 * hands it to the app's Firebase token handler to cache.
 */
using Android.App;
using Firebase.Iid;
using MvvmCross;
using LorreVo.Core.Contracts.Services;

namespace LorreVo.Droid.Services
{
    [Service]
    [IntentFilter(new[] { "com.google.firebase.INSTANCE_ID_EVENT" })]
    public class CustomFirebaseInstanceIdService : FirebaseInstanceIdService
    {
        public override void OnTokenRefresh()
        {
            var token = FirebaseInstanceId.Instance.Token;

            Mvx.IoCProvider.Resolve<IFirebaseTokenHandlerService>().CacheFirebaseToken(token);
        }
    }
}
