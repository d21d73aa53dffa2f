/*
 * Links a sale by IdVenda to the MuId and TrackingNumber strings of a payment link, both marked
 * NotNull. It carries the same sync fields as the other IEntidadeSincronizável models in this
 * folder.
 */
using SQLite;
using System;

namespace Eldavo.RalveNix.Core.Models
{
    [Table("VendaLinksDePagamento")]
    public class VendaLinkDePagamento : IEntidadeSincronizável
    {
        [PrimaryKey]
        public Guid Id { get; set; }
        [Indexed]
        [NotNull]
        public Guid IdVenda { get; set; }
        [NotNull]
        public string MuId { get; set; }
        [NotNull]
        public string TrackingNumber { get; set; }

        [Column("DataUltimaAtualizacao")]
        public DateTimeOffset DataÚltimaAtualização { get; set; }
        public string RowVersion { get; set; }
        [Column("SincronizacaoPendente")]
        public bool SincronizaçãoPendente { get; set; }
    }
}
