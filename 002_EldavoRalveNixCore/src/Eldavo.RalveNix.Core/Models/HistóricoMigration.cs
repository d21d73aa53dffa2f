/*
 * Migration history row keyed by a string Id; the app version column is required.
 */
using SQLite;

namespace Eldavo.RalveNix.Core.Models
{
    [Table("HistoricoMigrations")]
    public class HistóricoMigration
    {
        [PrimaryKey]
        public string Id { get; set; }

        [Column("VersaoAtualApp"), NotNull]
        public string VersãoAtualDoApp { get; set; }
    }
}
