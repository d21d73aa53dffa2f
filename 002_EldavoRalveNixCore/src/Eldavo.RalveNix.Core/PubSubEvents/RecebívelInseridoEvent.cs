/*
 * Prism event carrying a VendaRecebível as its payload.
 */
using Prism.Events;
using Eldavo.RalveNix.Core.Models;

namespace Eldavo.RalveNix.Core.PubSubEvents
{
    public class RecebívelInseridoEvent : PubSubEvent<VendaRecebível>
    {

    }
}
