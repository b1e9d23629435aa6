/*
 * Extends the bug report view with a page title; the page URL goes to the base constructor.
 */
using WelvaTroCommon.Model.DataViews;

namespace LorreVo.Core.Contracts.Primitives
{
	public class BugReportInfo : BugReportView
	{
		public BugReportInfo(string pageUrl, string pageTitle) : base(pageUrl)
		{
			PageTitle = pageTitle;
		}

		public string PageTitle { get; set; }
	}
}
