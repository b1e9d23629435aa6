/*
 * Holds a static palette of six accent colours resolved from resources by Init, and maps an
 * integer id onto it by wrapping modulo the palette size. Init must run before this Convert or the
 * one in AccentColorToColorConverter, since both read Colors.
 */
using Android.Content;
using Android.Graphics;
using MvvmCross.Converters;
using System;
using System.Globalization;
                
namespace LorreVo.Droid.Converters
{
    public class AccentIdToColorConverter : MvxValueConverter<int, Color>
    {
        internal static Color[] Colors;

        private static readonly int[] ColorIds =
        {
            Resource.Color.accent_orange,
            Resource.Color.accent_blue,
            Resource.Color.accent_green,
            Resource.Color.accent_purple,
            Resource.Color.accent_magenta,
            Resource.Color.accent_blue_light
        };

        public static void Init(Context context)
        {
            Colors = new Color[ColorIds.Length];
            for (var i = 0; i < Colors.Length; i++)
            {
                // Colours are resolved against the context's theme, so themed colour resources
                // take that theme's values.
                Colors[i] = context.Resources.GetColor(ColorIds[i], context.Theme);
            }
        }

        protected override Color Convert(int value, Type targetType, object parameter, CultureInfo culture)
        {
            var accentColorCount = ColorIds.Length;

            // Ids wrap around the palette: 8 % 6 = 2 picks the third colour, accent_green.
            var index = value % accentColorCount;

            return Colors[index];
        }
    }
}
