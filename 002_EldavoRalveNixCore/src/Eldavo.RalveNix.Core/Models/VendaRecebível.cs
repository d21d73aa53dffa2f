/*
 * A receivable keyed by its instalment's Id, starting active, with in-memory links to that
 * instalment and to the receipts recorded against it.
 */
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using Eldavo.RalveNix.Core.Models.Enums;

namespace Eldavo.RalveNix.Core.Models
{
    [Table("VendaRecebiveis")]
    public class VendaRecebível : IEntidadeSincronizável
    {
        public VendaRecebível()
        {
            Ativo = true;
        }

        /// <summary>
        /// The instalment Id is the primary key, so a table holds at most one receivable per
        /// instalment.
        /// </summary>
        [PrimaryKey]
        public Guid IdParcela { get; set; }
        public DateTimeOffset DataRecebimento { get; set; }

        [Column("ValorRecebivel")]
        public decimal ValorRecebível { get; set; }
        [Column("NumeroRecebivel")]
        public int NúmeroRecebível { get; set; }
        public FormaDePagamentoEnum FormaDePagamento { get; set; }
        public bool Ativo { get; set; }

        #region Propriedades de Sincronização

        public string RowVersion { get; set; }
        [Column("SincronizacaoPendente")]
        public bool SincronizaçãoPendente { get; set; }
        [Column("DataUltimaAtualizacao")]
        public DateTimeOffset DataÚltimaAtualização { get; set; }

        #endregion

        #region Propriedade de navegação
        [Ignore]
        public VendaParcela Parcela { get; set; }
        [Ignore]
        public IEnumerable<VendaRecebido> Recebidos { get; set; }
        #endregion

        #region Métodos
        /// <summary>
        /// Flags the row for sync and stamps the current UTC time.
        /// </summary>
        public void AtualizarDadosDeSincronização()
        {
            SincronizaçãoPendente = true;
            DataÚltimaAtualização = DateTimeOffset.UtcNow;
        }

        /// <summary>
        /// Both navigation properties must be loaded, and both checks run before anything changes.
        /// It then deactivates each receipt, restores ValorRecebível to the full instalment value
        /// and sets Ativo. For example, a receivable of 30 on an instalment of 100 goes back to 100
        /// and active.
        /// </summary>
        public virtual void ReativarRecebível()
        {
            if (Recebidos == null)
                throw new InvalidOperationException("Impossivel inativar um recebível sem que a lista de recebidos seja carregada.");

            if (Parcela == null)
                throw new InvalidOperationException("Impossivel inativar um recebível sem que a parcela tenha sido carregada.");

            Recebidos.ToList().ForEach(recebido => recebido.Inativar());
            ValorRecebível = Parcela.ValorParcela;
            Ativo = true;
        }
        #endregion
    }
}
