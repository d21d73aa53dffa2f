/*
 * Links a product to one accessory Id with a description, in ProdutoAcessorios under an
 * auto-increment key. Produto.AdicionarAcessórios sets IdProduto.
 */
using SQLite;

namespace Eldavo.RalveNix.Core.Models
{
    [Table("ProdutoAcessorios")]
    public class ProdutoAcessório
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        [Indexed, NotNull]
        public long IdProduto { get; set; }

        [Column("IdAcessorio")]
        public long IdAcessório { get; set; }

        [Column("Descricao")]
        public string Descrição { get; set; }
    }
}
