/*
 * Negates a bool in both directions. Null, non-bool values and false all convert to true.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Eldavo.RalveNix.Core.Converters
{
    public class BooleanInvertidoConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool valor && valor);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool valor && valor);
        }
    }
}
