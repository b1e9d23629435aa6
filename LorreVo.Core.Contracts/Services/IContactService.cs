/*
 * Sends logs, bug reports and contact messages; sending a report or a message takes a cancellation
 * token.
 */
using System.Threading;
using System.Threading.Tasks;
using WelvaTroCommon.Model.DataViews;

namespace LorreVo.Core.Contracts.Services
{
	public interface IContactService
	{
		Task SendLogs();
		Task SendReport(BugReportView bugInfo, CancellationToken cancellationToken);
		Task SendMessage(ContactView message, CancellationToken cancellationToken);
	}
}
