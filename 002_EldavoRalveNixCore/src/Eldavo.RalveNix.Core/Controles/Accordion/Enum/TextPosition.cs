/*
 * Horizontal text placement choices: centered, left-aligned or right-aligned.
 */
using System;

namespace Eldavo.RalveNix.Core.Controles.Accordion.Enum
{
    public enum TextPosition
    {
        Center,
        Left,
        Right
    }
}
