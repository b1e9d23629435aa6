namespace LorreVo.Core.Helpers
{
    public static class FirebaseConstants
    {
        /// <summary>
        /// Relative to CoreAppConfig.BackendUrl; the push token is posted here.
        /// </summary>
        public const string UpdateFirebaseToken = "notifications/token";
    }
}
