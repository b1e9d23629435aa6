/*
 * Links each chart in a list to its neighbours by setting PreviousChart and NextChart in list
 * order, so the first chart has no previous chart and the last has no next one. The previous chart
 * is carried along the loop, while the next one is looked up by index.
 */
using LorreVo.Core.Contracts.Primitives;
using LorreVo.Core.Contracts.Services;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LorreVo.Core.Services
{
    public class ChartNavigationService : IChartNavigationService
    {
        /// <summary>
        /// For charts A, B and C: A gets null and B, B gets A and C, and C gets B and null. The
        /// sequence is enumerated repeatedly, so it must yield the same order each time.
        /// </summary>
        public void RefreshAssignmentNextPrevious(IEnumerable<ChartInfo> zoneList)
        {
            var zonesCount = zoneList.Count();

            ChartInfo previousChart = null;
            var nextItemIndex = 1;
            var nextChart = AssignNextItem(zoneList, zonesCount, nextItemIndex);
            foreach (var singleChart in zoneList)
            {
                singleChart.PreviousChart = previousChart;
                singleChart.NextChart = nextChart;

                previousChart = singleChart;
                nextItemIndex++;
                nextChart = AssignNextItem(zoneList, zonesCount, nextItemIndex);
            }
        }


        private ChartInfo AssignNextItem(IEnumerable<ChartInfo> zoneList, int zonesCount, int nextItemIndex)
        {
            // An index at or past the count gives null, which is how the last chart ends up with
            // no next chart.
            if (nextItemIndex < zonesCount)
            {
                return zoneList.ElementAt(nextItemIndex);
            }
            return null;
        }
    }
}
