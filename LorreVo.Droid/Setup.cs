/*
 * MvvmCross setup for Android: it chooses the view presenter, fills the IoC container in two
 * phases, installs the navigation service and registers custom binding targets and value
 * converters. The log manager is registered before the base first-chance step and started only
 * after the platform services are in. The last-chance phase runs after the base has finished, so
 * the services built there can take earlier registrations by injection. Image loading is then
 * configured to use the HttpClient of the authorized client.
 */
using Android.Content;
using AndroidX.CardView.Widget;
using LoggingServices;
using LoggingServices.Services;
using MvvmCross;
using MvvmCross.Base;
using MvvmCross.Binding.Bindings.Target.Construction;
using MvvmCross.Converters;
using MvvmCross.Core;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using LorreVo.Core;
using LorreVo.Core.Contracts.Services;
using LorreVo.Core.Converters;
using LorreVo.Core.Services;
using LorreVo.Droid.Bindings;
using LorreVo.Droid.Controls;
using LorreVo.Droid.Converters;
using LorreVo.Droid.Helpers;
using LorreVo.Droid.Presenters;
using LorreVo.Droid.Services;
using FFImageLoading;
using FFImageLoading.Config;
using MvvmCross.Platforms.Android.Core;
using MvvmCross.Platforms.Android.Presenters;
using Android.Widget;

namespace LorreVo.Droid
{
    public class Setup : MvxAndroidSetup
    {
        protected override IMvxAndroidViewPresenter CreateViewPresenter()
        {
            return new HistoryViewPresenter(ViewAssemblies);
        }

        protected override void InitializeFirstChance()
        {
            // Registered before base.InitializeFirstChance, so ILogManager can already be resolved
            // while the base step runs.
            var logManager = new LogManager(new PathService());
            Mvx.IoCProvider?.RegisterSingleton<ILogManager>(logManager);
            base.InitializeFirstChance();
            // RegisterType builds a new instance on each resolve, while the RegisterSingleton
            // calls below share one instance for the app's lifetime.
            Mvx.IoCProvider?.RegisterType<ISharingService, SharingService>();
            Mvx.IoCProvider?.RegisterType<IPathService, PathService>();
            Mvx.IoCProvider?.RegisterType<IDeviceInformationService, DeviceInformationService>();
            Mvx.IoCProvider?.RegisterType<IWebViewCacheHelperFactory, WebViewCacheHelperFactory>();
            Mvx.IoCProvider?.RegisterType<ITooltipService, TooltipService>();
            Mvx.IoCProvider?.RegisterType<ILifecycleService, LifecycleService>();
            Mvx.IoCProvider?.RegisterSingleton<IMailService>(new MailService());
            var webViewCacheClearingService = new WebViewCacheClearingService();
            Mvx.IoCProvider?.RegisterSingleton<IWebViewCacheClearingService>(webViewCacheClearingService);
            var authorizationUIService = new AuthorizationUIService();
            Mvx.IoCProvider?.RegisterSingleton<IAuthorizationUIService>(authorizationUIService);
            var closeApplicationService = new CloseApplicationService();
            Mvx.IoCProvider?.RegisterSingleton<ICloseApplicationService>(closeApplicationService);
            // Logging is started last, at Info level, after every service of this phase is
            // registered.
            logManager.Start(LogLevel.Info);
        }

        protected override void InitializeLastChance()
        {
            base.InitializeLastChance();
            // IoCConstruct fills constructor parameters from registrations already present,
            // including those made by base.InitializeLastChance just above.
            Mvx.IoCProvider?.RegisterSingleton<ICookiesSync>(Mvx.IoCProvider?.IoCConstruct<CookiesSync>());
            Mvx.IoCProvider?.RegisterSingleton<IContactService>(Mvx.IoCProvider?.IoCConstruct<ContactService>());
            // The image loader downloads through the HttpClient of the
            // IHttpClientWithAuthorization resolved here, which has to be registered by this
            // point.
            ImageService
                .Instance
                .Initialize(new Configuration
                {
                    HttpClient = Mvx.IoCProvider.Resolve<IHttpClientWithAuthorization>().HttpClient,
                });
        }

        protected override IMvxNavigationService InitializeNavigationService()
        {
            // Registered as a singleton so code that resolves the loader gets the same instance
            // the navigation service uses.
            var viewModelLoader = CreateViewModelLoader();
            Mvx.IoCProvider?.RegisterSingleton(viewModelLoader);

            // The same instance is registered under IMvxNavigationService and returned to the
            // base, so the container and MvvmCross share one navigation service.
            var service = new DeepNavigationService(null, viewModelLoader);
            Mvx.IoCProvider?.RegisterSingleton<IMvxNavigationService>(service);

            return service;
        }

        protected override void FillTargetFactories(IMvxTargetBindingFactoryRegistry registry)
        {
            base.FillTargetFactories(registry);
            // Each factory maps a binding property name on a view type to a target binding;
            // "TextColor" is given as a literal, while the others use their binding class's
            // PropertyName.
            registry.RegisterCustomBindingFactory<CardView>(CardViewBackgroundBinding.PropertyName, view => new CardViewBackgroundBinding(view));
            registry.RegisterCustomBindingFactory<TextView>("TextColor", view => new TextColorMvxTargetBinding(view));
            registry.RegisterCustomBindingFactory<ImageView>(ImageViewTintBinding.PropertyName, view => new ImageViewTintBinding(view));
            registry.RegisterCustomBindingFactory<SearchBar>(SearchBarQueryBinding.PropertyName, view => new SearchBarQueryBinding(view));
            registry.RegisterCustomBindingFactory<Button>(ButtonClickBinding.PropertyName, view => new ButtonClickBinding(view));
        }

        protected override void FillValueConverters(IMvxValueConverterRegistry registry)
        {
            base.FillValueConverters(registry);

            // Init takes the application context before the converter instance is created below;
            // the ! asserts the context is not null.
            AccentIdToColorConverter.Init(ApplicationContext!);

            // AddOrOverwrite replaces any converter of the same name registered by the base, so
            // these names take precedence.
            registry.AddOrOverwrite("UppercaseConverter", new UppercaseConverter());
            registry.AddOrOverwrite("AccentIdToColorConverter", new AccentIdToColorConverter());
            registry.AddOrOverwrite("AccentColorToColorConverter", new AccentColorToColorConverter());
            registry.AddOrOverwrite("AccentColorToVisibilityConverter", new AccentColorToVisibilityConverter());
            registry.AddOrOverwrite("BoolToColorConverter", new BoolToColorConverter());
            registry.AddOrOverwrite("TagSelectionToColorConverter", new TagSelectionToColorConverter());
            registry.AddOrOverwrite("ObjectToLabelConverter", new ObjectToLabelConverter());
            registry.AddOrOverwrite("ObjectToInfoConverter", new ObjectToInfoConverter());
            registry.AddOrOverwrite("BoolToAlphaConverter", new BoolToAlphaConverter());
        }

        protected override IMvxApplication CreateApp() => new App();
    }
}
