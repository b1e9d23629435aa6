/*
 * Navigates to a new stack built from view-model types mapped to parameter objects, with an
 * optional presentation bundle; the bool reports the outcome.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.ViewModels;

namespace LorreVo.Core.Contracts.Services
{
	public interface IDeepNavigationService
	{
		Task<bool> NavigateWithNewStack(IDictionary<System.Type, object> viewModels, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default);
	}
}
