/*
 * Turns a name into an uppercase two-letter shortcut: the first letters of its first two words, or
 * the first two characters of a single word.
 */
namespace LorreVo.Core.Converters
{
    using MvvmCross.Converters;
    using System;
    using System.Globalization;

    public class NameToShortcutConverter : MvxValueConverter<string, string>
    {
        protected override string Convert(string value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return null;

            var chunks = value.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            string result = string.Empty;

            if (chunks.Length == 0)
                return result;

            // For example "blue sky river" gives "BS"; words past the second are ignored.
            if (chunks.Length > 1)
            {
                result = chunks[0].Substring(0, 1) +
                    chunks[1].Substring(0, 1);
            }
            else
            {
                // A one-letter word is returned whole, so "x" becomes "X".
                result = chunks[0].Length > 1 ?
                    chunks[0].Substring(0, 2) :
                    chunks[0];
            }

            return result.ToUpper();
        }
    }
}
