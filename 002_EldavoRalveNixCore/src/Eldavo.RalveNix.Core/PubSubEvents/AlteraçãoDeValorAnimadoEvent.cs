/*
 * Prism event carrying a start and end value; ValorInicial and ValorFinal return ValorAnterior and
 * ValorAtual.
 */
using Prism.Events;

namespace Eldavo.RalveNix.Core.PubSubEvents
{
    public class AlteraçãoDeValorAnimadoEvent : PubSubEvent<AlteraçãoDeValorAnimadoPayload>
    {
    }

    public class AlteraçãoDeValorAnimadoPayload
    {
        public decimal ValorAnterior { get; set; }

        public decimal ValorAtual { get; set; }

        public decimal ValorInicial => ValorAnterior;
        public decimal ValorFinal => ValorAtual;
    }
}
