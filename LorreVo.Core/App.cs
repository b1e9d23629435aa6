/*
 * Sets up the app's MvvmCross container and then names StartupViewModel as the first screen.
 * Initialize runs its steps in a fixed order because each one resolves services registered by an
 * earlier one. InitDataSource needs the authorization, connectivity and Xamarin Essentials
 * services from InitializeCommonServices. InitCachingService needs the ICacheService that
 * InitDataSource registers. A single DbCacheDataSource is registered under ten interfaces, so
 * every consumer of boards, zones, summaries, notifications, auto-refresh and caching shares one
 * object and its state.
 */
using MvvmCross.IoC;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using LorreVo.Core.Contracts.Services;
using LorreVo.Core.Helpers;
using LorreVo.Core.Services;
using LorreVo.Core.Services.DataSource;
using LorreVo.Core.ViewModels;
using Plugin.Connectivity;
using static MvvmCross.Mvx;

namespace LorreVo.Core
{
    public class App : MvxApplication
    {
        public override void Initialize()
        {
            // Moving any of these calls earlier than the steps it resolves from makes that resolve
            // fail.
            InitializeCommonServices();
            InitDataSource();
            InitCachingService();
            InitializeCommonServicesLastChance();
            // The start view model is registered last, after every service its construction could
            // resolve is already in place.
            RegisterAppStart<StartupViewModel>();
        }

        private void InitializeCommonServices()
        {
            // One authorization instance is created here and passed to both the
            // IAuthorizationService registration and the HTTP client, so both see the same login
            // state.
            var appAuthorizationService = AuthorizationServiceFactory.GetAuthorizationServiceInstance();
            // The resolved navigation service is exposed under the deep-navigation interface. The
            // `as` cast gives null if it does not implement that interface.
            IoCProvider.RegisterSingleton(IoCProvider.Resolve<IMvxNavigationService>() as IDeepNavigationService);
            // RegisterType builds a fresh instance on each resolve, unlike the singletons below.
            IoCProvider.RegisterType<IUrlNavigationService, UrlNavigationService>();
            IoCProvider.RegisterType<IHomeNavigationService, HomeNavigationService>();
            IoCProvider.RegisterType<IXamarinEssentials, XamarinEssentials>();

            IoCProvider.RegisterSingleton<IAuthorizationService>(appAuthorizationService);
            IoCProvider.RegisterSingleton<IConnectivityService>(new ConnectivityService());
            IoCProvider.RegisterSingleton<IChartNavigationService>(new ChartNavigationService());
            // The factory is not run here; it supplies the shared dialogs instance when a
            // singleton is first requested.
            IoCProvider.RegisterSingleton(() => Acr.UserDialogs.UserDialogs.Instance);
            IoCProvider.RegisterSingleton<IHttpClientWithAuthorization>(new HttpClientWithAuthorization(appAuthorizationService));
            // Lazily constructed singletons are built on first resolve, with their constructor
            // arguments taken from the container at that time.
            IoCProvider.LazyConstructAndRegisterSingleton<IComparingVersionsService, ComparingVersionsService>();
            IoCProvider.RegisterType<IDbInitService, DbInitService>();
            IoCProvider.LazyConstructAndRegisterSingleton<INavigationWithSkipService, NavigationWithSkipService>();
        }

        private void InitDataSource()
        {
            var authService = IoCProvider.Resolve<IAuthorizationService>();
            var connectivity = IoCProvider.Resolve<IConnectivityService>();
            var xamarinEssentials = IoCProvider.Resolve<IXamarinEssentials>();
            // The device information, web view cache and path services (and, in
            // InitCachingService, the web view cache helper factory) are resolved but never
            // registered in this class. They must be registered before Initialize runs, or these
            // resolves fail.
            var deviceInformation = IoCProvider.Resolve<IDeviceInformationService>();
            var webViewCacheClearingService = IoCProvider.Resolve<IWebViewCacheClearingService>();

            // The web request service combines authorization, connectivity and device information.
            // It is also registered on its own below, as the same instance.
            var webRequestService = new WebRequestService(authService, connectivity,
                xamarinEssentials, deviceInformation, null);
            var apiDataSource = new ApiDataSource(webRequestService);
            // The local database is named "cache" and placed using the resolved path service.
            var dbService = new DatabaseService("cache", IoCProvider.Resolve<IPathService>());

            // The one ApiDataSource fills five of the constructor's slots, and the web view cache
            // clearing service fills another.
            var dbCacheDataSource = new DbCacheDataSource(dbService, apiDataSource, apiDataSource,
                                                          apiDataSource, apiDataSource, webViewCacheClearingService, apiDataSource);

            // The same object is registered under every interface from here to
            // IAutoRefreshService, so resolving any of them returns this one instance.
            IoCProvider.RegisterSingleton<IBoardSource>(dbCacheDataSource);
            IoCProvider.RegisterSingleton<IEngagementSource>(dbCacheDataSource);
            IoCProvider.RegisterSingleton<IZoneSource>(dbCacheDataSource);
            IoCProvider.RegisterSingleton<ISummarySource>(dbCacheDataSource);
            IoCProvider.RegisterSingleton<ICacheService>(dbCacheDataSource);
            IoCProvider.RegisterSingleton<IZoneClickHandler>(dbCacheDataSource);
            IoCProvider.RegisterSingleton<IDbCacheDataSource>(dbCacheDataSource);
            IoCProvider.RegisterSingleton<INotificationsSource>(dbCacheDataSource);
            IoCProvider.RegisterSingleton<INotificationsStatusSource>(dbCacheDataSource);
            IoCProvider.RegisterSingleton<IAutoRefreshService>(dbCacheDataSource);
            IoCProvider.RegisterSingleton<IWebRequestService>(webRequestService);
            IoCProvider.RegisterSingleton<IDatabaseService>(dbService);
        }

        private void InitializeCommonServicesLastChance()
        {
            // Registered after the data source, and built only on first resolve, so anything its
            // constructor resolves is already registered by then.
            IoCProvider.LazyConstructAndRegisterSingleton<IFirebaseTokenHandlerService, FirebaseTokenHandlerService>();
        }

        private void InitCachingService()
        {
            var webViewCacheHelperFactory = IoCProvider.Resolve<IWebViewCacheHelperFactory>();
            // This resolves to the DbCacheDataSource registered in InitDataSource, which is why
            // this step runs after it.
            var cacheService = IoCProvider.Resolve<ICacheService>();
            var chartCachingService = new ChartCachingService(webViewCacheHelperFactory, cacheService);
            IoCProvider.RegisterSingleton<IChartCachingService>(chartCachingService);
        }
    }
}
