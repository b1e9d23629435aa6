/*
 * Loads the engagement list, with a forceRefresh flag and a cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;
using LorreVo.Core.Contracts.Primitives;

namespace LorreVo.Core.Contracts.Services
{
	public interface IEngagementSource
	{
		Task<EngagementInfo[]> GetEngagementList(bool forceRefresh, CancellationToken cancellationToken);
	}
}
