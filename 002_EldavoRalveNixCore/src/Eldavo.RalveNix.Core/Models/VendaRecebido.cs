/*
 * A payment received for a sale, either against an instalment or not. It starts active and is
 * deactivated through Inativar.
 */
using Eldavo.RalveNix.Core.Models.Enums;
using Eldavo.RalveNix.Core.Utils;
using SQLite;
using System;

namespace Eldavo.RalveNix.Core.Models
{
    [Table("VendaRecebidos")]
    public class VendaRecebido : IEntidadeSincronizável
    {
        public VendaRecebido()
        {
            Ativo = true;
        }

        [PrimaryKey]
        public Guid Id { get; set; }
        /// <summary>
        /// Null marks a payment not tied to any instalment, which ÉPagamentoÀVista reads as an
        /// upfront payment.
        /// </summary>
        public Guid? IdParcela { get; set; }
        public Guid IdVenda { get; set; }
        public DateTimeOffset DataRecebido { get; set; }
        public decimal ValorRecebido { get; set; }
        public FormaDePagamentoEnum FormaDePagamento { get; set; }
        public bool Ativo { get; set; }
        [Column("DataInclusao")]
        public DateTimeOffset DataInclusão { get; set; }

        #region Propriedades de Navegação

        [Ignore]
        public VendaParcela Parcela { get; set; }
        [Ignore]
        public Venda Venda { get; set; }

        #endregion

        #region Propriedades de Sincronização

        public string RowVersion { get; set; }
        [Column("SincronizacaoPendente")]
        public bool SincronizaçãoPendente { get; set; }
        [Column("DataUltimaAtualizacao")]
        public DateTimeOffset DataÚltimaAtualização { get; set; }

        #endregion

        #region Métodos
        public void TentarPreencherId()
        {
            if (Id == Guid.Empty)
                Id = GuidCombGenerator.Generate();
        }

        /// <summary>
        /// Flags the row for sync and stamps local time with its offset; VendaRecebível uses UtcNow
        /// for the same fields, so the offsets the two store can differ.
        /// </summary>
        public void AtualizarDadosDaSincronização()
        {
            SincronizaçãoPendente = true;
            DataÚltimaAtualização = DateTimeOffset.Now;
        }

        public bool ÉPagamentoÀVista()
            => !IdParcela.HasValue;

        /// <summary>
        /// Venda.Inativar and VendaRecebível.ReativarRecebível call this on each of their receipts.
        /// </summary>
        public virtual void Inativar()
            => Ativo = false;
        #endregion
    }
}
