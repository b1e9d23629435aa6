// Replacement of MvvmCross navigation, view dispatcher and presentation hints.
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.Base;
using MvvmCross.Core;
using MvvmCross.Presenters.Hints;
using MvvmCross.ViewModels;
using MvvmCross.Views;

namespace MvvmCross.Navigation.EventArguments
{
	public interface IMvxNavigateEventArgs
	{
	}
}

namespace MvvmCross.Presenters.Hints
{
	public abstract class MvxPresentationHint
	{
	}

	public class MvxClosePresentationHint : MvxPresentationHint
	{
		public MvxClosePresentationHint(IMvxViewModel viewModelToClose) => ViewModelToClose = viewModelToClose;

		public IMvxViewModel ViewModelToClose { get; }
	}
}

namespace MvvmCross.Views
{
	/// <summary>Shows a request's view (an instance request carries the view model) and closes views on a close hint.</summary>
	public interface IMvxViewDispatcher : IMvxMainThreadAsyncDispatcher
	{
		Task<bool> ShowViewModel(MvxViewModelRequest request);
		Task<bool> ChangePresentation(MvxPresentationHint hint);
	}
}

namespace MvvmCross.Navigation
{
	public interface IMvxNavigationCache
	{
	}

	public interface IMvxNavigationService
	{
		Task<bool> Navigate<TViewModel>(IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
			where TViewModel : IMvxViewModel;
		Task<bool> Navigate<TViewModel, TParameter>(TParameter param, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
			where TViewModel : IMvxViewModel<TParameter>;
		Task<TResult> Navigate<TViewModel, TParameter, TResult>(TParameter param, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
			where TViewModel : IMvxViewModel<TParameter, TResult>;
		Task<bool> Close(IMvxViewModel viewModel, CancellationToken cancellationToken = default);
		Task<bool> Close<TResult>(IMvxViewModelResult<TResult> viewModel, TResult result, CancellationToken cancellationToken = default);
	}

	public class MvxNavigationService : IMvxNavigationService
	{
		public MvxNavigationService(IMvxNavigationCache navigationCache, IMvxViewModelLoader viewModelLoader) => ViewModelLoader = viewModelLoader;

		protected IMvxViewModelLoader ViewModelLoader { get; }

		protected virtual IMvxViewDispatcher ViewDispatcher => Mvx.IoCProvider.Resolve<IMvxViewDispatcher>();

		private static MvxViewModelInstanceRequest NewRequest<TViewModel>(IMvxBundle presentationBundle)
			=> new MvxViewModelInstanceRequest(typeof(TViewModel)) { PresentationValues = presentationBundle.SafeGetData() };

		public virtual Task<bool> Navigate<TViewModel>(IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
			where TViewModel : IMvxViewModel
		{
			var request = NewRequest<TViewModel>(presentationBundle);
			request.ViewModelInstance = ViewModelLoader.LoadViewModel(request, null);
			return Navigate(request, request.ViewModelInstance, presentationBundle, cancellationToken);
		}

		public virtual Task<bool> Navigate<TViewModel, TParameter>(TParameter param, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
			where TViewModel : IMvxViewModel<TParameter>
		{
			var request = NewRequest<TViewModel>(presentationBundle);
			request.ViewModelInstance = ViewModelLoader.LoadViewModel(request, param, null);
			return Navigate(request, request.ViewModelInstance, presentationBundle, cancellationToken);
		}

		/// <summary>The closing result, or default when the view goes away or the token is cancelled.</summary>
		public virtual async Task<TResult> Navigate<TViewModel, TParameter, TResult>(TParameter param, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
			where TViewModel : IMvxViewModel<TParameter, TResult>
		{
			var request = NewRequest<TViewModel>(presentationBundle);
			var viewModel = (IMvxViewModel<TParameter, TResult>)ViewModelLoader.LoadViewModel(request, param, null);
			request.ViewModelInstance = viewModel;
			var result = viewModel.CloseCompletionSource = new TaskCompletionSource<TResult>(TaskCreationOptions.RunContinuationsAsynchronously);
			using (cancellationToken.Register(() => _ = Close(viewModel, default(TResult))))
			{
				if (!await Navigate(request, viewModel, presentationBundle, cancellationToken).ConfigureAwait(false))
					return default;
				return await result.Task.ConfigureAwait(false);
			}
		}

		/// <summary>Shows this request object through the view dispatcher, then awaits InitializeTask.</summary>
		protected virtual async Task<bool> Navigate(MvxViewModelRequest request, IMvxViewModel viewModel, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
		{
			// Unlike MvvmCross, no WillNavigate or DidNavigate event is raised around the show, so
			// only the token can stop a navigation here.
			if (cancellationToken.IsCancellationRequested)
				return false;
			await ViewDispatcher.ShowViewModel(request).ConfigureAwait(false);
			if (viewModel.InitializeTask != null)
				await viewModel.InitializeTask.ConfigureAwait(false);
			return true;
		}

		/// <summary>
		/// No WillClose or DidClose event is raised here, unlike MvvmCross.
		/// </summary>
		public virtual async Task<bool> Close(IMvxViewModel viewModel, CancellationToken cancellationToken = default)
			=> await ViewDispatcher.ChangePresentation(new MvxClosePresentationHint(viewModel)).ConfigureAwait(false);

		public virtual Task<bool> Close<TResult>(IMvxViewModelResult<TResult> viewModel, TResult result, CancellationToken cancellationToken = default)
		{
			viewModel.CloseCompletionSource?.TrySetResult(result);
			return Close(viewModel, cancellationToken);
		}
	}
}
