// Replacement of MvvmCross commands (MvvmCross is not served here).
using System.Windows.Input;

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

	public interface IMvxAsyncCommand<T> : IMvxCommand<T>
	{
	}
}
