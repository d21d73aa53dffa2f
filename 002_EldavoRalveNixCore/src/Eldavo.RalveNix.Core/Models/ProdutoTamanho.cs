/*
 * Row in ProdutoTamanhos describing one size of a product, with a separate server product Id and a
 * full product code. Produto.AdicionarTamanhos fills IdProduto.
 */
using SQLite;

namespace Eldavo.RalveNix.Core.Models
{
    [Table("ProdutoTamanhos")]
    public class ProdutoTamanho
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        [Indexed, NotNull]
        public long IdProduto { get; set; }

        [Column("IdProdutoServidor")]
        public long IdProdutoNoServidor { get; set; }

        [Column("CodigoCompletoProduto")]
        public string CódigoCompletoProduto { get; set; }

        public int Tamanho { get; set; }
    }
}
