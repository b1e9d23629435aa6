// Replacement of the platform-neutral part of MvvmCross setup.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MvvmCross.Binding.Bindings.Target.Construction;
using MvvmCross.Converters;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;

namespace MvvmCross.Core
{
	/// <summary>InitializePrimary on the UI thread, then InitializeSecondary; a platform setup adds its presenter and dispatcher in the virtual steps.</summary>
	public abstract class MvxSetup
	{
		protected static Assembly[] ViewAssemblies { get; set; }

		private IMvxApplication _application;

		/// <summary>
		/// MvvmCross creates the IoC container, logging and settings here; this stub creates none
		/// and needs Mvx.IoCProvider to be set already.
		/// </summary>
		public virtual void InitializePrimary()
		{
			Mvx.IoCProvider.RegisterSingleton<IMvxNavigationSerializer>(new MvxNavigationSerializer());
			// MvvmCross gets the messenger from its Messenger plugin as setup loads plugins; this
			// stub registers it directly.
			Mvx.IoCProvider.RegisterSingleton<IMvxMessenger>(() => new MvxMessengerHub());
			InitializeFirstChance();
			InitializeViewDispatcher();
		}

		public virtual void InitializeSecondary()
		{
			_application = CreateApp();
			Mvx.IoCProvider.RegisterSingleton(_application);
			InitializeNavigationService();
			_application.Initialize();
			InitializeLastChance();
		}

		protected abstract IMvxApplication CreateApp();

		protected virtual void InitializeFirstChance() { }

		protected virtual void InitializeViewDispatcher() { }

		protected virtual IMvxViewModelLoader CreateViewModelLoader() => new MvxViewModelLoader();

		protected virtual IMvxNavigationService InitializeNavigationService()
		{
			var loader = CreateViewModelLoader();
			Mvx.IoCProvider.RegisterSingleton(loader);
			var service = new MvxNavigationService(null, loader);
			Mvx.IoCProvider.RegisterSingleton<IMvxNavigationService>(service);
			return service;
		}

		protected virtual void InitializeLastChance()
		{
			var targets = new MvxTargetBindingFactoryRegistry();
			var converters = new MvxValueConverterRegistry();
			Mvx.IoCProvider.RegisterSingleton<IMvxTargetBindingFactoryRegistry>(targets);
			Mvx.IoCProvider.RegisterSingleton<IMvxValueConverterRegistry>(converters);
			Mvx.IoCProvider.RegisterSingleton<IMvxValueConverterLookup>(converters);
			FillTargetFactories(targets);
			FillValueConverters(converters);
		}

		protected virtual void FillTargetFactories(IMvxTargetBindingFactoryRegistry registry) { }

		/// <summary>Registers the converters of ValueConverterAssemblies by name.</summary>
		protected virtual void FillValueConverters(IMvxValueConverterRegistry registry)
		{
			foreach (var assembly in ValueConverterAssemblies)
				MvxValueConverterRegistry.Fill(registry, assembly);
		}

		protected virtual IEnumerable<Assembly> ValueConverterAssemblies
			=> new[] { typeof(MvxSetup).Assembly, _application?.GetType().Assembly, GetType().Assembly }
				.Concat(ViewAssemblies ?? new Assembly[0]).Where(a => a != null).Distinct();
	}
}
