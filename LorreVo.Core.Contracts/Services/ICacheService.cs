/*
 * Clears cached data (all, structure only, or per chart) and reacts to caching and login.
 */
using System.Collections.Generic;

namespace LorreVo.Core.Contracts.Services
{
	public interface ICacheService
	{
		void ClearCache(bool structureOnly);
		void ClearCacheForCharts(IEnumerable<int> ids);
		void OnChartCached(int chartId);
		void OnLoggedIn(string userName);
	}
}
