/*
 * Chooses the home page stack from the account summary and opens it as a new stack through the
 * deep navigation service. With exactly one engagement it opens the zones of that engagement's
 * single dashboard, or otherwise its boards list. With any other engagement count, or when the
 * summary fails, it falls back to the engagements list. It can also put the notifications page on
 * top.
 */
using MvvmCross.ViewModels;
using LorreVo.Core.Contracts.Primitives;
using LorreVo.Core.Contracts.Services;
using LorreVo.Core.Helpers;
using LorreVo.Core.ViewModels;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using LoggingServices;
using System;
using WelvaTroCommon.Model.DataViews;

namespace LorreVo.Core.Services
{
    public class HomeNavigationService : IHomeNavigationService
    {

        static readonly ILogContext LogContext = LogHelper.CreateContext(typeof(HomeNavigationService));

        private readonly IDeepNavigationService _deepNavigationService;
        private readonly ISummarySource _summarySource;

        public HomeNavigationService(IDeepNavigationService deepNavigationService, ISummarySource summarySource)
        {
            _deepNavigationService = deepNavigationService;
            _summarySource = summarySource;
        }

        public async Task NavigateToRootView(CancellationToken cancellationToken, bool withNotifications = false)
        {
            LogContext.Trace();
            var dict = new Dictionary<Type, object>();
            try
            {
                var summary = await _summarySource.GetSummary(false, cancellationToken).ConfigureAwait(false);
                // For example, EngagementCount 1 and DashboardCount 3 open BoardsViewModel for
                // that engagement.
                if (summary.EngagementCount == 1)
                {
                    if (summary.DashboardCount == 1)
                    {
                        dict.Add(typeof(ZonesViewModel), new DashboardInfo
                        {
                            Id = summary.DashboardId,
                            DisplayName = summary.DashboardName
                        });
                    }
                    else
                    {
                        dict.Add(typeof(BoardsViewModel), new EngagementInfo
                        {
                            Id = summary.EngagementId,
                            DisplayName = summary.EngagementName
                        });
                    }
                }
            }
            catch(Exception ex)
            {
                // A summary failure is logged and swallowed, so the user still reaches the
                // engagements list.
                LogContext.HandledException(ex);
            }

            if (dict.Count == 0)
            {
                // A null value makes the deep navigation service load this view model without a
                // parameter.
                dict.Add(typeof(EngagementsViewModel), null);
            }

            if (withNotifications)
            {
                // Added last, so notifications becomes the shown page with the home page beneath
                // it. The non-null false value is loaded through the typed overload.
                dict.Add(typeof(NotificationsViewModel), false);
            }

            await _deepNavigationService.NavigateWithNewStack(dict, null, cancellationToken).ConfigureAwait(false);
        }
    }
}
