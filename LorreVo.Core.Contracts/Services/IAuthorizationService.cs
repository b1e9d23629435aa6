/*
 * Sign-in contract, either interactive, started by BeginLogin and resumed with the redirect URI,
 * or by exchanging a login and password for a cookie token. It exposes the resulting tokens and
 * raises events as signing in proceeds, succeeds or fails.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using LorreVo.Core.Contracts.Primitives;

namespace LorreVo.Core.Contracts.Services
{
	public interface IAuthorizationService
	{
		string AuthorizationDomain { get; }
		AuthorizationInfo AuthorizationInfo { get; }
	  bool HasCookiePrepared { get; }
		void BeginLogin();
		void ContinueLogin(Uri redirectUri);
		Task Logout(CancellationToken cancellationToken);
		Task ExchangeCredentialsForCookiesToken(string login, string password, CancellationToken cancellationToken);
		Task EnsureLoggedIn(CancellationToken cancellationToken);
		bool IsSsoLoginPageUrl(string url);

	  event Action SignedIn;
	  event Action SigningError;
	  event Action SigningInProgress;
	  bool UsesOAuth { get; }
	}
}
