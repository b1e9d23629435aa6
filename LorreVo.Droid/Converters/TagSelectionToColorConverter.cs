using Android.App;
using Android.Graphics;
using AndroidX.Core.Content;
using MvvmCross.Converters;
using LorreVo.Core.Contracts.Primitives;
using System;
using System.Globalization;

namespace LorreVo.Droid.Converters
{
    /// <summary>
    /// Colours a tag by its selection. A selected tag takes its accent colour through
    /// AccentColorToColorConverter, with the binding parameter passed on. An unselected tag gets
    /// the active tag colour.
    /// </summary>
    public class TagSelectionToColorConverter : MvxValueConverter<TagInfo.TagSelection, Color>
    {
        protected override Color Convert(TagInfo.TagSelection value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value.IsSelected)
            {
                AccentColors accent = value.AccentColor;
                // The call goes through the converter's public object-typed Convert, so the result
                // is cast back to Color.
                return (Color)new AccentColorToColorConverter().Convert(accent, targetType, parameter, culture);
            }

            return new Color(ContextCompat.GetColor(Application.Context, Resource.Color.comp_tag_active));
        }   
    }
}
