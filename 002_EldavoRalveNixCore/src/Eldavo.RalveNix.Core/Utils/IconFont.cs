/*
 * Holds one character constant, CodigoDeBarra, used as an icon-font glyph in views.
 */
namespace Eldavo.RalveNix.Core.Utils
{
    public static class IconFont
    {
        public const string CodigoDeBarra = "\uE81F";
    }
}
