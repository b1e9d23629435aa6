/*
 * Holds the names of the request headers that describe a mobile client, along with the known
 * values for two of them. The Is-Mobile-Device header takes a phone or tablet value, and the
 * OS-type header takes an Android or iOS value.
 */
namespace WelvaTroCommon.Model.Analytics
{
    public class Constants
    {
        #region WelvaTro2 Server Headers for Mobile
        public const string IsMobileDeviceHeader = "Is-Mobile-Device";
        public const string IsMobileDeviceHeaderPhoneValue = "Phone";
        public const string IsMobileDeviceHeaderTabletValue = "Tablet";

        public const string MobileDeviceOsTypeHeader = "Mobile-Device-Os-Type";
        public const string MobileDeviceOsTypeAndroidValue = "Android";
        public const string MobileDeviceOsTypeIOSValue = "iOS";

        /// <summary>
        /// The version and device-name headers have no value constants beside them, so their
        /// contents are free-form.
        /// </summary>
        public const string MobileApplicationVersionHeader = "Mobile-Application-Version";
        public const string MobileDeviceNameHeader = "Mobile-Device-Name";
        #endregion
    }
}
