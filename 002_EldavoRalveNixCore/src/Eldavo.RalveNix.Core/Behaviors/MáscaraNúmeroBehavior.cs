/*
 * Keeps an Entry's text as a pt-BR number with a fixed count of decimals: every digit typed shifts
 * in from the right, and anything that is not a digit is dropped.
 */
using System;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace Eldavo.RalveNix.Core.Behaviors
{
    public class MáscaraNúmeroBehavior : Behavior<Entry>
    {
        private static readonly CultureInfo _ptBrCulture = new CultureInfo("pt-BR");

        public int QuantidadeCasasDecimais { get; set; } = 2;

        protected override void OnAttachedTo(Entry entry)
        {
            entry.TextChanged += AoAlterarTexto;
            base.OnAttachedTo(entry);
        }

        protected override void OnDetachingFrom(Entry entry)
        {
            entry.TextChanged -= AoAlterarTexto;
            base.OnDetachingFrom(entry);
        }

        private void AoAlterarTexto(object sender, TextChangedEventArgs e)
        {
            var entry = (Entry)sender;
            var dígitos = new string((e.NewTextValue ?? "").Where(char.IsDigit).ToArray());
            // Example with two decimals: typing "1234" gives 1234 / 100 = 12.34, shown as "12,34".
            // Typing one more "5" gives "1.234,5" → digits "12345" → "123,45". An all-zero input
            // such as "000" trims to "" and is padded back to "0", which parses as 0.
            var valor = string.IsNullOrEmpty(dígitos) ? 0m : decimal.Parse(dígitos.TrimStart('0').PadLeft(1, '0')) / (decimal)Math.Pow(10, QuantidadeCasasDecimais);
            var texto = valor.ToString($"N{QuantidadeCasasDecimais}", _ptBrCulture);

            // Setting Text raises TextChanged again. The second pass yields the same string, so
            // this check ends the loop.
            if (entry.Text != texto)
                entry.Text = texto;
        }
    }
}
