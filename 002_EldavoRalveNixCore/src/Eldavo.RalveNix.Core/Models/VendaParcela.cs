/*
 * An instalment of a sale, with its receipt date, value, number and payment method, plus in-memory
 * links to its receivable and its sale. Its checks compare the receivable's value with
 * ValorParcela and read the receivable's Ativo flag.
 */
using Eldavo.RalveNix.Core.Models.Enums;
using Eldavo.RalveNix.Core.Utils;
using SQLite;
using System;

namespace Eldavo.RalveNix.Core.Models
{
    [Table("VendaParcelas")]
    public class VendaParcela : IEntidadeSincronizável
    {
        [PrimaryKey]
        public Guid Id { get; set; }
        [Indexed]
        [NotNull]
        public Guid IdVenda { get; set; }
        public DateTimeOffset DataRecebimento { get; set; }
        public decimal ValorParcela { get; set; }
        [Column("NumeroParcela")]
        public int NúmeroParcela { get; set; }
        public FormaDePagamentoEnum FormaDePagamento { get; set; }

        #region Propriedades Navegacionais

        [Ignore]
        public VendaRecebível Recebível { get; set; }
        [Ignore]
        public Venda Venda { get; set; }

        #endregion

        #region Métodos

        public void TentarPreencherId()
        {
            if (Id == Guid.Empty)
                Id = GuidCombGenerator.Generate();
        }

        /// <summary>
        /// With no Recebível, the lifted comparison gives false. For example, an instalment of 100
        /// with an active receivable of 40 is partial; a receivable of 100 or 120 falls to the
        /// method below instead.
        /// </summary>
        public bool PossuiRecebívelAtivoComValorParcial()
            => Recebível?.ValorRecebível < ValorParcela && Recebível?.Ativo == true;

        public bool PossuiRecebíveisAtivosComValorTotalOuMaior()
            => Recebível?.ValorRecebível >= ValorParcela && Recebível?.Ativo == true;

        /// <summary>
        /// Counts as paid when there is no receivable or when it is inactive, so an instalment
        /// whose receivable was never loaded also reads as paid.
        /// </summary>
        [Ignore]
        public bool EstáPaga => Recebível == null || Recebível?.Ativo == false;

        #endregion

        #region Propriedades de Sincronização

        public string RowVersion { get; set; }
        [Column("SincronizacaoPendente")]
        public bool SincronizaçãoPendente { get; set; }
        [Column("DataUltimaAtualizacao")]
        public DateTimeOffset DataÚltimaAtualização { get; set; }
        #endregion
    }
}
