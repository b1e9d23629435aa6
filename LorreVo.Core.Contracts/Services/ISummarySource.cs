/*
 * Loads the summary and reports whether cached data needs refreshing; both the cached data and the
 * token are optional.
 */
using System.Threading;
using System.Threading.Tasks;
using WelvaTroCommon.Model.DataViews;

namespace LorreVo.Core.Contracts.Services
{
	public interface ISummarySource
	{
		Task<SummaryView> GetSummary(bool forceRefresh, CancellationToken cancellationToken);
		Task<bool> NeedsCacheRefreshing(CachedData cachedData = null, CancellationToken cancellationToken = default);
	}
}
