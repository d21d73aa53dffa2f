/*
 * Turns the sign of a decimal into the Portuguese word "mais" or "menos" for display next to an
 * unsigned amount.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Eldavo.RalveNix.Core.Converters
{
    public class ValorComSinalParaPalavraConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            decimal? valor = value as decimal?;

            // Null or non-decimal input counts as non-negative.
            if (!valor.HasValue)
                return "mais";

            // Zero counts as "mais"; only strictly negative values give "menos".
            return valor >= 0 ? "mais" : "menos";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return new object();
        }
    }
}
