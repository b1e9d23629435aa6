/*
 * Wraps a running task together with the CancellationTokenSource that controls it. Callers can
 * poll completion, request cancellation, attach a continuation and wait for the end. Dispose
 * blocks until the task finishes and WaitForEnd awaits it; both log any failure instead of
 * rethrowing it.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using LoggingServices;
using MvvmCross;

namespace LorreVo.Core.Helpers
{
    public class TaskHandler : IDisposable
    {
        /// <summary>
        /// Resolved when the class is first used, so ILogManager must be registered in the
        /// MvvmCross container beforehand.
        /// </summary>
        private static readonly ILogContext Logger = Mvx.IoCProvider.Resolve<ILogManager>().CreateContext(typeof(TaskHandler));

        private readonly ConfiguredTaskAwaitable _task;
        private readonly CancellationTokenSource _cancellationTokenSource;

        public TaskHandler(Task task, CancellationTokenSource cancellationTokenSource, bool continueOnCapturedContext = false)
        {
            // With continueOnCapturedContext false, continuations from WaitForEnd and ContinueWith
            // do not return to the caller's synchronization context.
            _task = task.ConfigureAwait(continueOnCapturedContext);
            _cancellationTokenSource = cancellationTokenSource;
        }

        public bool IsCompleted => _task.GetAwaiter().IsCompleted;

        public void Cancel()
        {
            // Only signals the token; the task ends early only if its own code observes that
            // token.
            _cancellationTokenSource.Cancel();
        }

        public void Dispose()
        {
            try
            {
                // Blocks the calling thread until the task finishes.
                _task.GetAwaiter().GetResult();
            }
            catch (NullReferenceException ex)
            {
                Logger.HandledException(ex);
            }
            catch (TaskCanceledException ex)
            {
                Logger.HandledException(ex);
            }
            catch (Exception ex)
            {
                Logger.HandledException(ex);
            }
            finally
            {
                GC.SuppressFinalize(this);
            }
        }

        public async Task WaitForEnd()
        {
            try
            {
                await _task;
            }
            catch (Exception e)
            {
                Logger.HandledException(e);
            }
        }

        public void ContinueWith(Action action)
        {
            _task.GetAwaiter().OnCompleted(action);
        }
    }
}
