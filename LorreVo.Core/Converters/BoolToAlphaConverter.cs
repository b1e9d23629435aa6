/*
 * Maps a bound boolean to an opacity value for MvvmCross bindings: false gives 0.35 and true gives
 * full opacity 1.
 */
using System;
using System.Globalization;
using MvvmCross.Converters;

namespace LorreVo.Core.Converters
{
    public class BoolToAlphaConverter : MvxValueConverter<bool, float>
    {
        protected override float Convert(bool value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == false)
            {
                return 0.35f;
            }

            return 1;
        }
    }
}
