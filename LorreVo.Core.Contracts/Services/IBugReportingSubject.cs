/*
 * Supplies context text to attach to a bug report.
 */
namespace LorreVo.Core.Contracts.Services
{
	public interface IBugReportingSubject
	{
		string ReportContext { get; }
	}
}
