/*
 * Prism event whose payload holds previous and current values; ValorDe and ValorPara are read-only
 * aliases for those two.
 */
using Prism.Events;

namespace Eldavo.RalveNix.Core.PubSubEvents
{
    public class AlteraçãoCarrinhoCompraEvent : PubSubEvent<AlteraçãoCarrinhoCompraPayload>
    {

    }

    public class AlteraçãoCarrinhoCompraPayload
    {
        public decimal ValorAnterior { get; set; }

        public decimal ValorAtual { get; set; }

        public decimal ValorDe => ValorAnterior;
        public decimal ValorPara => ValorAtual;
    }
}
