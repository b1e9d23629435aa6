/*
 * Caches charts singly or as a batch and can cancel caching. It raises events when caching a chart
 * succeeds or fails.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using LorreVo.Core.Contracts.Primitives;

namespace LorreVo.Core.Contracts.Services
{
	public interface IChartCachingService
	{
		Task CacheCharts(IEnumerable<ChartInfo> charts);
	  void CacheChart(ChartInfo chart);
	  void CancelCaching();

		event EventHandler OnChartCached;
		event EventHandler OnChartCachingFailed;
	}
}
