/*
 * Treats the connection as available when the connectivity plugin is unsupported; otherwise
 * reports the plugin's current connection state.
 */
using LorreVo.Core.Contracts.Services;
using Plugin.Connectivity;

namespace LorreVo.Core.Services
{
    public class ConnectivityService :
        IConnectivityService
    {
        public bool IsInternetConnectionAvailable
        {
            get { return !CrossConnectivity.IsSupported || (CrossConnectivity.IsSupported && CrossConnectivity.Current.IsConnected); }
        }
    }
}
