// Replacement of the MvvmCross Android view presenter: an activity intent per view-model request.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Platforms.Android.Views;
using MvvmCross.Presenters.Attributes;
using MvvmCross.Presenters.Hints;
using MvvmCross.ViewModels;

namespace MvvmCross.Presenters.Attributes
{
	public abstract class MvxBasePresentationAttribute : Attribute
	{
		public Type ViewType { get; set; }
		public Type ViewModelType { get; set; }
	}
}

namespace MvvmCross.Platforms.Android.Presenters.Attributes
{
	public class MvxActivityPresentationAttribute : MvxBasePresentationAttribute
	{
	}

	public class MvxDialogFragmentPresentationAttribute : MvxBasePresentationAttribute
	{
	}
}

namespace MvvmCross.Platforms.Android.Presenters
{
	public interface IMvxAndroidViewPresenter
	{
		Task<bool> Show(MvxViewModelRequest request);
		Task<bool> ChangePresentation(MvxPresentationHint hint);
	}

	/// <summary>
	/// A request becomes an intent for the activity whose MvxActivity&lt;T&gt; shows its view model; the request itself
	/// (view-model instance, presentation values) waits in memory under an intent extra until that activity is created.
	/// </summary>
	public class MvxAndroidViewPresenter : IMvxAndroidViewPresenter
	{
		private const string RequestKey = "MvxViewModelRequestKey";
		private static readonly ConcurrentDictionary<string, MvxViewModelRequest> Requests = new ConcurrentDictionary<string, MvxViewModelRequest>();
		private static readonly ConcurrentDictionary<Type, Type> Views = new ConcurrentDictionary<Type, Type>();
		private readonly IEnumerable<Assembly> _viewAssemblies;

		public MvxAndroidViewPresenter(IEnumerable<Assembly> androidViewAssemblies) => _viewAssemblies = androidViewAssemblies;

		protected Activity CurrentActivity => MvxAndroidCurrentTopActivity.Instance.Activity;

		public virtual Task<bool> Show(MvxViewModelRequest request)
		{
			var view = ViewTypeFor(request.ViewModelType);
			// Every request is shown as an activity here, whereas the MvvmCross presenter picks an
			// activity, fragment or dialog from the view's presentation attribute.
			return ShowActivity(view, new MvxActivityPresentationAttribute { ViewType = view, ViewModelType = request.ViewModelType }, request);
		}

		protected virtual Task<bool> ShowActivity(Type view, MvxActivityPresentationAttribute attribute, MvxViewModelRequest request)
		{
			var intent = CreateIntentForRequest(request);
			if (view != null)
				intent.Component = view;
			ShowIntent(intent);
			return Task.FromResult(true);
		}

		/// <summary>
		/// Always throws in this stub, whereas the MvvmCross Android presenter shows dialog
		/// fragments.
		/// </summary>
		protected virtual Task<bool> ShowDialogFragment(Type view, MvxDialogFragmentPresentationAttribute attribute, MvxViewModelRequest request)
			=> throw new NotSupportedException("Dialog fragments are not supported");

		protected virtual Intent CreateIntentForRequest(MvxViewModelRequest request)
		{
			var key = Guid.NewGuid().ToString("N");
			Requests[key] = request;
			var intent = new Intent(Application.Context, ViewTypeFor(request.ViewModelType)).PutExtra(RequestKey, key);
			return CurrentActivity == null ? intent.AddFlags(ActivityFlags.NewTask) : intent;
		}

		/// <summary>Started from the top activity (else the application) on the UI thread.</summary>
		protected virtual void ShowIntent(Intent intent, Bundle bundle = null)
		{
			Context context = CurrentActivity ?? Application.Context;
			Stubs.Phone.RunOnUi(() => context.StartActivity(intent));
		}

		/// <summary>A close hint finishes the view model's activity when it is on top.</summary>
		public virtual Task<bool> ChangePresentation(MvxPresentationHint hint)
		{
			// Only a close hint for the top activity is acted on, and any other hint gives false,
			// whereas the MvvmCross presenter also handles other hints.
			if (hint is MvxClosePresentationHint close && CurrentActivity is MvxActivity activity && activity.ViewModel == close.ViewModelToClose && !activity.IsFinishing)
			{
				activity.Finish();
				return Task.FromResult(true);
			}
			return Task.FromResult(false);
		}

		/// <summary>The request an intent carries, taken out of the cache.</summary>
		internal static MvxViewModelRequest TakeRequest(Intent intent)
			=> intent?.GetStringExtra(RequestKey) is string key && Requests.TryRemove(key, out var request) ? request : null;

		private Type ViewTypeFor(Type viewModelType)
			=> Views.GetOrAdd(viewModelType, vm => MvxAssemblies.Types(_viewAssemblies).FirstOrDefault(t => !t.IsAbstract && !t.ContainsGenericParameters && Shows(t, vm))
				?? throw new InvalidOperationException("No activity shows " + vm.FullName));

		private static bool Shows(Type view, Type viewModelType)
		{
			for (var type = view.BaseType; type != null; type = type.BaseType)
				if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(MvxActivity<>))
					return type.GetGenericArguments()[0] == viewModelType;
			return false;
		}
	}
}
