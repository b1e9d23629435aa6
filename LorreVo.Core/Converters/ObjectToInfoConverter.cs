/*
 * Untyped binding converter that shows a count as text: the dashboard count of an EngagementView
 * or the chart count of a DashboardView.
 */
namespace LorreVo.Core.Converters
{
    using MvvmCross.Converters;
    using WelvaTroCommon.Model;
    using WelvaTroCommon.Model.DataViews;
    using LorreVo.Core.Contracts;
    using System;
    using System.Globalization;

    public class ObjectToInfoConverter : IMvxValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is EngagementView engagement)
                return engagement.DashboardsCount.ToString();
            else if (value is DashboardView dashboard)
                return dashboard.ChartsCount.ToString();

            // Any other value, including null, yields null.
            return null;
        }

        /// <summary>
        /// Conversion is one-way; every value sent back gives null.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
