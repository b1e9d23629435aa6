/*
 * Animates login progress, then shows success or failure, all asynchronously.
 */
using System.Threading.Tasks;

namespace LorreVo.Core.Contracts.Other
{
	public interface ILoginStatusPresenter
	{
		bool IsAnimating { get; }

		Task Start();
		Task Stop();
		Task ShowSuccess();
		Task ShowFail();
	}
}
