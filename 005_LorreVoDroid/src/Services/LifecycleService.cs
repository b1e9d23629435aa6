using System;
using LorreVo.Core.Contracts.Services;

namespace LorreVo.Droid.Services
{
    /// <summary>
    /// Neither event is raised anywhere in this class.
    /// </summary>
    public class LifecycleService : ILifecycleService
    {
        public event Action AppActivated;
        public event Action AppDeactivated;
    }
}
