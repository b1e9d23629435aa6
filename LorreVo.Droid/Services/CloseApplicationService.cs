/*
 * Ends the app at once by killing its own process through the Android process API.
 */
using Android.OS;
using LorreVo.Core.Contracts.Services;

namespace LorreVo.Droid.Services
{
    public class CloseApplicationService : ICloseApplicationService
    {
        public void CloseApplication()
        {
            Process.KillProcess(Process.MyPid());
        }
    }
}
