/*
 * Navigates to an engagement or to a dashboard; for a dashboard the caller may skip its summary.
 */
using System.Threading.Tasks;
using LorreVo.Core.Contracts.Primitives;

namespace LorreVo.Core.Contracts.Services
{
	public interface INavigationWithSkipService
	{
		Task NavigateAsync(EngagementInfo engagement);
		Task NavigateAsync(DashboardInfo board,bool skipDashboardSummary);
	}
}
