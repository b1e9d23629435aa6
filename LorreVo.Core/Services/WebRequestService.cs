/*
 * Sends GET and POST calls to the backend and turns the responses into content, typed results or
 * exceptions. Relative URLs are resolved against the configured backend URL, except in
 * GetStreamAsync, which takes an absolute one. Each call builds its own HttpClient and adds
 * authorization and device headers through InitializeHeaders. Status codes are then mapped: 401
 * (or, for GET, an SSO login page URL) to UnauthorizedAccessException, 403 to
 * InsufficientPermissionsException, and failures to NoInternetConnectionException when the
 * connectivity service reports no connection. GET calls go through GetInternalAsync and POST calls
 * through PostInternalAsync.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using LoggingServices;
using Newtonsoft.Json;
using LorreVo.Core.Contracts.Services;
using LorreVo.Core.Exceptions;
using LorreVo.Core.Helpers;

namespace LorreVo.Core.Services
{
    public class WebRequestService : IWebRequestService
    {
        /// <summary>
        /// Created when the class is first used, so ILogManager must already be registered in the
        /// MvvmCross container.
        /// </summary>
        private static readonly ILogContext LogContext = LogHelper.CreateContext(typeof(WebRequestService));

        private readonly IAuthorizationService _authorizationService;
        private readonly IConnectivityService _connectivityService;
        private readonly IXamarinEssentials _xamarinEssentials;
        private readonly IDeviceInformationService _deviceInformationService;
        /// <summary>
        /// Optional: when null each call uses a default HttpClient, otherwise every client shares
        /// this handler.
        /// </summary>
        private readonly HttpMessageHandler _httpMessageHandler;

        /// <summary>
        /// Read once per instance from CoreAppConfig.BackendUrl. new Uri(BASE_URL, url) follows
        /// standard relative resolution, so a url starting with '/' replaces the base's whole path,
        /// and a base without a trailing slash loses its last segment.
        /// </summary>
        private readonly Uri BASE_URL = new Uri(CoreAppConfig.BackendUrl);

        public WebRequestService(IAuthorizationService authorizationService, IConnectivityService connectivityService, IXamarinEssentials xamarinEssentials, IDeviceInformationService deviceInformationService, HttpMessageHandler httpMessageHandler)
        {
            _authorizationService = authorizationService;
            _connectivityService = connectivityService;
            _xamarinEssentials = xamarinEssentials;
            _deviceInformationService = deviceInformationService;
            _httpMessageHandler = httpMessageHandler;
        }

        /// <summary>
        /// Returns default(T) when the body is the JSON literal null.
        /// </summary>
        public async Task<T> GetAsync<T>(string url, CancellationToken cancellationToken)
        {
            Uri uri = new Uri(BASE_URL, url);
            HttpContent content = await GetInternalAsync(uri, cancellationToken).ConfigureAwait(false);
            string strContent = await content.ReadAsStringAsync().ConfigureAwait(false);
            return JsonConvert.DeserializeObject<T>(strContent);
        }

        public async Task<Stream> GetStreamAsync(string url, CancellationToken cancellationToken)
        {
            // Needs an absolute URL because it is not combined with BASE_URL; a relative string
            // makes the Uri constructor throw UriFormatException.
            Uri uri = new Uri(url);
            HttpContent content = await GetInternalAsync(uri, cancellationToken).ConfigureAwait(false);
            return await content.ReadAsStreamAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Returns the response content only for 200 OK. Any other status that is not 401 or 403
        /// becomes an HttpRequestException; timeouts and request errors are logged and thrown on.
        /// </summary>
        private async Task<HttpContent> GetInternalAsync(Uri uri, CancellationToken cancellationToken)
        {
            LogContext.Trace(new Log("Uri = '{0}'", uri));

            // A fresh client is built per call, so headers are added to an empty header set every
            // time; it leaves a given handler undisposed for the next call.
            using (HttpClient client = _httpMessageHandler == null ? new HttpClient() : new HttpClient(_httpMessageHandler, false))
            {
                InitializeHeaders(client);

                HttpRequestMessage msg = new HttpRequestMessage(HttpMethod.Get, uri);

                string resultContent = null;

                try
                {
                    HttpResponseMessage result = await client.SendAsync(msg, cancellationToken).ConfigureAwait(false);

                    // A token signalled while the response was arriving still ends the call with
                    // TaskCanceledException, which reaches the general catch below.
                    if (cancellationToken.IsCancellationRequested)
                    {
                        throw new TaskCanceledException();
                    }

                    // The null-conditional chain passes null to IsSsoLoginPageUrl when the
                    // response carries no request message.
                    string resultUrl = result.RequestMessage?.RequestUri?.AbsoluteUri;

                    // A response whose URL the authorization service recognises as its SSO login
                    // page counts the same as a 401.
                    if (_authorizationService.IsSsoLoginPageUrl(resultUrl) || result.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        throw new UnauthorizedAccessException();
                    }

                    if (result.StatusCode == HttpStatusCode.Forbidden)
                    {
                        throw new InsufficientPermissionsException();
                    }

                    if (result.StatusCode == HttpStatusCode.OK)
                    {
                        if (cancellationToken.IsCancellationRequested)
                        {
                            throw new TaskCanceledException();
                        }

                        return result.Content;
                    }

                    // For example, a 404 becomes "Response status code 404 (Not Found).", which
                    // the HttpRequestException catch logs and, when the device is offline,
                    // replaces with NoInternetConnectionException.
                    throw new HttpRequestException($"Response status code {(int)result.StatusCode} ({result.ReasonPhrase}).");
                }
                catch (TimeoutException ex)
                {
                    LogContext.HandledException(ex);
                    throw;
                }
                catch (UnauthorizedAccessException)
                {
                    throw;
                }
                catch (InsufficientPermissionsException)
                {
                    throw;
                }
                catch (JsonReaderException exception)
                {
                    LogContext.Error(new Log("{0}{1}Content:{2}", exception, Environment.NewLine, resultContent));
                }
                catch (InvalidOperationException exception)
                {
                    LogContext.HandledException(exception);
                    throw;
                }
                catch (HttpRequestException exception)
                {
                    LogContext.HandledException(exception);

                    if (!_connectivityService.IsInternetConnectionAvailable)
                    {
                        throw new NoInternetConnectionException(exception.Message);
                    }
                    throw;
                }
                catch (Exception exception)
                {
                    if (!_connectivityService.IsInternetConnectionAvailable)
                    {
                        throw new NoInternetConnectionException(exception.Message);
                    }

                    LogContext.Error(new Log(exception.ToString()));
                    throw;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the response only for 200 OK. A 401 or 403 throws; any other status and timeouts
        /// yield null, but a 500 response becomes InternalServerException, or
        /// NoInternetConnectionException when the device is offline.
        /// </summary>
        public async Task<HttpResponseMessage> PostInternalAsync(string url, string content, CancellationToken cancellationToken)
        {
            LogContext.Trace(new Log("Url = '{0}', Content = '{1}'", url, content));

            using (HttpClient client = _httpMessageHandler == null ? new HttpClient() : new HttpClient(_httpMessageHandler, false))
            {
                InitializeHeaders(client);
                try
                {
                    // Setting ContentType replaces the text/plain type that StringContent assigns
                    // by default, so the body is sent as application/json.
                    var jsonContent = new StringContent(content);
                    jsonContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                    // Resolved against BASE_URL the same way as in GetAsync.
                    HttpResponseMessage result = await client.PostAsync(new Uri(BASE_URL, url), jsonContent, cancellationToken).ConfigureAwait(false);

                    if (cancellationToken.IsCancellationRequested)
                    {
                        throw new TaskCanceledException();
                    }

                    if (result.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        throw new UnauthorizedAccessException();
                    }

                    if (result.StatusCode == HttpStatusCode.Forbidden)
                    {
                        throw new InsufficientPermissionsException();
                    }

                    // This exception has no catch of its own. It passes through the general catch
                    // below, which prints it and checks connectivity first.
                    if (result.StatusCode == HttpStatusCode.InternalServerError)
                    {
                        throw new InternalServerException();
                    }

                    // Other statuses, such as 404, leave the try without an exception and end at
                    // return null. PostAsync<T> turns that null into an HttpRequestException, and
                    // the non-generic PostAsync passes over it silently.
                    if (result.StatusCode == HttpStatusCode.OK)
                    {
                        return result;
                    }
                }
                catch (TimeoutException ex)
                {
                    // Swallowed after logging, unlike in GetInternalAsync, which rethrows, so the
                    // method returns null.
                    LogContext.HandledException(ex);
                }
                catch (UnauthorizedAccessException)
                {
                    throw;
                }
                catch (InsufficientPermissionsException)
                {
                    throw;
                }
                catch (Exception exception)
                {
                    // Log the exception if it is of an unexpected type. This should help for any more exceptions discovered in the future this way
                    Console.WriteLine(exception);

                    if (!_connectivityService.IsInternetConnectionAvailable)
                    {
                        throw new NoInternetConnectionException(exception.Message);
                    }

                    throw;
                }
            }

            return null;
        }

        public Task PostAsync(string url, string content, CancellationToken cancellationToken)
        {
            // Returns the response task as a plain Task, so callers see only exceptions, never the
            // status or the body.
            return PostInternalAsync(url, content, cancellationToken);
        }

        /// <summary>
        /// Throws an HttpRequestException when PostInternalAsync returned no response to read.
        /// </summary>
        public async Task<T> PostAsync<T>(string url, string content, CancellationToken cancellationToken)
        {
            HttpResponseMessage result = await PostInternalAsync(url, content, cancellationToken).ConfigureAwait(false);
            if (result == null)
            {
                throw new HttpRequestException($"No answer to read from '{url}'.");
            }
            string strContent = await result.Content.ReadAsStringAsync().ConfigureAwait(false);
            // The body is deserialized before the cancellation check, so a value read after the
            // token is signalled is discarded with TaskCanceledException.
            T deserializedContent = JsonConvert.DeserializeObject<T>(strContent);

            if (cancellationToken.IsCancellationRequested)
            {
                throw new TaskCanceledException();
            }

            return deserializedContent;
        }

        // Since android breaks when headers are set multiple times, they should be set only once, before the request
        private void InitializeHeaders(HttpClient client)
        {
            // These values are read on every request, so a token refreshed in the authorization
            // service applies to the next call.
            var accessToken = _authorizationService.AuthorizationInfo?.AccessTokenValue;
            string deviceType = _xamarinEssentials.GetDeviceIdiom();
            string devicePlatform = _xamarinEssentials.GetDevicePlatform();
            string osVersion = _xamarinEssentials.GetOSVersion();
            string appVersion = _xamarinEssentials.GetCurrentAppVersion();
            string deviceName = _deviceInformationService.GetDeviceDefaultName();

            // The bearer header is skipped for a null or empty token, leaving the Cookie header as
            // the only authorization-related header.
            if (!string.IsNullOrEmpty(accessToken))
            {
                client.DefaultRequestHeaders.Add("Authorization", "Bearer " + accessToken);
            }

            // Always added; with no AuthorizationInfo both parts are null and the value becomes
            // "=;".
            client.DefaultRequestHeaders.Add("Cookie", _authorizationService.AuthorizationInfo?.CookiesTokenId + "=" + _authorizationService.AuthorizationInfo?.CookiesTokenValue + ";");
            client.DefaultRequestHeaders.Add("Is-Mobile-Device", deviceType);
            // Platform and OS version are joined with a space, so platform Android and version 13
            // give "Android 13".
            client.DefaultRequestHeaders.Add("Mobile-Device-Os-Type", devicePlatform + " " + osVersion);
            client.DefaultRequestHeaders.Add("Mobile-Application-Version", appVersion);
            client.DefaultRequestHeaders.Add("Mobile-Device-Name", deviceName);
        }
    }
}
