/*
 * Sends diagnostics and user feedback. SendLogs removes old zip archives from the logs directory,
 * has the log manager pack the logs and mails the result as an attachment. SendReport and
 * SendMessage serialize their view to JSON and post it to the report endpoints.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using LoggingServices;
using WelvaTroCommon.Model.DataViews;
using LorreVo.Core.Contracts.Services;
using LorreVo.Core.Helpers;
using Newtonsoft.Json;

namespace LorreVo.Core.Services
{
	public class ContactService : IContactService
	{
		/// <summary>
		/// One permit, so concurrent SendLogs calls run one after another and one cannot delete zip
		/// files while another is packing or mailing.
		/// </summary>
		private readonly SemaphoreSlim _semaphoreSlim = new SemaphoreSlim(1);
		
		private readonly IMailService _mailService;
		private readonly IAuthorizationService _authorizationService;
		private readonly ILogManager _logManager;
		private readonly IPathService _pathService;
		private readonly IWebRequestService _webRequestService;

		private const string _reportBugUrl = "report/reportIssue";
		private const string _contactUsUrl = "report/contactUs";

		public ContactService(IMailService mailService, IAuthorizationService authorizationService, ILogManager logManager,
		 IPathService pathService, IWebRequestService webRequestService)
		{
			_mailService = mailService;
			_authorizationService = authorizationService;
			_logManager = logManager;
			_pathService = pathService;
			_webRequestService = webRequestService;
		}

		public async Task SendLogs()
		{
			await _semaphoreSlim.WaitAsync().ConfigureAwait(false);

			try
			{
				// Every .zip already in the logs directory is removed before the new archive is
				// packed.
				foreach (string fileName in Directory.GetFiles(_pathService.LogsDirectory, "*.zip"))
				{
					File.Delete(fileName);
				}

				string path = await _logManager.PackLogs();

				// The subject falls back to the literal text "{Unknown}" when there is no
				// authorization info or its User is null. The body is empty.
				await _mailService.SendFile(
					CoreAppConfig.LogsEmail,
					$"Log from {_authorizationService.AuthorizationInfo?.User ?? "{Unknown}"}",
					"",
					path,
					"application/zip").ConfigureAwait(false);
			}
			finally
			{
				// Released in finally so a failed delete, pack or send does not block later
				// SendLogs calls.
				_semaphoreSlim.Release();
			}
		}

		public Task SendReport(BugReportView bugInfo, CancellationToken cancellationToken)
		{
			string serializedObject = JsonConvert.SerializeObject(bugInfo);
			
			// The post task is returned without awaiting, so serialization errors surface at once
			// and request failures surface to the caller's await.
			return _webRequestService.PostAsync(_reportBugUrl, serializedObject, cancellationToken);
		}

		public Task SendMessage(ContactView message, CancellationToken cancellationToken)
		{
			string serializedObject = JsonConvert.SerializeObject(message);

			return _webRequestService.PostAsync(_contactUsUrl, serializedObject, cancellationToken);
		}
	}
}
