/*
 * Prism event whose payload is a VendaRecebível instance.
 */
using Prism.Events;
using Eldavo.RalveNix.Core.Models;

namespace Eldavo.RalveNix.Core.PubSubEvents
{
    public class RecebívelAtualizadoEvent : PubSubEvent<VendaRecebível>
    {

    }
}
