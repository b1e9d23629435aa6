/*
 * Carries a contact message together with the sender's device details and browser type.
 */
namespace WelvaTroCommon.Model.DataViews
{
    public class ContactView
    {
        public string Message { get; set; }
        public DeviceInfo DeviceInfo { get; set; }
        public string WebBrowserType { get; set; }

    }
}
