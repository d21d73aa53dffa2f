/*
 * True only when the bound text equals "Checkbox" exactly, case-sensitive.
 */
namespace Eldavo.RalveNix.Core.Converters
{
    public class TextToBooleanCheckBoxConverter : TextoParaBooleanoConverter
    {
        public TextToBooleanCheckBoxConverter() : base("Checkbox") { }
    }
}
