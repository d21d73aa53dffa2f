/*
 * Prism event without payload, published as a bare signal.
 */
using Prism.Events;

namespace Eldavo.RalveNix.Core.PubSubEvents
{
    public class ImportaçãoConcluídaEvent : PubSubEvent
    {
    }
}
