/*
 * True only when the bound text equals "Entry" exactly, case-sensitive.
 */
namespace Eldavo.RalveNix.Core.Converters
{
    public class TextToBooleanEntryConverter : TextoParaBooleanoConverter
    {
        public TextToBooleanEntryConverter() : base("Entry") { }
    }
}
