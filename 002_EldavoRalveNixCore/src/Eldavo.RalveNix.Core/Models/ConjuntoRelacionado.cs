/*
 * Auto-numbered row relating a product code to another product's Id; IdProdutoRelacionado is
 * indexed and required.
 */
using SQLite;

namespace Eldavo.RalveNix.Core.Models
{
    [Table("ProdutoConjuntosRelacionados")]
    public class ConjuntoRelacionado
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        [NotNull, Indexed]
        public long IdProdutoRelacionado { get; set; }

        [Column("CodigoProduto")]
        public int CódigoProduto { get; set; }
    }
}
