/*
 * Exposes Xamarin.Essentials preferences, secure storage and device details through an injectable
 * interface. WebRequestService reads the idiom, platform, OS version and app version strings on
 * every request and sends them as request headers.
 */
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin;
using Xamarin.Essentials;

namespace LorreVo.Core.Services
{
    /// <summary>
    /// Thin wrapper over Xamarin.Essentials so services can work with an interface instead of the
    /// static APIs.
    /// </summary>
    public class XamarinEssentials : Contracts.Services.IXamarinEssentials
    {
        /// <summary>
        /// Preferences.Get returns defaultValue when the key has never been set.
        /// </summary>
        public string PreferencesGet(string key, string defaultValue)
        {
            return Preferences.Get(key, defaultValue);
        }

        public string GetDeviceIdiom()
        {
            // Every idiom other than Tablet, including desktop or unknown, is reported as "Phone".
            var isTablet = Xamarin.Essentials.DeviceInfo.Idiom == DeviceIdiom.Tablet;

            return isTablet ? "Tablet" : "Phone";
        }

        public string GetDevicePlatform()
        {
            // Every platform other than iOS is reported as "Android".
            var isIos = Xamarin.Essentials.DeviceInfo.Platform == DevicePlatform.iOS;

            return isIos ? "iOS" : "Android";
        }

        /// <summary>
        /// WebRequestService joins this to the platform name with a space for the
        /// Mobile-Device-Os-Type header.
        /// </summary>
        public string GetOSVersion()
        {
            return Xamarin.Essentials.DeviceInfo.VersionString;
        }

        /// <summary>
        /// This overload is picked by the bool type of defaultValue; it reads keys stored with
        /// PreferencesSet(string, bool).
        /// </summary>
        public bool PreferencesGet(string key, bool defaultValue)
        {
            return Preferences.Get(key, defaultValue);
        }

        public void PreferencesRemove(string key)
        {
            Preferences.Remove(key);
        }

        public void PreferencesSet(string key, string value)
        {
            Preferences.Set(key, value);
        }

        public void PreferencesSet(string key, bool value)
        {
            Preferences.Set(key, value);
        }

        /// <summary>
        /// SecureStorage.GetAsync yields null when no value is stored under the key.
        /// </summary>
        public Task<string> SecureStorageGetAsync(string key)
        {
            return SecureStorage.GetAsync(key);
        }

        public bool SecureStorageRemove(string key)
        {
            return SecureStorage.Remove(key);
        }

        /// <summary>
        /// Clears every secure storage entry, not just one key.
        /// </summary>
        public void SecureStorageRemoveAll()
        {
            SecureStorage.RemoveAll();
        }

        public Task SecureStorageSetAsync(string key, string value)
        {
            return SecureStorage.SetAsync(key, value);
        }

        public string GetCurrentAppVersion()
        {
            return AppInfo.VersionString;
        }
    }
}
