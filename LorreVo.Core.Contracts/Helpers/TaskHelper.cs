/*
 * Extension methods that turn a wait on a WaitHandle into a Task. One registers a thread-pool wait
 * that completes on the signal. The other polls until the handle is signalled or cancellation is
 * requested.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace LorreVo.Core.Contracts.Helpers
{
	public static class TaskHelper
	{
		public static Task WaitOneAsync(this WaitHandle waitHandle)
		{
			if (waitHandle == null)
			{
				throw new ArgumentNullException("waitHandle");
			}

			var tcs = new TaskCompletionSource<bool>();
			// An infinite timeout waits indefinitely, and executeOnlyOnce makes the callback fire a
			// single time.
			var rwh = ThreadPool.RegisterWaitForSingleObject(waitHandle,
				delegate { tcs.TrySetResult(true); }, null, Timeout.Infinite, true);
			var t = tcs.Task;
			// Unregistering after the task completes releases the thread-pool registration.
			t.ContinueWith(antecedent => rwh.Unregister(null));
			return t;
		}
		
		public static Task WaitOneAsync(this WaitHandle waitHandle, CancellationToken cancellationToken)
		{
			if (waitHandle == null)
			{
				throw new ArgumentNullException("waitHandle");
			}

			return Task.Run(async () =>
			{
				// Each pass waits 1 ms, then delays 10 ms; after cancellation the loop breaks and
				// the task still completes normally.
				while (!waitHandle.WaitOne(1))
				{
					if (cancellationToken.IsCancellationRequested)
					{
						break;
					}
					await Task.Delay(10).ConfigureAwait(false);
				}
			});
		}
	}
}
