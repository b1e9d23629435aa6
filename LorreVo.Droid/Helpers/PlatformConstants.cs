using System;
using MvvmCross.Base;
using Android.Views;
using LorreVo.Core.Constants;
using LorreVo.Core;

namespace LorreVo.Droid.Helpers
{
    /// <summary>
    /// This constant holder will keep all the static dependencies in one place.
    /// </summary>
    public static class PlatformConstants
    {
        /// <summary>
        /// Progress bar animation speed (in fps).
        /// </summary>
        public const float ProgressBarSpeed = 1.5f;

        /// <summary>
        /// Gets the min-width in dp that counts as a tablet size.
        /// </summary>
        public const int TabletMinWidthDp = 600;

        /// <summary>
        /// APP_UPDATE_CHANNEL_ID.
        /// </summary>
        public const string APP_UPDATE_CHANNEL_ID = "1001";

        /// <summary>
        /// GENERAL_NOTIFICATIONS_CHANNEL_ID.
        /// </summary>
        public const string GENERAL_NOTIFICATIONS_CHANNEL_ID = "1011";

        /// <summary>
        /// PlayStorePackageUrl
        /// </summary>
        public const string PlayStorePackageUrl = "https://play.google.com/store/apps/details?id=com.example.reportapp";

        /// <summary>
        /// OriginalPackageName.
        /// </summary>
        public const string OriginalPackageName = "com.example.reportapp";

        /// <summary>
        /// The data host for applications' deeplinks.
        /// </summary>
        public const string DataHost = "reportapp.example";

        /// <summary>
        /// The data schema for applications' deeplinks.
        /// </summary>
        public const string DataSchema = "com.example.reportapp";

        /// <summary>
        /// Check the pdf's loads with any error.
        /// </summary>
        public const double PdfRedirectionTimeoutIntervalInSeconds = 5;

        /// <summary>
        /// Check the pdf's loads with any error in miliseconds.
        /// </summary>
        public const int PdfRedirectionTimeoutIntervalInMiliSeconds = 5000;

        /// <summary>
        /// The download link URL for updating application.
        /// </summary>
        public const string UpdatesDownloadURL = "https://play.google.com/store/apps/details?id=com.example.reportapp&gl=PL";

        /// <summary>
        /// Gets the application center identifier.
        /// </summary>
        public static string AppCenterId = "<app-center-app-secret>";

        /// <summary>
        /// As a static field, this is read from the resources once, on first use of this class. A
        /// later culture change does not update it.
        /// </summary>
        public static string LoginButtonLabel = Resources.LoginButtonLabel;
    }
}
