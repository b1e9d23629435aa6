/*
 * Formats a bound DateTime as a short date using the invariant culture (month/day/year), ignoring
 * the culture and parameter the binding passes.
 */
namespace LorreVo.Core.Converters
{
    using MvvmCross.Converters;
    using System;
    using System.Globalization;

    public class DatetimeToStringConverter : MvxValueConverter<DateTime, string>
    {
        protected override string Convert(DateTime value, Type targetType, object parameter, CultureInfo culture)
        {
            return value.ToString("d", DateTimeFormatInfo.InvariantInfo);
        }
    }
}
