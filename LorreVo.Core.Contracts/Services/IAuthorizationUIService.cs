/*
 * Shows login UI for a Xamarin.Auth OAuth2 authenticator, with an optional redirect URL.
 */
using Xamarin.Auth;

namespace LorreVo.Core.Contracts.Services
{
	public interface IAuthorizationUIService
	{
		void ShowAuthorizationUI(OAuth2Authenticator auth, string redirectUrl = null);
	}
}
