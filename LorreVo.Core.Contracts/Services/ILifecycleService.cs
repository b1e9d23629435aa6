/*
 * Raises events when the app is activated or deactivated.
 */
using System;

namespace LorreVo.Core.Contracts.Services
{
	public interface ILifecycleService
	{
		event Action AppActivated;
		event Action AppDeactivated;
	}
}
