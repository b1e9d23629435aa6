/*
 * Compares the installed version with the newest one and tracks whether major and minor checks ran
 * this session.
 */
using System.Threading;
using System.Threading.Tasks;

namespace LorreVo.Core.Contracts.Services
{
	public interface IComparingVersionsService
	{
		Task CompareCurrentAndTheNewestVersion(CancellationToken cancelationToken);
		bool CheckedMajorVersionInCurrentSession { get; }
		bool CheckedMinorVersionInCurrentSession { get;  set; }
	}
}
