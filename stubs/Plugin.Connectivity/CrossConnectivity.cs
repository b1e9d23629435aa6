// Stand-in for Plugin.Connectivity: the device's network state (Stubs.Phone.NetworkOn).
using Plugin.Connectivity.Abstractions;

namespace Plugin.Connectivity.Abstractions
{
	public interface IConnectivity
	{
		bool IsConnected { get; }
	}
}

namespace Plugin.Connectivity
{
	public static class CrossConnectivity
	{
		/// <summary>
		/// Fixed true here; the plugin reports false where unsupported.
		/// </summary>
		public static bool IsSupported => true;

		public static IConnectivity Current { get; } = new PhoneConnectivity();

		class PhoneConnectivity : IConnectivity
		{
			public bool IsConnected => Stubs.Phone.NetworkOn;
		}
	}
}
