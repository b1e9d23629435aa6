using System.Globalization;
using Android.OS;
using LorreVo.Core.Contracts.Services;

namespace LorreVo.Droid.Services
{
    /// <summary>
    /// Class that provides information about the device being used.
    /// </summary>
    public class DeviceInformationService : IDeviceInformationService
    {
        /// <summary>
        /// Gets the device's default name based on manufacturer and model.
        /// </summary>
        /// <returns>The device's default name.</returns>
        public string GetDeviceDefaultName()
        {
            // Example: "Manufacturer, Model" joined with a comma and a space.
            return $"{Build.Manufacturer}, {Build.Model}";
        }

        /// <summary>
        /// Gets the device's language.
        /// </summary>
        /// <returns>Device's language.</returns>
        public string GetDeviceLanguage()
        {
            // Two-letter ISO 639-1 code of the current .NET culture.
            return CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
        }

        /// <summary>
        /// Gets the device's region.
        /// </summary>
        /// <returns>Device's region.</returns>
        public string GetDeviceRegion()
        {
            // Two-letter region code from the current .NET region.
            return RegionInfo.CurrentRegion.TwoLetterISORegionName;
        }
    }
}
