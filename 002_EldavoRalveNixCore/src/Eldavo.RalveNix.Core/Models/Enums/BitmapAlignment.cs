/*
 * Bitmap alignment choices: start, center or end, Start being zero.
 */
namespace Eldavo.RalveNix.Core.Models.Enums
{
    public enum BitmapAlignment
    {
        Start,
        Center,
        End
    }
}
