namespace LorreVo.Core.Constants
{
    /// <summary>
    /// Values of Xamarin.Essentials.AppTheme, compared with an int theme id.
    /// </summary>
    public static class SystemThemes
    {
        public const int Dark = 2;
    }
}
