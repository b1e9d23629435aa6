/*
 * Initializes the database asynchronously.
 */
using System.Threading.Tasks;

namespace LorreVo.Core.Contracts.Services
{
	public interface IDbInitService
	{
		Task InitializeDb();
	}
}
