/*
 * Single setup step for a database-backed cache data source.
 */
namespace LorreVo.Core.Contracts.Services
{
	public interface IDbCacheDataSource
	{
		void Setup();
	}
}
