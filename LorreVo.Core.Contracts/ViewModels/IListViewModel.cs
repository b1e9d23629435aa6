using System;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using LorreVo.Core.Contracts.Other;

namespace LorreVo.Core.Contracts.ViewModels
{
	public interface IListViewModel<T>
	{
		/// <summary>
		/// FullList holds every loaded item, while List is the observable collection bound to the
		/// view.
		/// </summary>
		T[] FullList { get; }
		IListRefreshPresenter ListRefreshPresenter { get; set; }
		string EmptyListMessage { get; set; }
		Action<string> SearchAction { get; set; }
		Func<T, Task> ElementTappedAction { get; set; }
		Task LoadListTask { get; }
		string ErrorMessage { get; set; }

		IMvxCommand RefreshTappedCommand { get; }
		IMvxCommand RefreshGestureCommand { get; }
		IMvxAsyncCommand<T> ElementTappedCommand { get; }
		MvxObservableCollection<T> List { get; set; }
		string SearchQuery { get; set; }

		/// <summary>
		/// Loads only when no list exists yet; forceRefresh is handed on to that load.
		/// CancelListLoading stops a running load.
		/// </summary>
		void LoadListIfNull(bool forceRefresh = false);
		void CancelListLoading();
		Task LoadList(bool forceRefresh, CancellationToken cancellationToken);
		void Search(string query);
	}
}
