/*
 * Maps a bound boolean to one of two single-character glyph strings, picking the first when the
 * value is true. ConvertBack returns null, so the binding only flows one way.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Eldavo.RalveNix.Core.Converters
{
    public class BooleanParaIconeLidoConverter : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            // The direct cast throws if the value is null or not a boolean.
            var lido = (bool)value;

            if (lido)
                return "\uF2B7";
            else
                return "\uE825";
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
