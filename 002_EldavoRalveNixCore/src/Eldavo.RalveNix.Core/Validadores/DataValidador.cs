/*
 * Checks whether a day and a month form a real calendar date by parsing them under pt-BR with a
 * fixed leap year, so 29/02 is accepted.
 */
using System;
using System.Globalization;

namespace Eldavo.RalveNix.Core.Validadores
{
    public class DataValidador : IDataValidador
    {
        private const string anoBisextoPadrão = "2020";
        public bool DiaEMêsEstãoVálidos(string dia, string mês)
        {
            var dataComAnoBisexto = dia + "/" + mês + "/" + anoBisextoPadrão;

            DateTime.TryParse(dataComAnoBisexto, CultureInfo.GetCultureInfo("pt-Br"), DateTimeStyles.None, out DateTime outResult);

            // A failed parse leaves outResult at MinValue, which the fixed year can never produce,
            // so MinValue means invalid.
            return !outResult.Equals(DateTime.MinValue);
        }
    }
}
