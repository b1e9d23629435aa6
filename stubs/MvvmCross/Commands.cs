// Replacement of MvvmCross commands.
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using MvvmCross.Base;

namespace MvvmCross.Commands
{
	public interface IMvxCommand : ICommand
	{
		void Execute();
		void RaiseCanExecuteChanged();
	}

	public interface IMvxCommand<T> : IMvxCommand
	{
		void Execute(T parameter);
	}

	/// <summary>
	/// There is no Cancel or IsRunning here, both of which the MvvmCross async command offers.
	/// </summary>
	public interface IMvxAsyncCommand : IMvxCommand
	{
		Task ExecuteAsync(object parameter = null);
	}

	public interface IMvxAsyncCommand<T> : IMvxCommand<T>
	{
		Task ExecuteAsync(T parameter);
	}

	/// <summary>CanExecuteChanged is raised on the main thread; a parameter object is taken as T (null as default).</summary>
	public abstract class MvxCommandBase
	{
		private readonly Func<object, bool> _canExecute;

		protected MvxCommandBase(Func<object, bool> canExecute) => _canExecute = canExecute;

		public event EventHandler CanExecuteChanged;

		public void RaiseCanExecuteChanged() => MvxMainThread.Run(() => CanExecuteChanged?.Invoke(this, EventArgs.Empty));

		public virtual bool CanExecute(object parameter) => _canExecute?.Invoke(parameter) ?? true;

		protected static T As<T>(object parameter) => parameter == null ? default : (T)parameter;
	}

	public class MvxCommand : MvxCommandBase, IMvxCommand
	{
		private readonly Action _execute;

		public MvxCommand(Action execute, Func<bool> canExecute = null)
			: base(canExecute == null ? null : _ => canExecute()) => _execute = execute;

		public void Execute(object parameter)
		{
			if (CanExecute(parameter))
				_execute();
		}

		public void Execute() => Execute(null);
	}

	public class MvxCommand<T> : MvxCommandBase, IMvxCommand<T>
	{
		private readonly Action<T> _execute;

		public MvxCommand(Action<T> execute, Func<T, bool> canExecute = null)
			: base(canExecute == null ? null : p => canExecute(As<T>(p))) => _execute = execute;

		public void Execute(object parameter)
		{
			if (CanExecute(parameter))
				_execute(As<T>(parameter));
		}

		public void Execute(T parameter) => Execute((object)parameter);
		public void Execute() => Execute(null);
	}

	/// <summary>One execution at a time unless concurrency is allowed (CanExecute is false meanwhile); Execute is fire-and-forget.</summary>
	public abstract class MvxAsyncCommandBase : MvxCommandBase
	{
		private readonly Func<object, Task> _execute;
		private readonly bool _allowConcurrentExecutions;
		private int _running;

		protected MvxAsyncCommandBase(Func<object, Task> execute, Func<object, bool> canExecute, bool allowConcurrentExecutions)
			: base(canExecute)
		{
			_execute = execute;
			_allowConcurrentExecutions = allowConcurrentExecutions;
		}

		public override bool CanExecute(object parameter) => (_allowConcurrentExecutions || Volatile.Read(ref _running) == 0) && base.CanExecute(parameter);

		public async Task ExecuteAsync(object parameter = null)
		{
			if (!CanExecute(parameter))
				return;
			Interlocked.Increment(ref _running);
			RaiseCanExecuteChanged();
			try
			{
				await _execute(parameter).ConfigureAwait(false);
			}
			finally
			{
				Interlocked.Decrement(ref _running);
				RaiseCanExecuteChanged();
			}
		}

		public async void Execute(object parameter) => await ExecuteAsync(parameter).ConfigureAwait(false);
	}

	public class MvxAsyncCommand : MvxAsyncCommandBase, IMvxAsyncCommand
	{
		public MvxAsyncCommand(Func<Task> execute, Func<bool> canExecute = null, bool allowConcurrentExecutions = false)
			: base(_ => execute(), canExecute == null ? null : _ => canExecute(), allowConcurrentExecutions) { }

		public void Execute() => Execute(null);
	}

	public class MvxAsyncCommand<T> : MvxAsyncCommandBase, IMvxAsyncCommand<T>
	{
		public MvxAsyncCommand(Func<T, Task> execute, Func<T, bool> canExecute = null, bool allowConcurrentExecutions = false)
			: base(p => execute(As<T>(p)), canExecute == null ? null : p => canExecute(As<T>(p)), allowConcurrentExecutions) { }

		public Task ExecuteAsync(T parameter) => base.ExecuteAsync(parameter);
		public void Execute(T parameter) => base.Execute(parameter);
		public void Execute() => base.Execute(null);
	}
}
