/*
 * Wipes web content stored on the device. On the main thread it deletes all WebStorage data and
 * removes and flushes every cookie. It clears cache, form data, history and SSL choices through
 * throwaway WebView instances, then asks the cookie sync service to align its stored cookies. The
 * work is only queued, so the method returns before any of it runs.
 */
using System;
using Android.App;
using Android.Webkit;
using LoggingServices;
using MvvmCross;
using LorreVo.Core.Contracts.Services;
using LorreVo.Core.Helpers;
using Xamarin.Essentials;

namespace LorreVo.Droid.Services
{
    public class WebViewCacheClearingService : IWebViewCacheClearingService
    {
        static readonly ILogContext LogContext = LogHelper.CreateContext(typeof(WebViewCacheClearingService));

        public void RemoveAllCachedResponses()
        {
            LogContext.Trace();

            try
            {
                MainThread.BeginInvokeOnMainThread(() =>
                                                   {
                                                       // WebView and cookie APIs must be used on the main
                                                       // thread, which is why all of this runs inside the
                                                       // queued action.
                                                       WebStorage.Instance.DeleteAllData();
                                                       CookieManager.Instance.RemoveAllCookies(null);
                                                       CookieManager.Instance.Flush();

                                                       // ClearCache(true) also removes disk files; the
                                                       // cache is shared by the app's WebViews, so a fresh
                                                       // instance is enough.
                                                       new WebView(Application.Context).ClearCache(true);
                                                       new WebView(Application.Context).ClearFormData();
                                                       new WebView(Application.Context).ClearHistory();
                                                       new WebView(Application.Context).ClearSslPreferences();

                                                       var syncService = Mvx.IoCProvider.Resolve<ICookiesSync>();
                                                       syncService.SynchronizeCookiesWithStorage();
                                                   });
            }
            catch (Exception) { }
        }
    }
}
