/*
 * Stock of one product, broken down into subproducts, with optional overall and physical-store
 * totals. CriarApenasComProdutoId builds an entry that has an id but no stock figures.
 */
using System.Collections.Generic;

namespace Eldavo.RalveNix.Core.Models.DTOs
{
    public class EstoqueDistribuidorDTO
    {
        public long ProdutoId { get; set; }
        public List<EstoqueDistribuidorSubprodutoDTO> EstoqueDistribuidorSubproduto { get; set; }
        /// <summary>
        /// Nullable so "unknown" can differ from a real stock of 0.
        /// </summary>
        public int? EstoqueTotal { get; set; }
        public int? EstoqueLojaFisicaTotal { get; set; }
        public EstoqueDistribuidorDTO()
        {
            // Creates the list up front, so code that adds subproducts needs no null check.
            EstoqueDistribuidorSubproduto = new List<EstoqueDistribuidorSubprodutoDTO>();
        }


        /// <summary>
        /// Returns an entry with the given id, an empty subproduct list and null totals rather than
        /// zeros.
        /// </summary>
        public static EstoqueDistribuidorDTO CriarApenasComProdutoId(long produtoId)
        {
            return new EstoqueDistribuidorDTO()
            {
                ProdutoId = produtoId,
                EstoqueTotal = null,
                EstoqueDistribuidorSubproduto = new List<EstoqueDistribuidorSubprodutoDTO>()
            };
        }
    }
}
