/*
 * Maps an EngagementView to "Dashboards" and a DashboardView to "Charts", naming what each
 * contains; any other value, null included, gives null.
 */
namespace LorreVo.Core.Converters
{
    using MvvmCross.Converters;
    using WelvaTroCommon.Model.DataViews;
    using System;
    using System.Globalization;

    /// <summary>
    /// The caption for the count that ObjectToInfoConverter shows.
    /// </summary>
    public class ObjectToLabelConverter : IMvxValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is EngagementView)
                return "Dashboards";
            else if (value is DashboardView)
                return "Charts";

            return null;
        }

        /// <summary>
        /// Binding is one-way: converting back always gives null.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
