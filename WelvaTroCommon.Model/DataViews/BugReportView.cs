/*
 * Carries a bug report made up of the affected page, a message, device details and the browser
 * type.
 */
namespace WelvaTroCommon.Model.DataViews
{
    public class BugReportView
    {
        /// <summary>
        /// Only PageUrl is set here, so the other properties stay null until they are assigned.
        /// </summary>
        public BugReportView(string pageUrl)
        {
            PageUrl = pageUrl;
        }

        public string PageUrl { get; set; }
        public string Message { get; set; }
        public DeviceInfo DeviceInfo { get; set; }
        public string WebBrowserType { get; set; }
    }
}
