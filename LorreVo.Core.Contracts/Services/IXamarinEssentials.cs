/*
 * Device services behind an interface: string and bool preferences with caller-given defaults,
 * removal of preferences, and OS, idiom, platform and app-version queries. It also covers async
 * secure storage with removal of one key or all keys.
 */
using System.Threading.Tasks;

namespace LorreVo.Core.Contracts.Services
{
	public interface IXamarinEssentials
	{
		string PreferencesGet(string key, string defaultValue);
		void PreferencesSet(string key, string value);
		bool PreferencesGet(string key, bool defaultValue);
		void PreferencesSet(string key, bool value);
		void PreferencesRemove(string key);
		string GetOSVersion();
		string GetDeviceIdiom();
		string GetDevicePlatform();
		string GetCurrentAppVersion();

		Task<string> SecureStorageGetAsync(string key);
		Task SecureStorageSetAsync(string key, string value);
		void SecureStorageRemoveAll();
		bool SecureStorageRemove(string key);
	}
}
