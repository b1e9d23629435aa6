/*
 * Holds one in-memory session (AuthorizationInfo) and moves it through sign-in, checking and
 * sign-out against the addresses in AuthConfig. A login screen first calls
 * ExchangeCredentialsForCookiesToken. If that sets UsesOAuth, BeginLogin opens the browser flow,
 * ContinueLogin hands it the redirect, and the Completed handler ends in SignIn. SignIn, also
 * reached from RefreshTokens, asks the session address for the user before keeping the session and
 * raising SignedIn. Every request goes through SendAsync, which adds the session's bearer token
 * and cookie, and answers are read by ReadJson, which maps 401 to UnauthorizedAccessException;
 * EnsureLoggedIn clears the session on that exception.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using LorreVo.Core.Contracts.Primitives;
using LorreVo.Core.Contracts.Services;
using Xamarin.Auth;

namespace LorreVo.Auth
{
    /// <summary>
    /// Signs in with a credential-for-cookie exchange at the backend or, when the backend has
    /// none, with OAuth2 in the browser. The session lives in memory only.
    /// </summary>
    public class AuthorizationService : IAuthorizationService
    {
        private readonly AuthConfig _config;
        private readonly IAuthorizationUIService _authorizationUIService;
        private readonly HttpClient _httpClient;
        /// <summary>
        /// Kept from the last BeginLogin so that ContinueLogin can hand it the redirect; each
        /// BeginLogin replaces it with a new authenticator and new handlers.
        /// </summary>
        private OAuth2Authenticator _authenticator;

        public AuthorizationService(AuthConfig config, IAuthorizationUIService authorizationUIService)
        {
            _config = config;
            _authorizationUIService = authorizationUIService;
            // Cookies are sent by hand from AuthorizationInfo, never from a cookie store.
            _httpClient = new HttpClient(new HttpClientHandler { UseCookies = false }) { Timeout = config.Timeout };
        }

        public event Action SignedIn;
        public event Action SigningError;
        public event Action SigningInProgress;

        public string AuthorizationDomain => _config.BackendUrl.Host;

        /// <summary>
        /// Null while nobody is signed in.
        /// </summary>
        public AuthorizationInfo AuthorizationInfo { get; private set; }

        /// <summary>
        /// True after a cookie exchange and after every SignIn, which stores the access token as
        /// the cookie value; false while nobody is signed in.
        /// </summary>
        public bool HasCookiePrepared => AuthorizationInfo?.CookiesTokenValue != null;

        /// <summary>
        /// Becomes true when the backend answers the cookie exchange with 404.
        /// </summary>
        public bool UsesOAuth { get; private set; }

        /// <summary>
        /// Posts login and password as JSON to the cookie address. A 404 only sets UsesOAuth. A 401
        /// throws UnauthorizedAccessException and other failures throw HttpRequestException. A
        /// success keeps the user and cookie the backend names, with no tokens. SignedIn is not
        /// raised here.
        /// </summary>
        public async Task ExchangeCredentialsForCookiesToken(string login, string password, CancellationToken cancellationToken)
        {
            var body = JsonConvert.SerializeObject(new { Login = login, Password = password });
            using (var response = await SendAsync(HttpMethod.Post, _config.CookieUrl, null, new StringContent(body, Encoding.UTF8, "application/json"), cancellationToken).ConfigureAwait(false))
            {
                if (response.StatusCode == HttpStatusCode.NotFound)
                {
                    UsesOAuth = true;
                    return;
                }
                var answer = await ReadJson(response).ConfigureAwait(false);
                // The cookie name comes from the backend's answer here, while SignIn uses
                // AuthConfig.CookieName.
                AuthorizationInfo = new AuthorizationInfo((string)answer["User"], null, null, (string)answer["CookieName"], (string)answer["CookieValue"]);
            }
        }

        /// <summary>
        /// With a refresh token, both tokens are renewed through RefreshTokens, which replaces the
        /// session and raises SignedIn. Otherwise the session address is asked and the session
        /// stays as it is on success. Timeouts and other HTTP failures leave the session in place.
        /// </summary>
        public async Task EnsureLoggedIn(CancellationToken cancellationToken)
        {
            // Calling this while signed out throws before any request is made.
            var info = AuthorizationInfo ?? throw new UnauthorizedAccessException("Nobody is signed in.");
            try
            {
                // OAuth tokens are renewed while their session lives; a cookie is only checked.
                if (info.RefreshTokenValue != null)
                {
                    await RefreshTokens(info, cancellationToken).ConfigureAwait(false);
                }
                else
                {
                    await GetSessionUser(info, cancellationToken).ConfigureAwait(false);
                }
            }
            catch (UnauthorizedAccessException)
            {
                // A dead session is forgotten, so the login screen asks for the credentials again.
                AuthorizationInfo = null;
                // Rethrown after clearing, so the caller still sees the refusal.
                throw;
            }
        }

        public void BeginLogin()
        {
            // A session from the cookie exchange or an earlier sign-in needs no browser, so
            // listeners hear SignedIn at once.
            if (HasCookiePrepared)
            {
                SignedIn?.Invoke();
                return;
            }

            SigningInProgress?.Invoke();
            // Built anew for each attempt from the config's client id and OAuth addresses; the
            // handlers below belong to this instance only.
            _authenticator = new OAuth2Authenticator(_config.ClientId, _config.AuthorizeUrl, _config.RedirectUrl, _config.TokenUrl);
            _authenticator.Completed += async (sender, e) =>
            {
                try
                {
                    var properties = e.Account.Properties;
                    // A missing access_token throws and ends in SigningError. A missing
                    // refresh_token gives null, so EnsureLoggedIn will later only check that
                    // session rather than renew it. No user or cookie name is known yet; SignIn
                    // fills both. No caller token exists inside an event handler, hence
                    // CancellationToken.None.
                    await SignIn(new AuthorizationInfo(null, properties["access_token"], properties.GetValueOrDefault("refresh_token"), null, null), CancellationToken.None).ConfigureAwait(false);
                }
                catch (Exception)
                {
                    // Any failure in reading the account or in SignIn, such as a 401 from the
                    // session address, is reported only through this event. The handler is async
                    // void, so nothing else sees the exception.
                    SigningError?.Invoke();
                }
            };
            _authenticator.Error += (sender, e) => SigningError?.Invoke();
            _authorizationUIService.ShowAuthorizationUI(_authenticator);
        }

        public void ContinueLogin(Uri redirectUri)
        {
            // Does nothing before the first BeginLogin; otherwise the redirect goes to the current
            // authenticator, whose Completed or Error handler above then runs.
            _authenticator?.OnPageLoading(redirectUri);
        }

        public async Task Logout(CancellationToken cancellationToken)
        {
            // The session is dropped before the request, so the app is signed out even if the
            // backend call throws or times out. The request still carries the old bearer token and
            // cookie, and a second Logout sends nothing.
            var info = AuthorizationInfo;
            AuthorizationInfo = null;
            if (info != null)
            {
                (await SendAsync(HttpMethod.Post, _config.LogoutUrl, info, null, cancellationToken).ConfigureAwait(false)).Dispose();
            }
        }

        public bool IsSsoLoginPageUrl(string url)
        {
            // This is a case-insensitive prefix match on the full absolute address, so the login
            // page with a query string or a longer path also counts; null gives false.
            return url != null && url.StartsWith(_config.LoginPageUrl.AbsoluteUri, StringComparison.OrdinalIgnoreCase);
        }

        private async Task RefreshTokens(AuthorizationInfo info, CancellationToken cancellationToken)
        {
            var form = new FormUrlEncodedContent(new Dictionary<string, string> { ["grant_type"] = "refresh_token", ["refresh_token"] = info.RefreshTokenValue });
            JObject answer;
            using (var response = await SendAsync(HttpMethod.Post, _config.TokenUrl, null, form, cancellationToken).ConfigureAwait(false))
            {
                // 400 is how an OAuth token endpoint refuses a grant, so it is treated like a 401
                // and makes EnsureLoggedIn forget the session.
                if (response.StatusCode == HttpStatusCode.BadRequest)
                {
                    throw new UnauthorizedAccessException("The refresh token was refused.");
                }
                answer = await ReadJson(response).ConfigureAwait(false);
            }
            // The new tokens are kept only once the session address accepts them. An answer
            // without refresh_token gives null, and later checks then use the session address
            // instead.
            await SignIn(new AuthorizationInfo(null, (string)answer["access_token"], (string)answer["refresh_token"], null, null), cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Keeps new tokens, the access token also as the session cookie, with the user that the
        /// backend names for them, and tells the listeners (headers, web view cookies, login screen).
        /// </summary>
        private async Task SignIn(AuthorizationInfo tokens, CancellationToken cancellationToken)
        {
            // The user lookup runs first, so a token the session address refuses throws here and
            // leaves the previous session and the listeners untouched.
            var user = await GetSessionUser(tokens, cancellationToken).ConfigureAwait(false);
            AuthorizationInfo = new AuthorizationInfo(user, tokens.AccessTokenValue, tokens.RefreshTokenValue, _config.CookieName, tokens.AccessTokenValue);
            SignedIn?.Invoke();
        }

        private async Task<string> GetSessionUser(AuthorizationInfo info, CancellationToken cancellationToken)
        {
            using (var response = await SendAsync(HttpMethod.Get, _config.SessionUrl, info, null, cancellationToken).ConfigureAwait(false))
            {
                // A successful answer without User gives null rather than throwing.
                return (string)(await ReadJson(response).ConfigureAwait(false))["User"];
            }
        }

        /// <summary>
        /// 401 becomes UnauthorizedAccessException, any other failure HttpRequestException.
        /// </summary>
        private static async Task<JObject> ReadJson(HttpResponseMessage response)
        {
            // Checked before EnsureSuccessStatusCode so that a 401 stays distinct from other
            // failures. A successful body that is not a JSON object makes JObject.Parse throw.
            if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                throw new UnauthorizedAccessException();
            }
            response.EnsureSuccessStatusCode();
            return JObject.Parse(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
        }

        /// <summary>
        /// Sends the kept session (bearer and cookie) when given; a request that outlives the
        /// client's timeout throws TimeoutException.
        /// </summary>
        private async Task<HttpResponseMessage> SendAsync(HttpMethod method, Uri url, AuthorizationInfo session, HttpContent content, CancellationToken cancellationToken)
        {
            // Headers are added only for the parts of the session that are set. A cookie-exchange
            // session sends only the cookie, and a call without a session sends neither.
            var request = new HttpRequestMessage(method, url) { Content = content };
            if (session?.AccessTokenValue != null)
            {
                request.Headers.Add("Authorization", "Bearer " + session.AccessTokenValue);
            }
            if (session?.CookiesTokenValue != null)
            {
                // Example: after SignIn, the header is the config's cookie name, "session", then
                // "=", then the access token.
                request.Headers.Add("Cookie", session.CookiesTokenId + "=" + session.CookiesTokenValue);
            }
            try
            {
                return await _httpClient.SendAsync(request, cancellationToken).ConfigureAwait(false);
            }
            catch (TaskCanceledException e) when (!cancellationToken.IsCancellationRequested)
            {
                throw new TimeoutException("The sign-in server did not answer in time.", e);
            }
        }
    }
}
