/*
 * Lookup row with a non-auto-increment integer Id, an internal description and a commercial one.
 */
using SQLite;

namespace Eldavo.RalveNix.Core.Models
{
    [Table("CoresLetrasSantos")]
    public class CorLetraSanto
    {
        [PrimaryKey]
        public int Id { get; set; }

        [Column("Descricao")]
        public string Descrição { get; set; }

        [Column("DescricaoComercial")]
        public string DescriçãoComercial { get; set; }
    }
}
