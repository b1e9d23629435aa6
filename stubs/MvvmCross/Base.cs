// Replacement of MvvmCross base services: main-thread dispatch and text serialization.
using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace MvvmCross.Base
{
	/// <summary>
	/// Only the Action overload is declared here, whereas the MvvmCross interface also takes a
	/// Func&lt;Task&gt;.
	/// </summary>
	public interface IMvxMainThreadAsyncDispatcher
	{
		bool IsOnMainThread { get; }
		Task ExecuteOnMainThreadAsync(Action action, bool maskExceptions = true);
	}

	/// <summary>A platform supplies IsOnMainThread and RequestMainThreadAction (queue on its UI thread).</summary>
	public abstract class MvxMainThreadAsyncDispatcher : IMvxMainThreadAsyncDispatcher
	{
		public abstract bool IsOnMainThread { get; }

		public abstract bool RequestMainThreadAction(Action action, bool maskExceptions = true);

		public Task ExecuteOnMainThreadAsync(Action action, bool maskExceptions = true)
		{
			var done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
			void Run()
			{
				try
				{
					action();
					done.SetResult(true);
				}
				catch (Exception e) when (maskExceptions)
				{
					Trace.TraceError("Exception on the main thread: " + e);
					done.SetResult(false);
				}
				catch (Exception e)
				{
					done.SetException(e);
				}
			}
			if (IsOnMainThread)
				Run();
			else
				RequestMainThreadAction(Run, maskExceptions);
			return done.Task;
		}
	}

	public interface IMvxTextSerializer
	{
		string SerializeObject(object toSerialise);
		T DeserializeObject<T>(string inputText);
	}

	internal static class MvxMainThread
	{
		/// <summary>Through the registered main-thread dispatcher, else at once.</summary>
		public static Task Run(Action action)
		{
			if (Mvx.IoCProvider.TryResolve<IMvxMainThreadAsyncDispatcher>(out var dispatcher) && dispatcher != null)
				return dispatcher.ExecuteOnMainThreadAsync(action);
			action();
			return Task.CompletedTask;
		}
	}
}
