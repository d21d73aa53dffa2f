/*
 * One product's promotional price within a promotion, keyed by both codes.
 */
namespace Eldavo.RalveNix.Core.Models.DTOs
{
    public class PromocaoProdutoDTO
    {
        public int CodigoPromocao { get; set; }
        public int CodigoProduto { get; set; }
        public decimal ValorPromocional { get; set; }
    }
}
