/*
 * Runs AuthorizationService against a freshly started backend, each test with its own temporary
 * data folder, and checks the results through the service's properties, its events and a second
 * HTTP client that checks or ends the same session. The test class is itself the authorization UI
 * service handed to AuthorizationService, so any authenticator the service would show is kept in
 * _shown, and the OAuth test plays the browser by posting the sign-in form to that authenticator's
 * address. Each backend is disposed by await using when its test ends, and the Backend collection
 * keeps these tests from running in parallel with other tests of that collection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using LorreVo.Auth;
using LorreVo.Core.Contracts.Services;
using Microsoft.AspNetCore.Builder;
using Xamarin.Auth;
using Xunit;

namespace LorreVo.Tests
{
	// J1, J4-J6, J30 against the backend stand-in on the app's fixed address.
	[Collection("Backend")]
	public class AuthTests : IAuthorizationUIService
	{
		/// <summary>
		/// Redirects are not followed, so a test can read the 302 and its Location header itself,
		/// and UseCookies is off, so the Cookie header that Other sets by hand is what gets sent;
		/// the client is static and shared by all tests.
		/// </summary>
		static readonly HttpClient Browser = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, UseCookies = false });
		readonly CancellationToken _none = CancellationToken.None;
		OAuth2Authenticator _shown;

		/// <summary>
		/// AuthorizationService calls this instead of opening a browser; keeping the authenticator
		/// lets OAuthSignIn read its sign-in address and lets CookieSignIn check that no
		/// authenticator was shown.
		/// </summary>
		void IAuthorizationUIService.ShowAuthorizationUI(OAuth2Authenticator auth, string redirectUrl) => _shown = auth;

		static Task<WebApplication> StartBackend(params string[] options)
		{
			// A new folder for each call, so each backend starts from its own data folder rather
			// than one left behind by another test.
			var data = Path.Combine(Path.GetTempPath(), "lorrevo-auth-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(data);
			// The given options come first, then the data option, for example ["--oauth-only",
			// "--data", folder].
			return Backend.Server.StartAsync([.. options, "--data", data]);
		}

		// Another client of the backend with the same session: checks it (GET) or ends it (POST).
		static async Task<HttpStatusCode> Other(HttpMethod method, string header, string value)
		{
			// GET checks the session and any other method ends it; the tests only use Get and
			// Post.
			var request = new HttpRequestMessage(method, method == HttpMethod.Get ? "http://127.0.0.1:5080/api/auth/session" : "http://127.0.0.1:5080/api/auth/logout");
			request.Headers.Add(header, value);
			return (await Browser.SendAsync(request)).StatusCode;
		}

		// Cookie exchange: wrong and good credentials, the session check before, during and after the backend ended the session.
		[Fact]
		public async Task CookieSignIn()
		{
			await using var backend = await StartBackend();
			var auth = new AuthorizationService(new AuthConfig(), this);
			// Before any exchange there is no session, so both the check and a wrong password end
			// in UnauthorizedAccessException, and no cookie may be kept afterwards.
			await Assert.ThrowsAsync<UnauthorizedAccessException>(() => auth.EnsureLoggedIn(_none));
			await Assert.ThrowsAsync<UnauthorizedAccessException>(() => auth.ExchangeCredentialsForCookiesToken("anna", "wrong", _none));
			Assert.False(auth.HasCookiePrepared);

			await auth.ExchangeCredentialsForCookiesToken("anna", "anna-pass", _none);
			Assert.True(auth.HasCookiePrepared);
			Assert.False(auth.UsesOAuth);
			// The user and the cookie's name; the name is fixed here, and the value is joined to
			// it below to form the Cookie header.
			Assert.Equal(("anna", "session"), (auth.AuthorizationInfo.User, auth.AuthorizationInfo.CookiesTokenId));
			await auth.EnsureLoggedIn(_none);
			var signedIn = 0;
			auth.SignedIn += () => signedIn++;
			// With a cookie already prepared, BeginLogin signs in at once: SignedIn fires exactly
			// once before BeginLogin returns, and no authenticator reaches ShowAuthorizationUI.
			auth.BeginLogin();
			Assert.Equal(1, signedIn);
			Assert.Null(_shown);

			var cookie = "session=" + auth.AuthorizationInfo.CookiesTokenValue;
			Assert.Equal(HttpStatusCode.OK, await Other(HttpMethod.Get, "Cookie", cookie));
			// Ending the session from the other client must make the service's next check fail and
			// drop its cookie.
			await Other(HttpMethod.Post, "Cookie", cookie);
			await Assert.ThrowsAsync<UnauthorizedAccessException>(() => auth.EnsureLoggedIn(_none));
			Assert.False(auth.HasCookiePrepared);
		}

		// Logout ends the session at the backend and forgets it in the app.
		[Fact]
		public async Task Logout()
		{
			await using var backend = await StartBackend();
			var auth = new AuthorizationService(new AuthConfig(), this);
			await auth.ExchangeCredentialsForCookiesToken("bob", "bob-pass", _none);
			var cookie = "session=" + auth.AuthorizationInfo.CookiesTokenValue;
			await auth.Logout(_none);
			Assert.Null(auth.AuthorizationInfo);
			// The old cookie must be refused by the backend, not just forgotten by the app.
			Assert.Equal(HttpStatusCode.Unauthorized, await Other(HttpMethod.Get, "Cookie", cookie));
			await Assert.ThrowsAsync<UnauthorizedAccessException>(() => auth.EnsureLoggedIn(_none));
		}

		// OAuth when the backend has no cookie exchange: sign-in in the browser, the redirect, tokens renewed, then the session's end.
		[Fact]
		public async Task OAuthSignIn()
		{
			await using var backend = await StartBackend("--oauth-only");
			var auth = new AuthorizationService(new AuthConfig(), this);
			// With --oauth-only the credential exchange does not throw; it switches the service to
			// OAuth without preparing a cookie.
			await auth.ExchangeCredentialsForCookiesToken("anna", "anna-pass", _none);
			Assert.True(auth.UsesOAuth);
			Assert.False(auth.HasCookiePrepared);
			var events = new List<string>();
			var signedIn = new TaskCompletionSource();
			auth.SigningInProgress += () => events.Add("progress");
			auth.SigningError += () => events.Add("error");
			auth.SignedIn += () => { events.Add("signed in"); signedIn.TrySetResult(); };
			auth.BeginLogin();
			// An error redirect comes first: it must raise SigningError and still leave this
			// sign-in open for the real redirect that follows.
			auth.ContinueLogin(new Uri("com.fentavio.cis.rapport:/oauth2redirect?error=access_denied"));
			var form = new FormUrlEncodedContent(new Dictionary<string, string> { ["username"] = "anna", ["password"] = "anna-pass" });
			// GetUI ignores its context in the stub, and DataString is the authorize address with
			// the client id, redirect and state; posting the credentials there is answered with a
			// redirect that carries the code.
			var page = await Browser.PostAsync(_shown.GetUI(null).DataString, form);
			Assert.Equal(HttpStatusCode.Redirect, page.StatusCode);
			auth.ContinueLogin(page.Headers.Location);
			// The token request runs in the background after the redirect, so the test waits for
			// SignedIn, giving up after ten seconds.
			await signedIn.Task.WaitAsync(TimeSpan.FromSeconds(10));
			// Progress is reported once, the error redirect adds one error, and the later good
			// redirect adds the sign-in, in that order.
			Assert.Equal(["progress", "error", "signed in"], events);
			Assert.Equal("anna", auth.AuthorizationInfo.User);
			// Here the cookie's name comes from the tokens rather than being fixed, so both parts
			// are read from AuthorizationInfo.
			Assert.Equal(HttpStatusCode.OK, await Other(HttpMethod.Get, "Cookie", auth.AuthorizationInfo.CookiesTokenId + "=" + auth.AuthorizationInfo.CookiesTokenValue));

			var access = auth.AuthorizationInfo.AccessTokenValue;
			await auth.EnsureLoggedIn(_none);
			// EnsureLoggedIn renews the tokens in OAuth mode, so the access token must differ
			// afterwards.
			Assert.NotEqual(access, auth.AuthorizationInfo.AccessTokenValue);
			// Ending the session with the bearer token must make the next check fail.
			await Other(HttpMethod.Post, "Authorization", "Bearer " + auth.AuthorizationInfo.AccessTokenValue);
			await Assert.ThrowsAsync<UnauthorizedAccessException>(() => auth.EnsureLoggedIn(_none));
		}
	}
}
