/*
 * Maps a nullable accent enum to a colour from the palette in AccentIdToColorConverter, wrapping
 * the enum value by the palette size. With no value it returns gray_5 when a parameter is given
 * that does not parse as true, and transparent otherwise.
 */
using Android.App;
using Android.Graphics;
using AndroidX.Core.Content;
using MvvmCross.Converters;
using LorreVo.Core.Contracts.Primitives;
using System;
using System.Globalization;

namespace LorreVo.Droid.Converters
{
    public class AccentColorToColorConverter : MvxValueConverter<AccentColors?, Color>
    {
        protected override Color Convert(AccentColors? value, Type targetType, object parameter, CultureInfo culture)
        {
            // TryParse leaves invert false when the parameter is null or not a boolean, so only
            // "true" (in any case) sets it.
            bool.TryParse(parameter?.ToString(), out var invert);

            if (!value.HasValue)
            {
                if (!invert && parameter != null)
                {
                    return new Color(ContextCompat.GetColor(Application.Context, Resource.Color.gray_5));
                }

                return Color.Transparent;
            }

            if (!value.HasValue)
            {
                return Color.Transparent;
            }

            var accentColorCount = AccentIdToColorConverter.Colors.Length;

            // With six palette colours, an enum value of 7 wraps to index 1.
            var index = (int)value.Value % accentColorCount;

            return AccentIdToColorConverter.Colors[index];
        }
    }
}
