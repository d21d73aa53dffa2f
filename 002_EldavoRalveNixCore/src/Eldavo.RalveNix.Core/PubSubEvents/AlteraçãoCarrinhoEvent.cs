/*
 * Prism event whose payload derives several read-only views from a previous and a current total.
 */
using Prism.Events;

namespace Eldavo.RalveNix.Core.PubSubEvents
{
    public class AlteraçãoCarrinhoEvent : PubSubEvent<AlteraçãoCarrinhoPayload>
    {
    }

    public class AlteraçãoCarrinhoPayload
    {
        public decimal ValorAnterior { get; set; }

        public decimal ValorAtual { get; set; }

        public decimal Valor => ValorAnterior;
        /// <summary>
        /// Difference of the two: going from 50 to 80 gives 30, and a drop gives a negative number.
        /// </summary>
        public decimal ValorAdição => ValorAtual - ValorAnterior;
        public decimal ValorFinal => ValorAtual;
        public decimal TotalAnterior => ValorAnterior;
        public decimal Total => ValorAtual;
        /// <summary>
        /// Also true for equal values, so no change counts as positive.
        /// </summary>
        public bool AlteraçãoPositiva => ValorAtual >= ValorAnterior;
    }
}
