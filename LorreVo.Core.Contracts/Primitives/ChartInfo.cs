/*
 * Chart view extended with display data (icon, two optional accents, click count), links to the
 * neighbouring charts, caching state, and an optional usefulness rating.
 */
using System;
using WelvaTroCommon.Model.DataViews;

namespace LorreVo.Core.Contracts.Primitives
{
	public class ChartInfo
		: ChartsView
	{
		public ChartInfo()
		{
		}

		public Uri IconUri { get; set; }
		public AccentColors? AccentColor1 { get; set; }
		public AccentColors? AccentColor2 { get; set; }
		
    public int UserClicks { get; set; }

		public ChartInfo NextChart { get; set; }
		public ChartInfo PreviousChart { get; set; }
		public bool IsCached { get; set; }
		public DateTime CacheDate { get; set; }
		public bool CachingFailed { get; set; }
		public bool? IsUseful { get; set; }
	}
}
