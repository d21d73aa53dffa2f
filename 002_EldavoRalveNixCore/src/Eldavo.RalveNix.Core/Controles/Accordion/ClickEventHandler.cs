/*
 * Signature for accordion item clicks, carrying an AccordionItemClickEventArgs payload.
 */
namespace Eldavo.RalveNix.Core.Controles.Accordion
{
    public delegate void ClickEventHandler(object sender, AccordionItemClickEventArgs e);
}
