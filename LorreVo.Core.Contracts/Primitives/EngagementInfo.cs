/*
 * Engagement view extended with an accent color, plus conversions to and from the plain view that
 * copy seven shared fields.
 */
using WelvaTroCommon.Model.DataViews;

namespace LorreVo.Core.Contracts.Primitives
{
	public class EngagementInfo : EngagementView
	{
		/// <summary>
		/// AccentColor stays at its default of Accent1, and a null argument throws
		/// NullReferenceException.
		/// </summary>
		public static EngagementInfo FromEngagementView(EngagementView engagementView)
		{
			return new EngagementInfo
			{
				Id = engagementView.Id,
				DashboardsCount = engagementView.DashboardsCount,
				DisplayName = engagementView.DisplayName,
				LastModifiedDate = engagementView.LastModifiedDate,
				Order = engagementView.Order,
				Title = engagementView.Title,
				UsersCount = engagementView.UsersCount
			};
		}

		/// <summary>
		/// AccentColor is dropped here, so converting back loses it.
		/// </summary>
		public EngagementView ToEngagementView()
		{
			return new EngagementView
			{
				Id = Id,
				DashboardsCount = DashboardsCount,
				DisplayName = DisplayName,
				LastModifiedDate = LastModifiedDate,
				Order = Order,
				Title = Title,
				UsersCount = UsersCount
			};
		}

		public AccentColors AccentColor { get; set; }
	}
}
