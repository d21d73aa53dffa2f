/*
 * Shows the absolute value of a decimal as Brazilian-formatted text. The converter parameter sets
 * how many decimal places to show.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Eldavo.RalveNix.Core.Converters
{
    public class ValorAbsolutoParaTextoConverter : IValueConverter
    {
        /// <summary>
        /// Shared pt-BR culture, so formatting ignores the culture passed in. Example: -1234.5 with
        /// no parameter gives "1.234,50".
        /// </summary>
        static readonly CultureInfo _ptBrCulture = new CultureInfo("pt-BR");

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            decimal? valor = value as decimal?;
            string arg = parameter as string;
            // A missing or blank parameter means 2 places. A parameter that is not a number makes
            // int.Parse throw.
            int decimais = string.IsNullOrWhiteSpace(arg) ? 2 : int.Parse((string)parameter);

            // A value that is not a decimal, including null, is treated as 0.
            return Math.Abs(valor.GetValueOrDefault()).ToString($"N{decimais}", _ptBrCulture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return new object();
        }
    }
}
