/*
 * A named tag that is linked to a dashboard through its id.
 */
namespace WelvaTroCommon.Model.DataViews
{
    public class TagView
    {
        public int Id { get; set; }
        public int DashboardId { get; set; }
        public string Name { get; set; }
    }
}
