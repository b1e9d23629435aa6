// Stand-in of Xamarin.Auth's OAuth2Authenticator (the OAuth2 sign-in library is not served here).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;

namespace Xamarin.Auth
{
	/// <summary>Authorization-code sign-in: the UI opens the authorize address in the device's browser; the redirect's code is exchanged at the token address.</summary>
	public class OAuth2Authenticator
	{
		static readonly HttpClient Http = new HttpClient();

		readonly string _clientId;
		readonly Uri _authorizeUrl;
		readonly Uri _redirectUrl;
		readonly Uri _accessTokenUrl;
		readonly string _state = Guid.NewGuid().ToString("N");

		/// <summary>
		/// Never read in this stub; Xamarin.Auth clears the web view's cookies before sign-in when
		/// this is set.
		/// </summary>
		public bool ClearCookiesBeforeLogin { get; set; }

		public event EventHandler<AuthenticatorCompletedEventArgs> Completed;
		public event EventHandler<AuthenticatorErrorEventArgs> Error;

		public OAuth2Authenticator(string clientId, Uri authorizeUrl, Uri redirectUrl, Uri accessTokenUrl)
		{
			_clientId = clientId;
			_authorizeUrl = authorizeUrl;
			_redirectUrl = redirectUrl;
			_accessTokenUrl = accessTokenUrl;
		}

		Uri InitialUrl => new Uri(_authorizeUrl + "?client_id=" + Uri.EscapeDataString(_clientId) + "&redirect_uri=" + Uri.EscapeDataString(_redirectUrl.OriginalString) + "&response_type=code&state=" + _state);

		/// <summary>The sign-in UI: the authorize address, opened in the device's browser.</summary>
		public Android.Content.Intent GetUI(Android.Content.Context context) => new Android.Content.Intent(Android.Content.Intent.ActionView, Android.Net.Uri.Parse(InitialUrl.AbsoluteUri));

		/// <summary>Called with each address the sign-in reaches; the redirect address finishes the sign-in.</summary>
		public void OnPageLoading(Uri url)
		{
			if (!url.OriginalString.StartsWith(_redirectUrl.OriginalString, StringComparison.OrdinalIgnoreCase))
				return;
			if (CustomTabsConfiguration.CustomTabsClosingMessage != null)
				Stubs.Phone.Show(CustomTabsConfiguration.CustomTabsClosingMessage);
			var query = url.Query.TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries)
				.Select(p => p.Split('=', 2)).ToDictionary(p => Uri.UnescapeDataString(p[0]), p => p.Length > 1 ? Uri.UnescapeDataString(p[1].Replace('+', ' ')) : "");
			if (query.TryGetValue("error", out var error))
				OnError(error);
			else if (!query.TryGetValue("state", out var state) || state != _state || !query.TryGetValue("code", out var code))
				OnError("The redirect does not answer this sign-in.");
			else
				_ = RequestTokens(code);
		}

		async Task RequestTokens(string code)
		{
			try
			{
				var form = new FormUrlEncodedContent(new Dictionary<string, string>
				{
					["grant_type"] = "authorization_code", ["code"] = code, ["redirect_uri"] = _redirectUrl.OriginalString, ["client_id"] = _clientId,
				});
				using var response = await Http.PostAsync(_accessTokenUrl, form).ConfigureAwait(false);
				var text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
				if (!response.IsSuccessStatusCode)
				{
					OnError($"The token request was answered {(int)response.StatusCode}: {text}");
					return;
				}
				var properties = JsonDocument.Parse(text).RootElement.EnumerateObject().ToDictionary(p => p.Name, p => p.Value.ToString());
				Completed?.Invoke(this, new AuthenticatorCompletedEventArgs(new Account(properties)));
			}
			catch (Exception e)
			{
				OnError(e.Message);
			}
		}

		void OnError(string message) => Error?.Invoke(this, new AuthenticatorErrorEventArgs(message));
	}

	public class Account
	{
		public Account(Dictionary<string, string> properties) => Properties = properties;

		public Dictionary<string, string> Properties { get; }
	}

	public class AuthenticatorCompletedEventArgs : EventArgs
	{
		public AuthenticatorCompletedEventArgs(Account account) => Account = account;

		public Account Account { get; }
	}

	public class AuthenticatorErrorEventArgs : EventArgs
	{
		public AuthenticatorErrorEventArgs(string message) => Message = message;

		public string Message { get; }
	}

	public static class CustomTabsConfiguration
	{
		/// <summary>Text shown when the browser tab closes; null shows none.</summary>
		public static string CustomTabsClosingMessage { get; set; }
	}
}
