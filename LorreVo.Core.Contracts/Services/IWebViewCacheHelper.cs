/*
 * A factory creates a helper for each chart and cancellation token; the helper loads the URL, live
 * or not, and Wait returns a bool.
 */
using System.Threading;
using System.Threading.Tasks;
using LorreVo.Core.Contracts.Primitives;

namespace LorreVo.Core.Contracts.Services
{
	public interface IWebViewCacheHelper
	{
		void LoadUrl(bool isLive);
		Task<bool> Wait();
	}

	public interface IWebViewCacheHelperFactory
	{
		IWebViewCacheHelper Create(ChartInfo chart, CancellationToken cancellationToken);
	}
}
