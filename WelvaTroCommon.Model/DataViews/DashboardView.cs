/*
 * Describes a dashboard within an engagement, with its user and chart counts and its order. It
 * also has live-preview and summary switches and inherits the last-modified timestamp.
 */
using WelvaTroCommon.Model.Abstract;

namespace WelvaTroCommon.Model.DataViews
{
    public class DashboardView : TrackableBase
    {
        public int Id { get; set; }
        public int EngagementId { get; set; }
        public string EngagementName { get; set; }
        public string DisplayName { get; set; }
        public int UsersCount { get; set; }
        public int ChartsCount { get; set; }
        public int Order { get; set; }
        public bool IsLivePreviewEnabled { get; set; }
        public bool IsSummaryEnabled { get; set; }
        /// <summary>
        /// The link is stored separately from IsSummaryEnabled, and nothing here keeps the two
        /// consistent.
        /// </summary>
        public string SummaryLink { get; set; }
    }
}
