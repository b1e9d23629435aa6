/*
 * Holds mobile device details as plain strings: the operating system, device type, region,
 * language and application version.
 */
namespace WelvaTroCommon.Model.DataViews
{
    public class DeviceInfo
    {
        public string MobileDeviceOs { get; set; }
        public string MobileDeviceType { get; set; }
        public string MobileDeviceRegion { get; set; }
        public string MobileDeviceLanguage { get; set; }
        public string ApplicationVersion { get; set; }
    }
}
