/*
 * Describes a chart by its engagement and dashboard ids and names, its display details, tags,
 * ordering and live-refresh settings. It also inherits a nullable last-modified timestamp.
 */
using System.Collections.Generic;
using WelvaTroCommon.Model.Abstract;

namespace WelvaTroCommon.Model.DataViews
{
    public class ChartsView :TrackableBase
    {
        public int Id { get; set; }
        public int EngagementId { get; set; }
        public string EngagementName { get; set; }
        public int DashboardId { get; set; }
        public string DashboardName { get; set; }
        public string DisplayName { get; set; }
        public string Url { get; set; }
        /// <summary>
        /// No default is set, so Tags stays null until it is filled in.
        /// </summary>
        public IEnumerable<TagView> Tags { get; set; }
        public string IconName { get; set; }
        public int Order { get; set; }
        public bool IsLive { get; set; }
        public int RefreshFrequencyInMinutes { get; set; }
    }
}
