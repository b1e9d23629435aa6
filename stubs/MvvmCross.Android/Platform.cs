// Replacement of MvvmCross's Android platform: setup orchestration, application, splash screen, activities, view dispatcher.
using System;
using System.Collections.Generic;
using Trace = System.Diagnostics.Trace;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using MvvmCross.Base;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Bindings.Target.Construction;
using MvvmCross.Core;
using MvvmCross.Platforms.Android.Core;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.Target;
using MvvmCross.Platforms.Android.Presenters;
using MvvmCross.Platforms.Android.Views;
using MvvmCross.Plugin.Visibility;
using MvvmCross.Presenters.Hints;
using MvvmCross.ViewModels;
using MvvmCross.Views;

namespace MvvmCross.Platforms.Android
{
	/// <summary>
	/// Finds the app's Setup class by scanning loaded assemblies that reference this one. It runs
	/// that class's primary initialization on the calling thread and its secondary one on the
	/// thread pool, and caches that task, a failure included, until Reset. Setup registers the
	/// globals, the top-activity tracker, visibility, the presenter, the view dispatcher and the
	/// Text, Click and visibility target bindings. The splash screen starts the app off the UI
	/// thread once setup has completed and the splash is resumed, or finishes if the app has
	/// already started. MvxActivity waits for setup in OnCreate, takes or loads its view model,
	/// forwards lifecycle calls and clears its bindings on destroy.
	/// </summary>
	public interface IMvxAndroidGlobals
	{
		Context ApplicationContext { get; }
	}

	public interface IMvxAndroidCurrentTopActivity
	{
		Activity Activity { get; }
	}

	/// <summary>The last activity created, started or resumed; forgotten when it is destroyed.</summary>
	internal sealed class MvxAndroidCurrentTopActivity : IMvxAndroidCurrentTopActivity
	{
		public static readonly MvxAndroidCurrentTopActivity Instance = new MvxAndroidCurrentTopActivity();

		public Activity Activity { get; private set; }

		public void Shown(Activity activity) => Activity = activity;

		public void Destroyed(Activity activity)
		{
			if (Activity == activity)
				Activity = null;
		}
	}

	internal static class MvxAssemblies
	{
		/// <summary>The types of the given assemblies, else of the loaded assemblies that reference this one.</summary>
		public static IEnumerable<Type> Types(IEnumerable<Assembly> assemblies = null)
		{
			var own = typeof(MvxAssemblies).Assembly.GetName().Name;
			return (assemblies ?? AppDomain.CurrentDomain.GetAssemblies().Where(a => a.GetReferencedAssemblies().Any(r => r.Name == own)))
				.SelectMany(a =>
				{
					try
					{
						return a.GetTypes();
					}
					catch (ReflectionTypeLoadException e)
					{
						return e.Types.Where(t => t != null).ToArray();
					}
				});
		}
	}

	internal sealed class MvxAndroidVisibility : IMvxNativeVisibility
	{
		public object ToNative(MvxVisibility visibility)
			=> visibility == MvxVisibility.Visible ? ViewStates.Visible : visibility == MvxVisibility.Hidden ? ViewStates.Invisible : ViewStates.Gone;
	}
}

namespace MvvmCross.Platforms.Android.Core
{
	/// <summary>The app's class named Setup, run once: InitializePrimary on the calling (UI) thread, InitializeSecondary on the thread pool.</summary>
	public abstract class MvxAndroidSetup : MvxSetup, IMvxAndroidGlobals
	{
		private static readonly object Gate = new object();
		private static Task _initialized;
		private IMvxAndroidViewPresenter _presenter;

		public Context ApplicationContext { get; private set; }

		public static Task EnsureInitialized(Context applicationContext)
		{
			lock (Gate)
			{
				if (_initialized != null)
					return _initialized;
				var type = MvxAssemblies.Types().FirstOrDefault(t => t.Name == "Setup" && !t.IsAbstract && typeof(MvxAndroidSetup).IsAssignableFrom(t))
					?? throw new InvalidOperationException("No class named Setup deriving from MvxAndroidSetup is loaded");
				var setup = (MvxAndroidSetup)Activator.CreateInstance(type);
				setup.ApplicationContext = applicationContext;
				try
				{
					setup.InitializePrimary();
					_initialized = Task.Run(setup.InitializeSecondary);
				}
				catch (Exception e)
				{
					_initialized = Task.FromException(e);
				}
				return _initialized;
			}
		}

		/// <summary>Forgets the setup, as a new process of the app does.</summary>
		public static void Reset()
		{
			lock (Gate)
				_initialized = null;
			Mvx.Reset();
		}

		protected virtual IMvxAndroidViewPresenter CreateViewPresenter() => new MvxAndroidViewPresenter(ViewAssemblies);

		protected override void InitializeFirstChance()
		{
			Mvx.IoCProvider.RegisterSingleton<IMvxAndroidGlobals>(this);
			Mvx.IoCProvider.RegisterSingleton<IMvxAndroidCurrentTopActivity>(MvxAndroidCurrentTopActivity.Instance);
			Mvx.IoCProvider.RegisterSingleton<IMvxNativeVisibility>(new MvxAndroidVisibility());
			_presenter = CreateViewPresenter();
			Mvx.IoCProvider.RegisterSingleton(_presenter);
			base.InitializeFirstChance();
		}

		protected override void InitializeViewDispatcher()
		{
			var dispatcher = new MvxAndroidViewDispatcher(_presenter);
			Mvx.IoCProvider.RegisterSingleton<IMvxViewDispatcher>(dispatcher);
			Mvx.IoCProvider.RegisterSingleton<IMvxMainThreadAsyncDispatcher>(dispatcher);
		}

		/// <summary>Text (two-way on EditText), Click (command, Enabled from CanExecute), Visibility/Visible/Hidden; other names bind to a property or event of that name.</summary>
		protected override void FillTargetFactories(IMvxTargetBindingFactoryRegistry registry)
		{
			registry.RegisterCustomBindingFactory<TextView>("Text", view => new MvxTextViewTextTargetBinding(view));
			registry.RegisterCustomBindingFactory<View>("Click", view => new MvxViewClickBinding(view));
			registry.RegisterCustomBindingFactory<View>("Visibility", view => new MvxViewVisibilityBinding(view, false));
			registry.RegisterCustomBindingFactory<View>("Visible", view => new MvxViewVisibilityBinding(view, false));
			registry.RegisterCustomBindingFactory<View>("Hidden", view => new MvxViewVisibilityBinding(view, true));
			base.FillTargetFactories(registry);
		}
	}
}

namespace MvvmCross.Platforms.Android.Core.Platform
{
	internal static class Ns { }
}

namespace MvvmCross.Platforms.Android.Views
{
	public abstract class MvxAndroidApplication : Application
	{
		protected MvxAndroidApplication(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
	}

	/// <summary>Shows its layout without binding, runs the setup, then (once resumed) the app start off the UI thread; finishes if the app has started already.</summary>
	public abstract class MvxSplashScreenActivity : AppCompatActivity
	{
		private readonly int _resourceId;
		private Task _setup;
		private bool _resumed, _started;

		protected MvxSplashScreenActivity(int resourceId) => _resourceId = resourceId;

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			MvxAndroidCurrentTopActivity.Instance.Shown(this);
			_setup = MvxAndroidSetup.EnsureInitialized(ApplicationContext);
			SetContentView(_resourceId);
			_setup.ContinueWith(_ => RunOnUiThread(TryStart));
		}

		protected override void OnResume()
		{
			base.OnResume();
			MvxAndroidCurrentTopActivity.Instance.Shown(this);
			_resumed = true;
			// After the subclass's OnResume: a splash that finishes there (closing its task) starts nothing.
			global::Android.App.Application.SynchronizationContext.Post(_ => TryStart(), null);
		}

		protected override void OnPause()
		{
			_resumed = false;
			base.OnPause();
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			MvxAndroidCurrentTopActivity.Instance.Destroyed(this);
		}

		private void TryStart()
		{
			if (!_resumed || _started || IsFinishing || _setup?.IsCompleted != true)
				return;
			_started = true;
			_setup.GetAwaiter().GetResult();
			var appStart = Mvx.IoCProvider.Resolve<IMvxAppStart>();
			if (appStart.IsStarted)
			{
				Finish();
				return;
			}
			Task.Run(() => appStart.StartAsync()).ContinueWith(t => Trace.TraceError("App start failed: " + t.Exception), TaskContinuationOptions.OnlyOnFaulted);
		}
	}

	/// <summary>Takes its view model from the intent's request (or loads one), maps the activity lifecycle onto it and binding-inflates its layouts.</summary>
	public abstract class MvxActivity : AppCompatActivity, IMvxBindingContextOwner, IMvxLayoutInflaterHolder
	{
		protected MvxActivity() => BindingContext = new MvxAndroidBindingContext(this, this);

		public IMvxBindingContext BindingContext { get; set; }

		public object DataContext
		{
			get => BindingContext.DataContext;
			set => BindingContext.DataContext = value;
		}

		public IMvxViewModel ViewModel
		{
			get => DataContext as IMvxViewModel;
			set => DataContext = value;
		}

		public LayoutInflater LayoutInflater => LayoutInflater.From(this);

		protected virtual Type ViewModelType => typeof(MvxNullViewModel);

		public override void SetContentView(int layoutResID)
			=> ((MvxAndroidBindingContext)BindingContext).Inflating(() => base.SetContentView(layoutResID));

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			MvxAndroidSetup.EnsureInitialized(ApplicationContext).GetAwaiter().GetResult();
			MvxAndroidCurrentTopActivity.Instance.Shown(this);
			ViewModel ??= Mvx.IoCProvider.Resolve<IMvxViewModelLoader>()
				.LoadViewModel(MvxAndroidViewPresenter.TakeRequest(Intent) ?? new MvxViewModelRequest(ViewModelType), null);
			ViewModel?.ViewCreated();
		}

		protected override void OnStart()
		{
			base.OnStart();
			MvxAndroidCurrentTopActivity.Instance.Shown(this);
			ViewModel?.ViewAppearing();
		}

		protected override void OnResume()
		{
			base.OnResume();
			MvxAndroidCurrentTopActivity.Instance.Shown(this);
			ViewModel?.ViewAppeared();
		}

		protected override void OnPause()
		{
			base.OnPause();
			ViewModel?.ViewDisappearing();
		}

		protected override void OnStop()
		{
			base.OnStop();
			ViewModel?.ViewDisappeared();
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			ViewModel?.ViewDestroy(IsFinishing);
			BindingContext.ClearAllBindings();
			MvxAndroidCurrentTopActivity.Instance.Destroyed(this);
		}
	}

	public abstract class MvxActivity<TViewModel> : MvxActivity where TViewModel : class, IMvxViewModel
	{
		public new TViewModel ViewModel
		{
			get => base.ViewModel as TViewModel;
			set => base.ViewModel = value;
		}

		protected override Type ViewModelType => typeof(TViewModel);
	}

	/// <summary>Runs on the device's UI thread; shows requests and presentation changes through the presenter there.</summary>
	public class MvxAndroidViewDispatcher : MvxMainThreadAsyncDispatcher, IMvxViewDispatcher
	{
		private readonly IMvxAndroidViewPresenter _presenter;

		public MvxAndroidViewDispatcher(IMvxAndroidViewPresenter presenter) => _presenter = presenter;

		public override bool IsOnMainThread => Stubs.Phone.IsUiThread;

		/// <summary>
		/// This stub ignores maskExceptions. MvvmCross's Android dispatcher uses that flag to
		/// decide whether exceptions thrown by the posted action are caught and logged.
		/// </summary>
		public override bool RequestMainThreadAction(Action action, bool maskExceptions = true)
		{
			Stubs.Phone.RunOnUi(action);
			return true;
		}

		public Task<bool> ShowViewModel(MvxViewModelRequest request) => OnMainThread(() => _presenter.Show(request));

		public Task<bool> ChangePresentation(MvxPresentationHint hint) => OnMainThread(() => _presenter.ChangePresentation(hint));

		private async Task<bool> OnMainThread(Func<Task<bool>> action)
		{
			Task<bool> result = null;
			await ExecuteOnMainThreadAsync(() => result = action(), false).ConfigureAwait(false);
			return await result.ConfigureAwait(false);
		}
	}
}
