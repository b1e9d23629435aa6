// Strongly typed access to Resources.resx.
using System.Resources;
using System.Runtime.CompilerServices;

namespace LorreVo.Core
{
    /// <summary>
    /// Each property is named after its resource key. Get receives the calling property's name
    /// through CallerMemberName, so AboutUsHeader looks up "AboutUsHeader". Renaming a property
    /// therefore changes the key it reads, and the resx entry must be renamed with it.
    /// </summary>
    public class Resources
    {
        /// <summary>
        /// Created once on first use. It reads the resources embedded in this assembly under the
        /// base name "LorreVo.Core.Resources", which must match the resx file's namespace and name.
        /// </summary>
        public static ResourceManager ResourceManager { get; } = new ResourceManager("LorreVo.Core.Resources", typeof(Resources).Assembly);

        /// <summary>
        /// GetString without a culture uses the current UI culture and falls back to the neutral
        /// resources. A key with no entry gives null rather than throwing.
        /// </summary>
        private static string Get([CallerMemberName] string key = null) => ResourceManager.GetString(key);

        /// <summary>
        /// Every property below reads the resource again on each access; nothing is cached here
        /// beyond what ResourceManager keeps.
        /// </summary>
        public static string AboutUsHeader => Get();
        public static string AboutUsText => Get();
        public static string AccessDenied => Get();
        public static string AndroidNotificationChannelDescriptionAppUpdates => Get();
        public static string AndroidNotificationChannelDescriptionGeneral => Get();
        public static string AndroidNotificationChannelNameAppUpdates => Get();
        public static string AndroidNotificationChannelNameGeneral => Get();
        public static string CacheDeleted => Get();
        public static string Cancel => Get();
        public static string ContactHeader => Get();
        public static string ContactUsInputPlaceholder => Get();
        public static string Copyright => Get();
        public static string DashboardSummaryTitle => Get();
        public static string EmptyBoardList => Get();
        public static string EmptyEngagementList => Get();
        public static string EmptyNotificationsMessage => Get();
        public static string EmptyZoneList => Get();
        public static string EngagementsViewTitle => Get();
        public static string Error => Get();
        public static string ErrorComparingVersions => Get();
        public static string FeedbackSubtitle => Get();
        public static string FileDownloaded => Get();
        public static string LoadError => Get();
        public static string LoginButtonLabel => Get();
        public static string LoginErrorCredentials => Get();
        public static string LoginErrorGeneric => Get();
        public static string LogoutNoInternet => Get();
        public static string MessageCannotBeEmpty => Get();
        public static string MessageContainsInappropriateChars => Get();
        public static string MessageIsTooLong => Get();
        public static string NoAccessBoard => Get();
        public static string NoAccessEngagement => Get();
        public static string NoAccessZone => Get();
        public static string NoInternet => Get();
        public static string NotificationsViewTitle => Get();
        public static string NtlmUnauthorized => Get();
        public static string PdfRedirection => Get();
        public static string PowerBiLoginGenericError => Get();
        public static string PowerBiLoginLabel => Get();
        public static string RateChartFeedback => Get();
        public static string ReportBugHeader => Get();
        public static string ReportBugInputPlaceholder => Get();
        public static string Search => Get();
        public static string SendReportError => Get();
        public static string SendReportSuccess => Get();
        public static string SessionTimeoutLogoutMessage => Get();
        public static string SettingsLabel => Get();
        public static string ShareError => Get();
        public static string ShareTitle => Get();
        public static string SlideshowTimingIncorrect => Get();
        public static string SlideshowTimingInputPlaceholder => Get();
        public static string SlideshowTimingInputTitle => Get();
        public static string SlideshowTimingLessThanZero => Get();
        public static string SlideshowTimingTooBig => Get();
        public static string TooltipKpis => Get();
        public static string TooltipNextButton => Get();
        public static string TooltipPreviousButton => Get();
        public static string TooltipRateButton => Get();
        public static string TooltipShare => Get();
        public static string UrlError => Get();
        public static string Version => Get();
        public static string WebviewGenericError => Get();
        public static string WebviewRequestTimeOut => Get();
        public static string WrongUrl => Get();
    }
}
