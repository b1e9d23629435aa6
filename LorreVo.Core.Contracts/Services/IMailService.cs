/*
 * Sends mail to one address, optionally attaching a file with its MIME type.
 */
using System.Threading.Tasks;

namespace LorreVo.Core.Contracts.Services
{
	public interface IMailService
	{
		Task SendFile(string address, string subject, string message, string filePath, string mimeType);
		Task SendMail(string address, string subject, string message);
	}
}
