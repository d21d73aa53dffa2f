/*
 * Row in ProdutoSimilares, under an auto-increment key, holding a product code.
 * Produto.AdicionarSimilares sets IdProdutoSimilar to the owning product's Id.
 */
using SQLite;

namespace Eldavo.RalveNix.Core.Models
{
    [Table("ProdutoSimilares")]
    public class ProdutoSimilar
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        [Indexed, NotNull]
        public long IdProdutoSimilar { get; set; }

        [Column("codigoProduto")]
        public int CódigoProduto { get; set; }
    }
}
