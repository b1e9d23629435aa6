/*
 * Hides the view with Gone, which also frees its layout space, when no accent colour is set, and
 * shows it otherwise.
 */
using Android.Views;
using AndroidX.Core.Content;
using AndroidX.RecyclerView.Widget;
using MvvmCross.Converters;
using LorreVo.Core.Contracts.Primitives;
using System;
using System.Globalization;

namespace LorreVo.Droid.Converters
{
    public class AccentColorToVisibilityConverter : MvxValueConverter<AccentColors?, ViewStates>
    {
        protected override ViewStates Convert(AccentColors? value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!value.HasValue)
            {
                return ViewStates.Gone;
            }

            return ViewStates.Visible;
        }
    }
}
