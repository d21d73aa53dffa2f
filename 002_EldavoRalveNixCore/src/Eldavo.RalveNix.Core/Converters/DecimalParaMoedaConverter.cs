/*
 * Formats a bound decimal as two-decimal currency, using one culture shared by all instances
 * through a static field that InformarCulture sets. Null or non-decimal input shows a dash.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Eldavo.RalveNix.Core.Converters
{
    public class DecimalParaMoedaConverter : IValueConverter
    {
        private static CultureInfo ptBrCulture;
        public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            decimal? valor = value as decimal?;
            if (!valor.HasValue)
            {
                return "-";
            }

            // Until InformarCulture has been called the culture field is null, and ToString then
            // falls back to the current culture.
            return valor.Value.ToString("C2", ptBrCulture);
        }

        public static void InformarCulture(CultureInfo culture)
        {
            ptBrCulture = culture;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            return new object();
        }
    }
}
