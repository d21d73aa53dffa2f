/*
 * Prism event whose payload holds a previous and a current decimal, with no derived members.
 */
using Prism.Events;

namespace Eldavo.RalveNix.Core.PubSubEvents
{
    public class FiltroRecebíveisEvent : PubSubEvent<FiltroRecebíveisPayload>
    {

    }

    public class FiltroRecebíveisPayload
    {
        public decimal ValorAnterior { get; set; }

        public decimal ValorAtual { get; set; }
    }
}
