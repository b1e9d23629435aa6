/*
 * Runs the contact form: validates the user's message, checks connectivity and sends the message
 * together with device details through the contact service. Each send runs as a task wrapped in a
 * TaskHandler with its own cancellation source. A tap while a send is still running is ignored,
 * and CancelSendingMessage can stop the running send. Progress and result text go to bound
 * properties. Each appearance also runs the base notification refresh.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using WelvaTroCommon.Model.DataViews;
using LorreVo.Core.Contracts.Services;
using LorreVo.Core.Helpers;

namespace LorreVo.Core.ViewModels
{
    public class ContactViewModel : BaseViewModel
    {
        private readonly IContactService _contactService;
        private readonly IXamarinEssentials _xamarinEssentials;
        private readonly IDeviceInformationService _deviceInformationService;

        /// <summary>
        /// Volatile because the send and cancel paths both read this handler, and a new send
        /// replaces it.
        /// </summary>
        private volatile TaskHandler _sendTaskHandler;

        private string _userMessage;
        private string _messageSubject;
        private string _message;
        private bool _isSendingInProgress;
        private IMvxCommand _sendCommand;

        /// <summary>
        /// Null before the first send; otherwise it completes when the latest send ends.
        /// </summary>
        internal Task SendTask => _sendTaskHandler?.WaitForEnd();

        public override string Url { get; protected set; }

        public string UserMessage
        {
            get => _userMessage;
            set => SetProperty(ref _userMessage, value);
        }

        public string MessageSubject
        {
            get => _messageSubject;
            set => SetProperty(ref _messageSubject, value);
        }

        public string Message
        {
            get => _message;
            set => SetProperty(ref _message, value);
        }

        public bool IsSendingInProgress
        {
            get => _isSendingInProgress;
            set => SetProperty(ref _isSendingInProgress, value);
        }

        public IMvxCommand SendCommand => _sendCommand ?? (_sendCommand = new MvxCommand(OnSendCommand));

        public Strings Strings { get; } = Strings.Default;

        public override string Title { get; protected set; } = Resources.ContactHeader;

        public ContactViewModel(
            IMvxNavigationService navigationService,
            IConnectivityService connectivityService,
            IContactService contactService,
            IXamarinEssentials xamarinEssentials,
            IDeviceInformationService deviceInformationService,
            INotificationsStatusSource notificationsStatusSource,
            INotificationsSource notificationsSource,
            IAutoRefreshService autoRefreshService,
            IDatabaseService dbService)
            : base(
                navigationService,
                connectivityService,
                notificationsStatusSource,
                notificationsSource,
                autoRefreshService,
                dbService)
        {
            _contactService = contactService;
            _xamarinEssentials = xamarinEssentials;
            _deviceInformationService = deviceInformationService;
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();
            // Exceptions that Refresh rethrows propagate out of ViewAppeared.
            Refresh();
        }

        private void OnSendCommand()
        {
            // Allows only one send at a time; repeated taps while a send is running do nothing.
            if (_sendTaskHandler != null && !_sendTaskHandler.IsCompleted)
                return;
            var cts = new CancellationTokenSource();
            // SendMessage runs synchronously until its first await, so validation and connectivity
            // results appear before the handler is stored.
            _sendTaskHandler = new TaskHandler(SendMessage(cts.Token), cts);
        }

        private async Task SendMessage(CancellationToken cancelationToken)
        {
            // Clears the previous result first, so old success or error text never stays next to a
            // new attempt.
            Message = null;
            var (isMessageValid, errorMessage) = UserMessage.ValidateMessage();
            if (!isMessageValid)
            {
                // A failed validation shows the validator's text and stops before any network
                // access.
                Message = errorMessage;
                return;
            }

            // Updates IsInternetAvailable and ErrorMessage and runs the overridable hook, which
            // this class does not override.
            OnInternetCheckCommand();
            if (!IsInternetAvailable)
            {
                LogContext.Info("No internet connection");
                return;
            }

            // Set only after both early returns, so those paths never leave the progress flag
            // stuck at true.
            IsSendingInProgress = true;
            try
            {
                var deviceInfo = new DeviceInfo
                {
                    MobileDeviceOs = _xamarinEssentials.GetDevicePlatform(),
                    MobileDeviceType = _xamarinEssentials.GetDeviceIdiom(),
                    MobileDeviceRegion = _deviceInformationService.GetDeviceRegion(),
                    MobileDeviceLanguage = _deviceInformationService.GetDeviceLanguage(),
                    ApplicationVersion = _xamarinEssentials.GetCurrentAppVersion()

                };
                var request = new ContactView()
                {
                    Message = UserMessage,
                    DeviceInfo = deviceInfo,
                    WebBrowserType = ""
                };
                // ConfigureAwait(false) lets the rest of the method continue off the captured
                // context, so the property updates that follow may raise change notifications on
                // another thread.
                await _contactService.SendMessage(request, cancelationToken).ConfigureAwait(false);
                // On success, the confirmation text is shown and both input fields are cleared.
                Message = Resources.SendReportSuccess;
                UserMessage = string.Empty;
                MessageSubject = string.Empty;
            }
            catch (Exception ex)
            {
                // Any failure, including an OperationCanceledException from a canceled send, is
                // logged and shown as the error text.
                LogContext.Error("SendMessage exception: " + ex);
                Message = Resources.SendReportError;
            }
            // Reached after both success and a caught failure, so the progress flag is reset
            // either way.
            IsSendingInProgress = false;
        }

        public void CancelSendingMessage()
        {
            LogContext.Trace();
            // Cancels only a send that is still running; a canceled send then ends in the catch
            // path and shows the error text.
            if (_sendTaskHandler != null && !_sendTaskHandler.IsCompleted)
                _sendTaskHandler.Cancel();
        }
    }
}
