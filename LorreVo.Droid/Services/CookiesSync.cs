/*
 * Copies the signed-in session cookie from the authorization service into the Android WebView
 * cookie store. The constructor subscribes to SignedIn, so each sign-in pushes the current token
 * id and value for the authorization domain, and the method can also be called directly.
 */
using Android.Webkit;
using LorreVo.Core.Contracts.Services;

namespace LorreVo.Droid.Services
{
    public class CookiesSync : ICookiesSync
    {
        private readonly IAuthorizationService _authorizationService;

        public CookiesSync(IAuthorizationService authorizationService)
        {
            _authorizationService = authorizationService;
            _authorizationService.SignedIn += SynchronizeCookiesWithStorage;
        }

        public void SynchronizeCookiesWithStorage()
        {
            var cookieId = _authorizationService.AuthorizationInfo.CookiesTokenId;
            var cookieValue = _authorizationService.AuthorizationInfo.CookiesTokenValue;
            var domain = _authorizationService.AuthorizationDomain;

            CookieManager.Instance.SetCookie(domain, $"{cookieId}={cookieValue}");
            // Flush writes the cookie store to persistent storage right away.
            CookieManager.Instance.Flush();
        }
    }
}
