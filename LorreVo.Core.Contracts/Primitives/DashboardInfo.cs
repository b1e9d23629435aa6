/*
 * Dashboard view extended with an accent color, plus conversions to and from the plain view that
 * copy ten shared fields.
 */
using WelvaTroCommon.Model.DataViews;

namespace LorreVo.Core.Contracts.Primitives
{
	public class DashboardInfo : DashboardView
	{
		/// <summary>
		/// AccentColor keeps its default of Accent1, and a null argument throws
		/// NullReferenceException when its first field is read.
		/// </summary>
		public static DashboardInfo FromDashboardView(DashboardView dashboardView)
		{
			return new DashboardInfo
			{
				Id = dashboardView.Id,
				ChartsCount = dashboardView.ChartsCount,
				DisplayName = dashboardView.DisplayName,
				EngagementId = dashboardView.EngagementId,
				IsLivePreviewEnabled = dashboardView.IsLivePreviewEnabled,
				IsSummaryEnabled = dashboardView.IsSummaryEnabled,
				LastModifiedDate = dashboardView.LastModifiedDate,
				Order = dashboardView.Order,
				SummaryLink = dashboardView.SummaryLink,
				UsersCount = dashboardView.UsersCount
			};
		}

		/// <summary>
		/// AccentColor is not carried over, so a round trip through the plain view loses it.
		/// </summary>
		public DashboardView ToDashboardView()
		{
			return new DashboardView
			{		
				Id = Id,
				ChartsCount = ChartsCount,
				DisplayName = DisplayName,
				EngagementId = EngagementId,
				IsLivePreviewEnabled = IsLivePreviewEnabled,
				IsSummaryEnabled = IsSummaryEnabled,
				LastModifiedDate = LastModifiedDate,
				Order = Order,
				SummaryLink = SummaryLink,
				UsersCount = UsersCount
			};
		}

		public AccentColors AccentColor { get; set; }
	}
}
