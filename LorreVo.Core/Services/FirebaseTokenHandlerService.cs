/*
 * Saves a push registration token in secure storage and later reads it back to post it to a fixed
 * server endpoint. Both methods use the same storage key, so a send posts whatever the last
 * successful cache call stored.
 */
using LoggingServices;
using Newtonsoft.Json;
using LorreVo.Core.Contracts.Services;
using LorreVo.Core.Helpers;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace LorreVo.Core.Services
{
    public class FirebaseTokenHandlerService : IFirebaseTokenHandlerService
    {

        static readonly ILogContext LogContext = LogHelper.CreateContext(typeof(FirebaseTokenHandlerService));

        private readonly IXamarinEssentials _xamarinEssentials;
        private readonly IWebRequestService _webRequestService;
        /// <summary>
        /// Endpoint passed unchanged to PostAsync on every send; being const, it needs
        /// UpdateFirebaseToken to be a compile-time constant.
        /// </summary>
        private const string _firebaseTokenUrl = FirebaseConstants.UpdateFirebaseToken;

        public FirebaseTokenHandlerService(IXamarinEssentials xamarinEssentials, IWebRequestService webRequestService)
        {
            _xamarinEssentials = xamarinEssentials;
            _webRequestService = webRequestService;
        }

        /// <summary>
        /// Errors are logged and swallowed, so callers cannot tell whether the token was stored.
        /// </summary>
        public async Task CacheFirebaseToken(string token)
        {
            LogContext.Trace();
            try
            {
                await _xamarinEssentials.SecureStorageSetAsync(Helpers.Constants.StorageKeyFirebaseToken, token).ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                // String concatenation uses the exception's ToString, so the log holds its type,
                // message and stack trace.
                LogContext.Error(new Log("Error while saving Firebase token: " + exception));
            }
        }

        /// <summary>
        /// The token is sent as a JSON string, so a missing token is posted as null; failures are
        /// only logged.
        /// </summary>
        public async Task SendRegistrationTokenToServer(CancellationToken cancellationToken)
        {
            LogContext.Trace();

            try
            {
                var regToken = await _xamarinEssentials.SecureStorageGetAsync(Helpers.Constants.StorageKeyFirebaseToken).ConfigureAwait(false);
                // A token abc serializes to "abc" with the quotes, so the body is a JSON string
                // literal rather than the raw token.
                var regTokenString = JsonConvert.SerializeObject(regToken);

                await _webRequestService.PostAsync(_firebaseTokenUrl, regTokenString, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                // Any OperationCanceledException thrown for the token also lands here, so a
                // cancelled send just logs and returns.
                LogContext.Error(new Log("Error while sending Firebase token: " + exception));
            }
        }
    }
}
