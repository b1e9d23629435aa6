/*
 * Loads a board's charts, or one chart by id, and records or reads a usefulness rating for a
 * chart. The rating read returns bool?, the same type as ChartInfo.IsUseful.
 */
using System.Threading;
using System.Threading.Tasks;
using LorreVo.Core.Contracts.Primitives;

namespace LorreVo.Core.Contracts.Services
{
	public interface IZoneSource
	{
		Task<ChartInfo[]> GetZones(int boardId, bool forceRefresh, CancellationToken cancellationToken);
		Task<ChartInfo> GetZone(int zoneId, bool forceRefresh, CancellationToken cancellationToken);
		Task RateChartAsUseful(int chartId, CancellationToken cancellationToken = default);
		Task RateChartAsNotUseful(int chartId, CancellationToken cancellationToken = default);
		Task<bool?> GetRateForChart(int chartId, CancellationToken cancellationToken = default);
	}
}
