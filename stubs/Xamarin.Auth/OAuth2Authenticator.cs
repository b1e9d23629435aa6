// Stand-in of Xamarin.Auth's OAuth2Authenticator (the OAuth2 sign-in library is not served here).
namespace Xamarin.Auth
{
	public class OAuth2Authenticator
	{
	}
}
