/*
 * Groups cached entries for engagements, dashboards and charts. Each entry pairs an id with its
 * last update time and an optional parent id.
 */
using System.Collections.Generic;

namespace WelvaTroCommon.Model.DataViews
{
    public class CachedData
    {
        public IEnumerable<CachedItem> EngagementIds { get; set; }
        public IEnumerable<CachedItem> DashboardIds { get; set; }
        public IEnumerable<CachedItem> ChartIds { get; set; }
    }
    
    public class CachedItem
    {
        /// <summary>
        /// ParentId defaults to null when it is omitted, and lastUpdateDate may also be null.
        /// </summary>
        public CachedItem(int id, System.DateTime? lastUpdateDate, int? parentId = null)
        {
            Id = id;
            LastUpdateDate = lastUpdateDate;
            ParentId = parentId;
        }

        public int Id { get; set; }
        public System.DateTime? LastUpdateDate { get; set; }
        public int? ParentId { get; set; }
    }
}
