/*
 * Turns a stock count into the localized Disponível text when it is an int above zero. Zero,
 * negatives, null or non-int values give Indisponível, and there is no reverse conversion.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

using Eldavo.RalveNix.Core.Resources;

namespace Eldavo.RalveNix.Core.Converters
{
    public class InteiroParaDisponibilidadeEstoqueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is int estoque && estoque > 0 ? AppResources.Disponível : AppResources.Indisponível;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
