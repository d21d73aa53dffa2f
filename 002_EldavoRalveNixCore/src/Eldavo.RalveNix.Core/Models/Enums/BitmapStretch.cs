/*
 * Bitmap scaling modes; AspectFit and AspectFill share Uniform's and UniformToFill's values.
 */
namespace Eldavo.RalveNix.Core.Models.Enums
{
    public enum BitmapStretch
    {
        None,
        Fill,
        Uniform,
        UniformToFill,
        AspectFit = Uniform,
        AspectFill = UniformToFill
    }
}
