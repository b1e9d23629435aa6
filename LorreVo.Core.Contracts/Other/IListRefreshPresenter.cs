/*
 * Contract for a view that ends a list refresh and announces it.
 */
using System;

namespace LorreVo.Core.Contracts.Other
{
	public interface IListRefreshPresenter
	{
		event EventHandler RefreshingEnded;

		void EndRefreshing();
	}
}
