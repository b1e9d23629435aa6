/*
 * Six accent color slots used by charts, dashboards, engagements and tags.
 */
namespace LorreVo.Core.Contracts.Primitives
{
	public enum AccentColors
	{
		Accent1,
		Accent2,
		Accent3,
		Accent4,
		Accent5,
		Accent6
	}
}
