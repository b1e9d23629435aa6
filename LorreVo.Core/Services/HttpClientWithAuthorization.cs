/*
 * An HttpClient that rewrites its default Authorization and Cookie headers each time the
 * authorization service raises SignedIn. Later requests then carry the current sign-in tokens.
 * Until the first SignedIn event, no such headers are set.
 */
using System.Net.Http;
using LorreVo.Core.Contracts.Services;

namespace LorreVo.Core.Services
{
    public class HttpClientWithAuthorization : HttpClient, IHttpClientWithAuthorization
    {
        private readonly IAuthorizationService _authorizationService;
        public HttpClient HttpClient => this;

        public HttpClientWithAuthorization(IAuthorizationService authorizationService)
        {
            _authorizationService = authorizationService;
            _authorizationService.SignedIn += Update;
         
        }

       

        private void Update()
        {
            var cookiesTokenId = _authorizationService.AuthorizationInfo?.CookiesTokenId;
            var cookiesTokenValue = _authorizationService.AuthorizationInfo?.CookiesTokenValue;
            var accessTokenValue = _authorizationService.AuthorizationInfo?.AccessTokenValue;

            // Removing the old headers first keeps repeated sign-ins from adding duplicate values.
            // Missing authorization info clears both headers.
            this.DefaultRequestHeaders.Remove("Authorization");
            this.DefaultRequestHeaders.Remove("Cookie");

            if (accessTokenValue != null)
            {
                this.DefaultRequestHeaders.Add("Authorization", "Bearer " + accessTokenValue);
            }
            if (cookiesTokenId != null && cookiesTokenValue != null)
            {
                // For example, an id of sid and a value of abc give the header sid=abc;.
                this.DefaultRequestHeaders.Add("Cookie", cookiesTokenId + "=" + cookiesTokenValue + ";");
            }
        }
    }
}
