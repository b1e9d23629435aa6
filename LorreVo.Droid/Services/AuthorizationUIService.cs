/*
 * Opens the OAuth2 sign-in screen built by Xamarin.Auth. It sets the Custom Tabs closing message
 * to null and makes the authenticator clear cookies before login. It then builds the login intent
 * from the application context and starts it from the current top activity. Any exception along
 * the way is logged as an error and not rethrown.
 */
using System;
using LoggingServices;
using MvvmCross;
using MvvmCross.Platforms.Android;
using MvvmCross.Platforms.Android.Core.Platform;
using LorreVo.Core.Contracts.Services;
using LorreVo.Core.Helpers;
using Xamarin.Auth;

namespace LorreVo.Droid.Services
{
    public class AuthorizationUIService : IAuthorizationUIService
    {
        private static readonly ILogContext Logger = Mvx.IoCProvider.Resolve<ILogManager>().CreateContext(typeof(AuthorizationUIService));

        public void ShowAuthorizationUI(OAuth2Authenticator auth, string redirectUrl = null)
        {
            try
            {
                CustomTabsConfiguration.CustomTabsClosingMessage = null;
                auth.ClearCookiesBeforeLogin = true;
                var currentActivity = Mvx.IoCProvider.Resolve<IMvxAndroidCurrentTopActivity>().Activity;
                var applicationContext = Mvx.IoCProvider.Resolve<IMvxAndroidGlobals>().ApplicationContext;
                var intent = auth.GetUI(applicationContext);

                currentActivity.StartActivity(intent);
            }
            catch (Exception ex)
            {
                Logger.Error(new Log(ex.ToString()));
            }
        }
    }
}
