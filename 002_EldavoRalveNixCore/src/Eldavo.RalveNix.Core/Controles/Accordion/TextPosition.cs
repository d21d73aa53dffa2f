/*
 * Same three placements as Accordion.Enum.TextPosition, yet a separate type.
 */
namespace Eldavo.RalveNix.Core.Controles.Accordion
{
    public enum TextPosition
    {
        Center,
        Left,
        Right
    }
}
