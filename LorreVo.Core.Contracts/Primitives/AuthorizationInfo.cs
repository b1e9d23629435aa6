/*
 * Read-only holder for a signed-in user's access and refresh tokens, plus a cookie token id and
 * value, all set once in the constructor.
 */
namespace LorreVo.Core.Contracts.Primitives
{
	public class AuthorizationInfo
	{
		public string User { get; }
		public string AccessTokenValue { get; }
		public string RefreshTokenValue { get; }
		public string CookiesTokenId { get; }
		public string CookiesTokenValue { get; }

		public AuthorizationInfo(string user, string accessTokenValue, string refreshTokenValue, string cookiesTokenId, string cookiesTokenValue)
		{
			User = user;
			AccessTokenValue = accessTokenValue;
			RefreshTokenValue = refreshTokenValue;
			CookiesTokenId = cookiesTokenId;
			CookiesTokenValue = cookiesTokenValue;
		}
	}
}
