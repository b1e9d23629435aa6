// Replacement of MvvmCross view-model types.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using MvvmCross.Base;

namespace MvvmCross.ViewModels
{
	public abstract class MvxNotifyPropertyChanged : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>When set, PropertyChanged goes through the registered main-thread dispatcher.</summary>
		public bool ShouldAlwaysRaiseInpcOnUserInterfaceThread { get; set; } = true;

		protected bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
		{
			if (EqualityComparer<T>.Default.Equals(storage, value))
				return false;
			storage = value;
			RaisePropertyChanged(propertyName);
			return true;
		}

		public Task RaisePropertyChanged<T>(Expression<Func<T>> property)
		{
			var body = property.Body is UnaryExpression u ? u.Operand : property.Body;
			return RaisePropertyChanged(((MemberExpression)body).Member.Name);
		}

		public Task RaisePropertyChanged([CallerMemberName] string whichProperty = "")
			=> RaisePropertyChanged(new PropertyChangedEventArgs(whichProperty));

		public virtual Task RaisePropertyChanged(PropertyChangedEventArgs changedArgs)
		{
			void Raise() => PropertyChanged?.Invoke(this, changedArgs);
			if (ShouldAlwaysRaiseInpcOnUserInterfaceThread)
				return MvxMainThread.Run(Raise);
			Raise();
			return Task.CompletedTask;
		}
	}

	/// <summary>The view calls ViewCreated..ViewDestroy; the loader calls Prepare and Initialize.</summary>
	public interface IMvxViewModel : INotifyPropertyChanged
	{
		void ViewCreated();
		void ViewAppearing();
		void ViewAppeared();
		void ViewDisappearing();
		void ViewDisappeared();
		void ViewDestroy(bool viewFinishing = true);
		void Prepare();
		Task Initialize();
		/// <summary>
		/// A plain Task in this stub; in MvvmCross this is an MvxNotifyTask that wraps Initialize.
		/// </summary>
		Task InitializeTask { get; set; }
	}

	public interface IMvxViewModel<TParameter> : IMvxViewModel
	{
		void Prepare(TParameter parameter);
	}

	public interface IMvxViewModelResult<TResult> : IMvxViewModel
	{
		TaskCompletionSource<TResult> CloseCompletionSource { get; set; }
	}

	public interface IMvxViewModel<TParameter, TResult> : IMvxViewModel<TParameter>, IMvxViewModelResult<TResult>
	{
	}

	public abstract class MvxViewModel : MvxNotifyPropertyChanged, IMvxViewModel
	{
		public virtual void ViewCreated() { }
		public virtual void ViewAppearing() { }
		public virtual void ViewAppeared() { }
		public virtual void ViewDisappearing() { }
		public virtual void ViewDisappeared() { }
		public virtual void ViewDestroy(bool viewFinishing = true) { }
		public virtual void Prepare() { }
		public virtual Task Initialize() => Task.CompletedTask;
		public Task InitializeTask { get; set; }
	}

	public abstract class MvxViewModel<TParameter> : MvxViewModel, IMvxViewModel<TParameter>
	{
		public abstract void Prepare(TParameter parameter);
	}

	public abstract class MvxViewModel<TParameter, TResult> : MvxViewModel<TParameter>, IMvxViewModel<TParameter, TResult>
	{
		public TaskCompletionSource<TResult> CloseCompletionSource { get; set; }

		/// <summary>A view finishing without a result gives the caller default(TResult).</summary>
		public override void ViewDestroy(bool viewFinishing = true)
		{
			// The stub completes the caller with default(TResult); MvvmCross cancels the
			// completion source here instead.
			if (viewFinishing)
				CloseCompletionSource?.TrySetResult(default);
			base.ViewDestroy(viewFinishing);
		}
	}

	public class MvxNullViewModel : MvxViewModel
	{
	}

	public class MvxObservableCollection<T> : ObservableCollection<T>
	{
		public MvxObservableCollection() { }
		public MvxObservableCollection(IEnumerable<T> items) : base(items) { }
	}
}
