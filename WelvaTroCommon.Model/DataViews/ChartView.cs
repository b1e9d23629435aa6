namespace WelvaTroCommon.Model.DataViews
{
    /// <summary>
    /// Adds a nullable usefulness flag and an open-in-new-tab option to the chart view.
    /// </summary>
    public class ChartView : ChartsView
    {
        public bool? IsUseful { get; set; }
        public bool OpenInNewTab { get; set; }
    }
}
