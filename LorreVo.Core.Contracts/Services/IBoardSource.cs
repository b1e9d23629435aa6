/*
 * Loads an engagement's dashboards or one dashboard by id, with a forceRefresh flag and a
 * cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;
using LorreVo.Core.Contracts.Primitives;

namespace LorreVo.Core.Contracts.Services
{
	public interface IBoardSource
	{
		Task<DashboardInfo[]> GetBoards(int engagementId, bool forceRefresh, CancellationToken cancellationToken);
		Task<DashboardInfo> GetBoard(int boardId, bool forceRefresh, CancellationToken cancellationToken);
	}
}
