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
    }
}
