/*
 * Maps a bound bool to one of two integers passed as a Tuple<int,int> binding parameter, returned
 * as a float.
 */
namespace LorreVo.Core.Converters
{
    using MvvmCross.Converters;
    using MvvmCross.ViewModels;
    using WelvaTroCommon.Model;
    using WelvaTroCommon.Model.DataViews;
    using System;
    using System.Globalization;

    public class BoolToIntConverter : MvxValueConverter<bool, float>
    {
        protected override float Convert(bool value, Type targetType, object parameter, CultureInfo culture)
        {
            Tuple<int,int> valueParams = parameter as Tuple<int,int>;

            if (valueParams != null)
            {
                return value ? valueParams.Item1 : valueParams.Item2;
            }
            // Reached when the parameter is null or not a Tuple<int,int>, whatever the bool.
            return 0;
        }
    }
}
