/*
 * Stores a product Id as a row in ProdutoImagemSync. The attached Produto is kept only in memory.
 */
using Eldavo.RalveNix.Core.Models.DTOs;
using SQLite;

namespace Eldavo.RalveNix.Core.Models
{
    [Table("ProdutoImagemSync")]
    public class ProdutoImagemSincronização
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        [Indexed]
        public long IdProduto { get; set; }

        [Ignore]
        public Produto Produto { get; set; }
    }
}
