/*
 * An MvvmCross presenter that logs dialog fragment requests and handles two special navigation
 * cases before falling back to the default behavior. A request carrying a navigation stack
 * rebuilds that stack as a fresh task: the first view model is launched with the old task cleared,
 * and each later one is pushed on top of it. A request marked as root in its presentation values
 * is launched in a new, cleared task. Any other request, including a stack request that is not
 * marked as root after its stack is rebuilt, goes through the base Show.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using Android.Content;
using LoggingServices;
using MvvmCross.Platforms.Android.Presenters;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.ViewModels;
using LorreVo.Core.Helpers;
using LorreVo.Core.Models;

namespace LorreVo.Droid.Presenters
{
	public class HistoryViewPresenter : MvxAndroidViewPresenter
	{
		private static readonly ILogContext LogContext = LogHelper.CreateContext(typeof(HistoryViewPresenter));

		public HistoryViewPresenter(IEnumerable<Assembly> androidViewAssemblies) : base(androidViewAssemblies)
		{

		}

        protected override System.Threading.Tasks.Task<bool> ShowDialogFragment(Type view, MvxDialogFragmentPresentationAttribute attribute, MvxViewModelRequest request)
        {
			LogContext.Trace(new Log($"[ShowDialogFragment] with type: {view}, attribute: {attribute}, and request: {request?.ViewModelType}"));
			return base.ShowDialogFragment(view, attribute, request);
		}

		public override async Task<bool> Show(MvxViewModelRequest request)
		{
			//-------------------------------------------------------------------------------
			//This is check for notification navigation. ViewModelInstanceWithNavigationStackRequest is used
			//This create new backstack on new request, if backstack already exists, always use clear task for new request
			//Also set task to clear old backstack
			//-------------------------------------------------------------------------------
			if (request is ViewModelInstanceWithNavigationStackRequest historyRequest && historyRequest.NavigationStack.Count > 0)
			{
				var firstViewModel = historyRequest.NavigationStack[0];
				var firstIntent = CreateIntentForRequest(firstViewModel);
				// NewTask with ClearTask discards any existing back stack before the first screen
				// starts.
				firstIntent.SetFlags(ActivityFlags.NewTask | ActivityFlags.ClearTask);
				ShowIntent(firstIntent);

				// A short pause after launching the first screen, before the remaining screens are
				// pushed.
				await Task.Delay(10).ConfigureAwait(false);

				for (int i = 1; i < historyRequest.NavigationStack.Count; i++)
				{
					// The view type is found by naming rule, FooViewModel to FooView in
					// LorreVo.Droid.Views.
					var baseViewName = (historyRequest.NavigationStack[i].ViewModelType.Name).Replace("ViewModel", "View");
					// Type.GetType with a namespace-qualified name looks only in the calling
					// assembly and mscorlib, and returns null when no type matches.
					var view = Type.GetType("LorreVo.Droid.Views." + baseViewName);
					await ShowActivity(view, new MvxActivityPresentationAttribute { ViewModelType = historyRequest.NavigationStack[i].ViewModelType }, historyRequest.NavigationStack[i]).ConfigureAwait(false);
				}
			}

			// The flag value is compared without regard to case, so "True" also counts.
			if (request.PresentationValues != null && request.PresentationValues.TryGetValue(Constants.IsRootView, out var isRootString) 
			    && isRootString.ToLowerInvariant() == "true")
			{
				var intent = CreateIntentForRequest(request);
				intent.SetFlags(ActivityFlags.NewTask | ActivityFlags.ClearTask);
				ShowIntent(intent);
				return true;
			}

			// Runs for every request not marked as root, so a stack request also shows its own
			// view model on top of the rebuilt stack.
			return await base.Show(request);
		}
	}
}
