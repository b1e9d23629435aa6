/*
 * Describes an engagement with its title, display name, user and dashboard counts, and sort order.
 * It also inherits a nullable last-modified timestamp.
 */
using WelvaTroCommon.Model.Abstract;

namespace WelvaTroCommon.Model.DataViews
{
    public class EngagementView : TrackableBase
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public string DisplayName { get; set; }
        public int UsersCount { get; set; }
        public int DashboardsCount { get; set; }
        public int Order { get; set; }
    }
}
