/*
 * Returns the active tag colour for true and the normal tag background colour for false, looked up
 * through the application context on every call.
 */
using Android.App;
using Android.Graphics;
using AndroidX.Core.Content;
using MvvmCross.Converters;
using System;
using System.Globalization;

namespace LorreVo.Droid.Converters
{
    public class BoolToColorConverter : MvxValueConverter<bool, Color>
    {
        protected override Color Convert(bool value, Type targetType, object parameter, CultureInfo culture)
        {
            var colorId = value
                ? Resource.Color.comp_tag_active
                : Resource.Color.comp_tag_bg_normal;
            return new Color(ContextCompat.GetColor(Application.Context, colorId));
        }
    }
}
