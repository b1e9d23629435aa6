/*
 * Upper-cases a bound string with the thread's current culture, since ToUpper takes no argument;
 * null stays null.
 */
namespace LorreVo.Core.Converters
{
    using MvvmCross.Converters;
    using System;
    using System.Globalization;

    public class UppercaseConverter : MvxValueConverter<string, string>
    {
        protected override string Convert(string value, Type targetType, object parameter, CultureInfo culture)
        {
            return value?.ToUpper();
        }
    }
}
