/*
 * Animates a label's amount from ValorInicial to ValorFinal. btt takes progress x, interpolates
 * linearly, rounds to two decimals and writes the converter's text. The label is held weakly, so
 * once it has been collected, btt does nothing.
 */
using System;
using Eldavo.RalveNix.Core.PubSubEvents;
using Xamarin.Forms;

namespace Eldavo.RalveNix.Core.Views
{
    internal class LabelTypeWriter
    {
        private readonly WeakReference<Label> _label;
        private readonly IValueConverter _converter;
        private readonly AlteraçãoDeValorAnimadoPayload _alteração;

        public LabelTypeWriter(Label total, IValueConverter converter, AlteraçãoDeValorAnimadoPayload alteração)
        {
            _label = new WeakReference<Label>(total);
            _converter = converter;
            _alteração = alteração;
        }

        internal void btt(double x)
        {
            if (_label.TryGetTarget(out var label))
            {
                // Example: 10 to 20 at x 0.25 gives 12.50. NaN or infinite x throws when cast to
                // decimal.
                var valor = Math.Round(_alteração.ValorInicial + (_alteração.ValorFinal - _alteração.ValorInicial) * (decimal)x, 2);
                label.Text = (string)_converter.Convert(valor, typeof(string), null, null);
            }
        }
    }
}
