/*
 * Receives the id of a chart that was clicked.
 */
namespace LorreVo.Core.Contracts.Services
{
	public interface IZoneClickHandler
	{
		void OnChartClicked(int chartId);
	}
}
