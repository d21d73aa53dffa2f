/*
 * Group lookup row linked to a family by CodigoFamilia. Percentual and Valor are marked Ignore, so
 * they hold in-memory values only and are not read back from the table.
 */
using SQLite;

namespace Eldavo.RalveNix.Core.Models
{
    [Table("Grupos")]
    public class Grupo
    {
        public Grupo()
        {}

        [PrimaryKey]
        public int Id { get; set; }

        [Column("codigoGrupo")]
        public int CodigoGrupo { get; set; }

        [Column("Descricao")]
        public string Descricao { get; set; }

        [Column("CodigoFamilia")]
        public int CodigoFamilia { get; set; }

        [Ignore]
        public decimal Percentual { get; set; }

        [Ignore]
        public decimal Valor { get; set; }
    }
}
