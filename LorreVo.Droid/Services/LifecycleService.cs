/*
 * Registers itself for the application's activity callbacks when built, then keeps two pieces of
 * state: the currently resumed activity and a background flag that makes each event fire once per
 * transition.
 */
using System;
using Android.App;
using Android.OS;
using LorreVo.Core.Contracts.Services;

namespace LorreVo.Droid.Services
{
    /// <summary>
    /// Follows the app's activities: AppDeactivated is raised when an activity stops while none is
    /// resumed (the app went to the background), AppActivated when an activity resumes after that.
    /// </summary>
    public class LifecycleService : Java.Lang.Object, ILifecycleService, Application.IActivityLifecycleCallbacks
    {
        private Activity _resumedActivity;
        private bool _isInBackground;

        public event Action AppActivated;
        public event Action AppDeactivated;

        public LifecycleService()
        {
            ((Application)Application.Context).RegisterActivityLifecycleCallbacks(this);
        }

        public void OnActivityResumed(Activity activity)
        {
            _resumedActivity = activity;
            // The flag starts false, so the first activity to resume does not raise AppActivated.
            if (_isInBackground)
            {
                _isInBackground = false;
                AppActivated?.Invoke();
            }
        }

        public void OnActivityPaused(Activity activity)
        {
            // Pausing an activity other than the tracked one leaves the newer tracked activity in
            // place.
            if (_resumedActivity == activity)
                _resumedActivity = null;
        }

        public void OnActivityStopped(Activity activity)
        {
            // Switching from A to B runs A paused, B resumed, A stopped; B is tracked at the stop,
            // so nothing fires. Pressing home runs A paused, A stopped with none tracked, so
            // AppDeactivated fires.
            if (_resumedActivity == null && !_isInBackground)
            {
                _isInBackground = true;
                AppDeactivated?.Invoke();
            }
        }

        public void OnActivityCreated(Activity activity, Bundle savedInstanceState) { }
        public void OnActivityStarted(Activity activity) { }
        public void OnActivitySaveInstanceState(Activity activity, Bundle outState) { }
        public void OnActivityDestroyed(Activity activity) { }
    }
}
