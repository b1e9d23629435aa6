/*
 * Lets code reach an activity and learn each time it resumes.
 */
using System;
using Android.App;

namespace LorreVo.Droid.Views
{
    public interface IBaseActivity
    {
        event Action Resumed;

        Activity Activity { get; }
    }
}
