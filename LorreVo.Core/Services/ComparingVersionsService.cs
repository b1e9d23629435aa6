/*
 * Checks whether the installed app is older than the version the server publishes, and closes the
 * app when a newer major version exists. CompareCurrentAndTheNewestVersion reads the local
 * version, fetches the server's MobileSettingsView from the "mobilesettings" endpoint, and records
 * whether the two version strings match. It then compares only the leading numeric segments. When
 * the server's is higher, ShowTerminationDialog shows an alert and, once the user dismisses it,
 * closes the application.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using LoggingServices;
using WelvaTroCommon.Model.DataViews;
using LorreVo.Core.Contracts.Services;
using LorreVo.Core.Helpers;
using Newtonsoft.Json;

namespace LorreVo.Core.Services
{
	public class ComparingVersionsService : IComparingVersionsService
	{
		private const string _mobileSettingsUrl = "mobilesettings";

		private readonly IXamarinEssentials _xamarinEssentials;
		private readonly IUserDialogs _userDialogs;
		private readonly IWebRequestService _webRequestService;
		private readonly ICloseApplicationService _closeApplicationService;

		public bool CheckedMajorVersionInCurrentSession { get; private set; }
		public bool CheckedMinorVersionInCurrentSession { get; set; }

		public ComparingVersionsService(IXamarinEssentials xamarinEssentials, IUserDialogs userDialogs, IWebRequestService webRequestService,
			 ICloseApplicationService closeApplicationService)
		{
			_xamarinEssentials = xamarinEssentials;
			_userDialogs = userDialogs;
			_webRequestService = webRequestService;
			_closeApplicationService = closeApplicationService;
		}

		public async Task CompareCurrentAndTheNewestVersion(CancellationToken cancelationToken)
		{
			string currentVersion = _xamarinEssentials.GetCurrentAppVersion();

			MobileSettingsView mobileSettingsView = await _webRequestService.GetAsync<MobileSettingsView>(_mobileSettingsUrl, cancelationToken).ConfigureAwait(false);

			// Exact string comparison, so "2.1" and "2.1.0" count as different and leave
			// CheckedMinorVersionInCurrentSession false.
			if (currentVersion != mobileSettingsView.Version)
			{
				CheckedMinorVersionInCurrentSession = false;
			}
			else
			{
				CheckedMinorVersionInCurrentSession = true;
			}

			// The major version is the text before the first '.', e.g. "3.0" gives 3. A leading
			// segment that is not an integer makes int.Parse throw, leaving
			// CheckedMajorVersionInCurrentSession unchanged while the minor flag is already set.
			int theNewestMajorVersion = int.Parse(mobileSettingsView.Version.Split('.').First());
			int currentMajorVersion = int.Parse(currentVersion.Split('.').First());

			// Example: server "3.0" and current "2.9.5" give 3 > 2, so the dialog shows. Server
			// "2.4" and current "2.1" give 2 = 2, so the app keeps running.
			bool shouldShowTerminationDialog = theNewestMajorVersion > currentMajorVersion;

			LogContext.Info($"Current: {currentVersion}, The Newest version: {mobileSettingsView.Version}");

			CheckedMajorVersionInCurrentSession = true;
			if (shouldShowTerminationDialog)
			{
				await ShowTerminationDialog();
			}

			CheckedMajorVersionInCurrentSession = true;
		}

		private async Task ShowTerminationDialog()
		{
			LogContext.Trace();
			AlertConfig alertConfig = new AlertConfig
			{
				Title = Resources.Error,
				Message = Resources.ErrorComparingVersions,
				OkText = "Ok"
			};

			await _userDialogs.AlertAsync(alertConfig).ConfigureAwait(false);
			// Runs only after AlertAsync completes, so the user sees the message before the app
			// closes.
			_closeApplicationService.CloseApplication();
		}

		private static readonly ILogContext LogContext = LogHelper.CreateContext(typeof(ComparingVersionsService));
	}
}
