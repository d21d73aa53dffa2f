/*
 * One purchase line: full product code as text, quantity and unit price.
 */
namespace Eldavo.RalveNix.Core.Models
{
    public class CompraItemConsultora
    {
        public string CódigoCompletoProduto { get; set; }
        
        public int Quantidade { get; set; }

        public decimal PreçoUnitário { get; set; }
    }
}
