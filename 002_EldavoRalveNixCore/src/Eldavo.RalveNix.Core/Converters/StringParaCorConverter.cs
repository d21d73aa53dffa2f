/*
 * Turns a string into a Xamarin.Forms Color for bindings. A null or empty value gives
 * Color.Default, the word "Transparente" gives Color.Transparent, and any other text is parsed as
 * a hex colour. Converting back always returns null.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Eldavo.RalveNix.Core.Converters
{
    public class StringParaCorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value becomes "", so it takes the Color.Default case instead of reaching
            // FromHex.
            switch (value?.ToString() ?? "")
            {
                case "":
                    return Color.Default;
                case "Transparente":
                    return Color.Transparent;
                default:
                    return Color.FromHex(value.ToString());
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
