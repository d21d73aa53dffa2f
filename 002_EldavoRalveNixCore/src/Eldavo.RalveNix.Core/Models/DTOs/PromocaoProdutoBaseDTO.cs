/*
 * A named promotion with its product entries. The constructor starts Produtos empty, so callers
 * can add items without a null check.
 */
using System.Collections.Generic;

namespace Eldavo.RalveNix.Core.Models.DTOs
{
    public class PromocaoProdutoBaseDTO
    {
        public PromocaoProdutoBaseDTO()
        {
            Produtos = new List<PromocaoProdutoDTO>();
        }

        public string NomePromocao { get; set; }
        public List<PromocaoProdutoDTO> Produtos { get; set; }
    }
}
