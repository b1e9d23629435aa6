/*
 * Collects a bug report for the page named in the navigation parameter and sends it with device
 * details through the contact service. Tapping send starts one SendReport task at a time, wrapped
 * in a TaskHandler together with its token source so CancelSendingReport can stop it. SendReport
 * validates the text, checks connectivity, fills the report view, sends it, and reports the
 * outcome through Message while IsSendingInProgress covers the network call.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using LoggingServices;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using WelvaTroCommon.Model.DataViews;
using LorreVo.Core.Contracts.Primitives;
using LorreVo.Core.Contracts.Services;
using LorreVo.Core.Helpers;

namespace LorreVo.Core.ViewModels
{
	public class ReportBugViewModel : BaseViewModel<BugReportInfo>
	{
		private static readonly ILogContext LogContext = LogHelper.CreateContext(typeof(ReportBugViewModel));
		private readonly IContactService _contactService;
		private readonly IDeviceInformationService _deviceInformationService;
		private readonly IXamarinEssentials _xamarinEssentials;
		private BugReportView _bugReportView;

		/// <summary>
		/// This stays null until the first send has started.
		/// </summary>
		internal Task SendTask => _sendTaskHandler?.WaitForEnd();

		public override string Url { get; protected set; }


		/// <summary>
		/// The field is volatile because it is replaced by the send command and read by both the
		/// send and cancel paths, so every read sees the latest handler.
		/// </summary>
		private volatile TaskHandler _sendTaskHandler;

		private string _pageTitle;
		public string PageTitle
		{
			get => _pageTitle;
			set => SetProperty(ref _pageTitle, value);
		}

		private string _userMessage;
		public string UserMessage
		{
			get => _userMessage;
			set => SetProperty(ref _userMessage, value);
		}

		private string _messageSubject;
		public string MessageSubject
		{
			get => _messageSubject;
			set => SetProperty(ref _messageSubject, value);
		}

		private string _message;
		public string Message
		{
			get => _message;
			set => SetProperty(ref _message, value);
		}

		private bool _isSendingInProgress;
		public bool IsSendingInProgress
		{
			get => _isSendingInProgress;
			set => SetProperty(ref _isSendingInProgress, value);
		}

		private IMvxCommand _sendCommand;
		public IMvxCommand SendCommand => _sendCommand ??=
			new MvxCommand(OnSendCommand);

		public Strings Strings { get; } = Strings.Default;

		public override string Title { get; protected set; } = Resources.ReportBugHeader;

		public ReportBugViewModel(IMvxNavigationService navigationService,
			IConnectivityService connectivityService, IContactService contactService,
			IDeviceInformationService deviceInformationService, IXamarinEssentials xamarinEssentials,
			INotificationsStatusSource notificationsStatusSource, INotificationsSource notificationsSource,
			IAutoRefreshService autoRefreshService, IDatabaseService dbService)
			: base(navigationService, connectivityService, notificationsStatusSource, notificationsSource, autoRefreshService, dbService)
		{
			_contactService = contactService;
			_deviceInformationService = deviceInformationService;
			_xamarinEssentials = xamarinEssentials;
		}

		public override void ViewAppeared()
		{
			base.ViewAppeared();
			Refresh();
		}


		public override void Prepare(BugReportInfo parameter)
		{
			// A null parameter is ignored, which leaves the page title as it was.
			if (parameter == null)
				return;

			_bugReportView = new BugReportView(parameter.PageUrl);
			PageTitle = string.Format(Resources.FeedbackSubtitle, parameter.PageTitle);
		}



		public void CancelSendingReport()
		{
			LogContext.Trace();
			// Only an unfinished send is cancelled; otherwise the call does nothing.
			if (_sendTaskHandler != null && !_sendTaskHandler.IsCompleted)
			{
				_sendTaskHandler.Cancel();
			}
		}

		private void OnSendCommand()
		{
			// A second tap while a send is still running is ignored rather than starting a
			// parallel send.
			if (_sendTaskHandler != null && !_sendTaskHandler.IsCompleted)
			{
				return;
			}

			var tokenSource = new CancellationTokenSource();
			// SendReport runs synchronously up to its first await, so validation and the internet
			// check finish before the handler is even built. The token source is kept in the
			// handler so Cancel can reach it.
			_sendTaskHandler = new TaskHandler(SendReport(tokenSource.Token), tokenSource);
		}

		private async Task SendReport(CancellationToken cancelationToken)
		{
			// Clears the previous status so a stale success or error text is not shown next to the
			// result of this attempt.
			Message = null;
			var (isMessageValid, errorMessage) = UserMessage.ValidateMessage();
			if (!isMessageValid)
			{
				Message = errorMessage;
				return;
			}

			// The base class check runs first, and IsInternetAvailable is read right after it.
			OnInternetCheckCommand();
			if (!IsInternetAvailable)
			{
				LogContext.Info("No internet connection");
				return;
			}

			// The flag is set only after validation and the connectivity check pass, so the early
			// returns never leave it on.
			IsSendingInProgress = true;

			try
			{
				var deviceInfo = new DeviceInfo()
				{
					MobileDeviceOs = _xamarinEssentials.GetDevicePlatform(),
					MobileDeviceType = _xamarinEssentials.GetDeviceIdiom(),
					MobileDeviceRegion = _deviceInformationService.GetDeviceRegion(),
					MobileDeviceLanguage = _deviceInformationService.GetDeviceLanguage(),
					ApplicationVersion = _xamarinEssentials.GetCurrentAppVersion(),
				};

				_bugReportView.DeviceInfo = deviceInfo;
				_bugReportView.Message = UserMessage;
				_bugReportView.WebBrowserType = "";

				await _contactService.SendReport(_bugReportView, cancelationToken).ConfigureAwait(false);
				// The input fields are cleared only after a successful send, so a failed attempt
				// keeps the user's text for another try.
				Message = Resources.SendReportSuccess;
				UserMessage = string.Empty;
				MessageSubject = string.Empty;
			}
			catch (Exception ex)
			{
				// Every exception lands here, cancellation included, and the user sees the generic
				// error text.
				LogContext.Error("SendReport exception: " + ex);
				Message = Resources.SendReportError;
			}
			// Both the success path and the catch path reach this reset.
			IsSendingInProgress = false;
		}
	}
}
