/*
 * Hands the accordion item whose header was clicked to OnClick subscribers.
 */
using System;

namespace Eldavo.RalveNix.Core.Controles.Accordion
{
    public class AccordionItemClickEventArgs : EventArgs
    {
        public AccordionItemView Item { get; set; }
    }
}
