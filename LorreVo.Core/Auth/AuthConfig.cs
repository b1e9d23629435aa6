using System;
using LorreVo.Core.Helpers;

namespace LorreVo.Auth
{
    /// <summary>
    /// Sign-in settings: the redirect comes from app.config, every address from the backend
    /// address in app.config, whose host is also the cookie domain.
    /// </summary>
    public class AuthConfig
    {
        public Uri BackendUrl { get; } = new Uri(CoreAppConfig.BackendUrl);

        public Uri RedirectUrl { get; } = new Uri(CoreAppConfig.RedirectUrl);

        /// <summary>
        /// The app's package name, which is also the redirect's scheme.
        /// </summary>
        public string ClientId => RedirectUrl.Scheme;

        /// <summary>
        /// The backend's session cookie; after an OAuth sign-in it carries the access token to the
        /// web views.
        /// </summary>
        public string CookieName => "session";

        public Uri CookieUrl => new Uri(BackendUrl, "auth/cookie");

        public Uri SessionUrl => new Uri(BackendUrl, "auth/session");

        public Uri LogoutUrl => new Uri(BackendUrl, "auth/logout");

        public Uri AuthorizeUrl => new Uri(BackendUrl, "/oauth/authorize");

        public Uri TokenUrl => new Uri(BackendUrl, "/oauth/token");

        /// <summary>
        /// Where the backend sends a page request without a live session.
        /// </summary>
        public Uri LoginPageUrl => new Uri(BackendUrl, "/account/login");

        public TimeSpan Timeout => TimeSpan.FromSeconds(Constants.RequestTimeoutIntervalInSeconds);
    }
}
