/*
 * True only when the bound text equals "RadioButton" exactly, case-sensitive.
 */
namespace Eldavo.RalveNix.Core.Converters
{
    public class TextToBooleanRadionButtonConverter : TextoParaBooleanoConverter
    {
        public TextToBooleanRadionButtonConverter() : base("RadioButton") { }
    }
}
