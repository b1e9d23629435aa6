/*
 * Recomputes the NextChart and PreviousChart links across a sequence of charts.
 */
using System.Collections.Generic;
using LorreVo.Core.Contracts.Primitives;

namespace LorreVo.Core.Contracts.Services
{
	public interface IChartNavigationService
	{
		void RefreshAssignmentNextPrevious(IEnumerable<ChartInfo> zoneList);
	}
}
