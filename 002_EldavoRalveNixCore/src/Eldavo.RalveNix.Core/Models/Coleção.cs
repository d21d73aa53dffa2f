/*
 * Collection lookup row with an integer Id that is not auto-incremented.
 */
using SQLite;

namespace Eldavo.RalveNix.Core.Models
{
    [Table("Colecoes")]
    public class Coleção
    {
        [PrimaryKey]
        public int Id { get; set; }

        [Column("Descricao")]
        public string Descrição { get; set; }
    }
}
