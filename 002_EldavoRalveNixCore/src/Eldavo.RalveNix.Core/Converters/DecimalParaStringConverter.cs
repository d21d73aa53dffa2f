/*
 * Converts in both directions between decimals and pt-BR number text, with the converter parameter
 * giving the number of decimal places.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Eldavo.RalveNix.Core.Converters
{
    public class DecimalParaStringConverter : IValueConverter
    {
        private static readonly CultureInfo _ptBrCulture = new CultureInfo("pt-BR");

        public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            decimal? valor = value as decimal?;
            string stringParam = parameter as string;

            // A blank parameter means 2 places, and any other parameter must parse as an integer
            // or int.Parse throws. For example, 1234.5 with parameter "3" gives "1.234,500".
            int decimais = string.IsNullOrWhiteSpace(stringParam) ? 2 : int.Parse(parameter as string);

            // Null or non-decimal input is shown as zero with the same number of places, not as
            // empty text.
            return !valor.HasValue
                ?
                    0m.ToString($"N{decimais}", _ptBrCulture)
                :
                    valor.Value.ToString($"N{decimais}", _ptBrCulture);
         }

        public object ConvertBack(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            var valorString = value as string;

            // Blank or unparsable text becomes 0. Text is read with pt-BR separators, so "1.234,5"
            // returns 1234.5.
            return string.IsNullOrWhiteSpace(valorString) ? 0
                : decimal.TryParse(valorString, System.Globalization.NumberStyles.Number, _ptBrCulture.NumberFormat, out decimal valorConvertido) ? valorConvertido
                : 0;
        }
    }
}
