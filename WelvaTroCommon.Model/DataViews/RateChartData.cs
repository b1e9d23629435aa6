/*
 * Pairs a chart URL with its rating, and stores both as strings.
 */
namespace WelvaTroCommon.Model.DataViews
{
    public class RateChartData
    {
        public string Url { get; set; }
        public string Rating { get; set; }
    }
}
