/*
 * Converts a bound paused flag into a colour, looking up the colour resource through the
 * application context on every conversion.
 */
using Android.Graphics;
using AndroidX.Core.Content;
using MvvmCross.Converters;
using System;
using System.Globalization;

namespace LorreVo.Droid.Converters
{
    public class PausedTimerColorConverter : MvxValueConverter<bool, Color>
    {
        protected override Color Convert(bool value, Type targetType, object parameter, CultureInfo culture)
        {
            // true gives orange_1 and false gives gray_1.
            var colorId = value ? Resource.Color.orange_1 : Resource.Color.gray_1;
            // ContextCompat.GetColor returns a packed ARGB integer, which the Color constructor
            // turns into a Color value.
            return new Color(ContextCompat.GetColor(Android.App.Application.Context, colorId));
        }
    }
}
