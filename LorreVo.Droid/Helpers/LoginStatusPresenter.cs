/*
 * Drives login progress feedback on a Lottie animation by restricting it to frame ranges from
 * Constants: Start plays the loop range, and ShowSuccess and ShowFail each play one range and
 * return a task that completes when it has ended. A result requested while the view is still
 * animating is queued with its own TaskCompletionSource. OnAnimationEnd, which the presenter
 * receives as its own listener, releases the finished range's waiter and then plays the oldest
 * queued request.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.Views;
using Com.Airbnb.Lottie;
using Java.Lang;
using LorreVo.Core.Contracts.Helpers;
using LorreVo.Core.Contracts.Other;
using LorreVo.Core.Helpers;

namespace LorreVo.Droid.Helpers
{
    public class LoginStatusPresenter : Object, ILoginStatusPresenter, Android.Animation.Animator.IAnimatorListener
    {
        private class StateQueueItem
        {
            public StateQueueItem(int start, int end, TaskCompletionSource<bool> tcs)
            {
                StartKey = start;
                EndKey = end;
                TaskCompletionSource = tcs;
            }

            public int StartKey { get; set; }
            public int EndKey { get; set; }
            public TaskCompletionSource<bool> TaskCompletionSource { get; set; }
        }

        private System.Action _onFinishSequence;
        private Android.Widget.Button _loginButton;
        private readonly LottieAnimationView _animationView;

        /// <summary>
        /// Tolerance for the float frame check in OnAnimationEnd: a MinFrame of 0.05 counts as
        /// frame 0, one of 0.2 does not.
        /// </summary>
        private const float _frameComparisonPrecision = 0.1f;

        public bool IsAnimating => _animationView.IsAnimating;

        private readonly List<StateQueueItem> _statesQueue = new List<StateQueueItem>();

        public LoginStatusPresenter(LottieAnimationView animationView, Android.Widget.Button loginButton)
        {
            _loginButton = loginButton;
            _animationView = animationView;
            _animationView.AddAnimatorListener(this);
        }

        public void OnAnimationCancel(Android.Animation.Animator animation)
        {
        }

        public async void OnAnimationEnd(Android.Animation.Animator animation)
        {
            _onFinishSequence?.Invoke();

            // The finish callback runs first, so the range that just ended resets the progress and
            // releases its waiter before any queued range is started.
            var queuedStateShown = await ShowOldestQueuedState().ConfigureAwait(false);

            if (!queuedStateShown && System.Math.Abs(_animationView.MinFrame - 0f) < _frameComparisonPrecision)
            {
                _animationView.Progress = 0;
                _loginButton.Visibility = ViewStates.Visible;
            }
        }

        private async Task<bool> ShowOldestQueuedState()
        {
            if (_statesQueue.Count > 0)
            {
                // Pausing first leaves the view not animating, so the ShowState call below plays
                // the item instead of queuing it again; its TaskCompletionSource is completed only
                // after that range has itself ended.
                _animationView.PauseAnimation();

                var item = _statesQueue.First();
                _statesQueue.RemoveAt(0);

                await ShowState(item.StartKey, item.EndKey).ConfigureAwait(false);

                item.TaskCompletionSource.SetResult(true);

                return true;
            }

            return false;
        }

        public void OnAnimationRepeat(Android.Animation.Animator animation)
        {
        }

        public void OnAnimationStart(Android.Animation.Animator animation)
        {
        }

        private Task ShowState(int start, int end)
        {
            if (_animationView.IsAnimating)
            {
                var tcs = new TaskCompletionSource<bool>();
                _statesQueue.Add(new StateQueueItem(start, end, tcs));

                return tcs.Task;
            }

            var eventWaitHandle = new AutoResetEvent(false);

            try
            {
                _animationView.SetMinAndMaxFrame(start, end);
                _animationView.PauseAnimation();
                _animationView.Frame = start;
                _animationView.PlayAnimation();

                // Set once the range is playing and invoked by OnAnimationEnd; it clears itself
                // first so it runs only once, then Stop resets the progress to 0 and setting the
                // handle lets the returned task complete.
                _onFinishSequence = () =>
                {
                    _onFinishSequence = null;

                    Stop();

                    eventWaitHandle.Set();
                };
            }
            catch
            {
                // If configuring the view throws, the handle is set at once so the caller's task
                // still completes rather than waiting forever.
                eventWaitHandle.Set();
            }

            // The handle is released once the state has been shown.
            return eventWaitHandle.WaitOneAsync().ContinueWith(_ => eventWaitHandle.Dispose());
        }

        public Task ShowFail()
        {
            return ShowState(Constants.ProgressBarAnimationErrorStartFrame, Constants.ProgressBarAnimationErrorEndFrame);
        }

        public Task ShowSuccess()
        {
            return ShowState(Constants.ProgressBarAnimationOkStartFrame, Constants.ProgressBarAnimationOkEndFrame);
        }

        public Task Start()
        {
            // Stop is called first so the loop begins from a paused view with progress reset.
            Stop();

            _animationView.SetMinAndMaxFrame(Constants.ProgressBarAnimationLoopStartFrame, Constants.ProgressBarAnimationLoopEndFrame);

            _animationView.PlayAnimation();

            return Task.CompletedTask;
        }

        public Task Stop()
        {
            if (_animationView.IsAnimating)
            {
                _animationView.PauseAnimation();
            }

            _animationView.Progress = 0;

            return Task.CompletedTask;
        }
    }
}
