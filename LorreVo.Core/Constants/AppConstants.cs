namespace LorreVo.Core.Constants
{
    public static class AppConstants
    {
        /// <summary>
        /// Android API level up to which the battery saver turns the dark theme on.
        /// </summary>
        public const int BatterySaverDarkThemeMaxApiLevel = 28;
    }
}
