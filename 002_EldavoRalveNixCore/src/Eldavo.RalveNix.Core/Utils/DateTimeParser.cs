/*
 * Parses and formats user-info dates in the fixed pt-BR pattern dd/MM/yyyy HH:mm:ss, so both
 * directions use the same text form.
 */
using System;
using System.Globalization;

namespace Eldavo.RalveNix.Core.Utils
{
    public static class DateTimeParser
    {
        static readonly CultureInfo PtBrCulture = new CultureInfo("pt-BR");

        public static DateTime ParseUserInfoDate(string dateText)
        {
            if (DateTime.TryParseExact(dateText, "dd/MM/yyyy HH:mm:ss", PtBrCulture, DateTimeStyles.None, out var result))
                return result;

            // Text that does not match the pattern exactly, including null, gives
            // DateTime.MinValue instead of throwing.
            return DateTime.MinValue;
        }
        public static string TransformarUserInfoDate(DateTime date)
        {
            return date.ToString("dd/MM/yyyy HH:mm:ss", PtBrCulture);
        }
    }
}
