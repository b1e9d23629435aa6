/*
 * Holds engagement and dashboard counts alongside the id and name of one engagement and one
 * dashboard.
 */
namespace WelvaTroCommon.Model.DataViews
{
    public class SummaryView
    {
        public int EngagementCount { get; set; }
        public int DashboardCount { get; set; }

        public int EngagementId { get; set; }

        public string EngagementName { get; set; }

        public int DashboardId { get; set; }

        public string DashboardName { get; set; }
    }
}
