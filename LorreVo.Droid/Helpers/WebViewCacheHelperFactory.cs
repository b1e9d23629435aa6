using Android.App;
using LorreVo.Core.Contracts.Primitives;
using LorreVo.Core.Contracts.Services;

namespace LorreVo.Droid.Helpers
{
    /// <summary>
    /// WebView cache helper factory class.
    /// </summary>
    /// <seealso cref="LorreVo.Core.Contracts.Services.IWebViewCacheHelperFactory" />
    public class WebViewCacheHelperFactory : IWebViewCacheHelperFactory
    {
        /// <summary>
        /// This is kept only to pass to every helper this factory creates.
        /// </summary>
        private readonly IXamarinEssentials _xamarinEssentials;

        /// <summary>
        /// Initializes a new instance of the <see cref="WebViewCacheHelperFactory" /> class.
        /// </summary>
        /// <param name="xamarinEssentials">The Xamarin Essentials interface to access testable methods.</param>
        public WebViewCacheHelperFactory(IXamarinEssentials xamarinEssentials)
        {
            _xamarinEssentials = xamarinEssentials;
        }

        /// <inheritdoc />
        public IWebViewCacheHelper Create(ChartInfo chart, System.Threading.CancellationToken cancellationToken)
        {
            // Each call builds a separate helper for its own chart and token. The application
            // context is passed, not an activity, so the helper is not tied to a screen.
            return new WebViewCacheHelper(Application.Context, chart, _xamarinEssentials, cancellationToken);
        }
    }
}
