/*
 * Holds app-wide constant values: animation frame ranges, notification and storage keys, external
 * sign-in addresses, a message length limit and request timeouts. It also holds CoreAppConfig,
 * whose static properties return configured values such as the backend URL and the web app root.
 * ValidateMessage reads the message limit, and UrlGeneratorAndParser and WebRequestService read
 * CoreAppConfig.
 */
using System;

namespace LorreVo.Core.Helpers
{
    public static class Constants
    {
        public const int ProgressBarAnimationLoopStartFrame = 0;
        public const int ProgressBarAnimationLoopEndFrame = 119;
        public const int ProgressBarAnimationOkStartFrame = 239;
        public const int ProgressBarAnimationOkEndFrame = 386;
        public const int ProgressBarAnimationErrorStartFrame = 656;
        public const int ProgressBarAnimationErrorEndFrame = 841;

        public const int MinimumListItemsForSearch = 1;

        public const string NotificationKeyAppUpdate = "app-update";
        public const string NotificationKeyGeneral = "app-notification-general";

        public const string NotificationVMRequestKey = "MvxLaunchDataNotification";

        public const string NotificationsDataPath = ":/notifications";

        public const string StorageKeyUserLogin = "UserLogin";
        public const string StorageKeyUserPassword = "UserPassword";
        public const string PreferencesLogoutManual = "LogoutManual";
        public const string StorageKeyFirebaseToken = "FirebaseToken";
        public const string StorageKeyNotificationsLastCheckedDate = "NotificationsLastCheckedDate";

        public const string ChartDetailsTooltipsShown = "ChartDetailsTooltipsShown";
        public const string DashboardSummaryTooltipsShown = "DashboardSummaryTooltipsShown";

        public const string IsRootView = "IsRootView"; // ViewPage has a indication as to whether it is root of its tab or not

        public const string SQLiteEncryptionKeyName = "SQLiteEncryptionKey";

        public const string oAuthDataPath = ":/oauth2redirect"; // :/ indicates it is a root of a not web (android, ios, ...) application URL

        public const string NtlmHostDomain = "ntlm-host.example";

        /// <summary>
        /// Built from the backend URL by standard Uri resolution when Constants is first
        /// initialised. A backend URL ending in '/' keeps its path and gains
        /// staticresources/icons/, while one without the trailing slash loses its last path
        /// segment. Reading the const members above does not trigger this initialisation.
        /// </summary>
        public static readonly Uri IconsBaseUrl = new Uri(new Uri(CoreAppConfig.BackendUrl), "staticresources/icons/");

        public const string PowerBiUrl = "https://app.powerbi.com/";

        public const string PowerBiSuccessfulRedirectionUrl = "https://app.powerbi.com/autoAuthLogin.cshtml";

        public const string PowerBiLoginRedirectionUri = "https://powerbi.microsoft.com/landing/signin";

        public const string PowerBiSuccessfulKMSIRedirectionUrl = "https://login.microsoftonline.com/kmsi";

        /// <summary>
        /// ValidateMessage accepts exactly this many characters: a 1000-character message passes
        /// and a 1001-character message is rejected as too long.
        /// </summary>
        public const int LimitOfCharactersInReportMessage = 1000;
        
        /// <summary>
        /// Both timeout constants express the same 60 seconds (60 × 1000 = 60_000 ms), so changing
        /// one without the other leaves them disagreeing.
        /// </summary>
        public const double RequestTimeoutIntervalInSeconds = 60;
        public const int RequestTimeoutIntervalInMiliSeconds = 60_000;
    }

    /// <summary>
    /// Each property calls Default.Get(), which is keyed by the calling property's name.
    /// </summary>
    public class CoreAppConfig : Contracts.Helpers.AppConfig<CoreAppConfig>
    {
        /// <summary>
        /// Each getter calls Default.Get() on every access, so nothing is cached here.
        /// WebRequestService and IconsBaseUrl read BackendUrl, and UrlGeneratorAndParser reads
        /// WebAppRoot once into a static field.
        /// </summary>
        public static string BackendUrl => Default.Get();

        public static string WebAppRoot => Default.Get();

        public static string Login => Default.Get();

        public static string PasswordBase64 => Default.Get();

        public static string RedirectUrl => Default.Get();

        public static string LogsEmail => Default.Get();

        public static string SmaasInfoEmail => Default.Get();
    }
}
