/*
 * One stock movement for a full product code: the origin id, the quantity before and after, the
 * movement date and an int movement type code.
 */
namespace Eldavo.RalveNix.Core.Models.DTOs
{
    public class MinhaMaletaMovimentoDTO
    {
        public string IdOrigem { get; set; }
        public string CodigoProdutoCompleto { get; set; }
        public int QuantidadeAnterior { get; set; }
        public int QuantidadeNova { get; set; }
        /// <summary>
        /// The date is kept as a string, so its format is not checked here.
        /// </summary>
        public string DataMovimento { get; set; }
        public int TipoMovimento { get; set; }
    }
}
