/*
 * Pairs a chart id with a click count.
 */
namespace LorreVo.Core.Models
{
    public class ChartClicks
    {
        public int Id { get; set; }
        public int Clicks { get; set; }
    }
}
