/*
 * Family lookup row with a non-auto-increment integer Id and description.
 */
using SQLite;

namespace Eldavo.RalveNix.Core.Models
{
    [Table("Familias")]
    public class Família
    {
        [PrimaryKey]
        public int Id { get; set; }

        [Column("Descricao")]
        public string Descrição { get; set; }
    }
}
