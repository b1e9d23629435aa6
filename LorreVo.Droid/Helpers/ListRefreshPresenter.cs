/*
 * Adapts a SwipeRefreshLayout to IListRefreshPresenter: EndRefreshing hides the layout's spinner
 * and then raises RefreshingEnded.
 */
using System;
using LorreVo.Core.Contracts.Other;

namespace LorreVo.Droid.Helpers
{
    public class ListRefreshPresenter : IListRefreshPresenter
    {
        public event EventHandler RefreshingEnded;

        private readonly AndroidX.SwipeRefreshLayout.Widget.SwipeRefreshLayout _refreshLayout;

        public ListRefreshPresenter(AndroidX.SwipeRefreshLayout.Widget.SwipeRefreshLayout refreshLayout)
        {
            _refreshLayout = refreshLayout;
        }

        public void EndRefreshing()
        {
            // Cleared before the event is raised, so handlers already see the spinner stopped.
            _refreshLayout.Refreshing = false;

            RefreshingEnded?.Invoke(this, EventArgs.Empty);
        }
    }
}
