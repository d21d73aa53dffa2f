/*
 * Groups a sale's instalments under a single payment method, linked to the sale by IdVenda and
 * identified by its own generated Id.
 */
using Eldavo.RalveNix.Core.Models.Enums;
using Eldavo.RalveNix.Core.Utils;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Eldavo.RalveNix.Core.Models
{
    [Table("VendaFormasDePagamento")]
    public class VendaFormaDePagamento
    {
        public VendaFormaDePagamento()
        {
            Parcelas = new List<VendaParcela>();
        }
        [PrimaryKey]
        public Guid Id { get; set; }
        [Indexed]
        [NotNull]
        public Guid IdVenda { get; set; }
        [NotNull]
        public FormaDePagamentoEnum FormaDePagamento { get; set; }

        #region Propriedades navegacionais

        /// <summary>
        /// The list is created in the constructor and has no setter, so it is never null.
        /// AdicionarParcelas only appends, does not set IdVenda on the added instalments, and
        /// ignores null or empty input.
        /// </summary>
        public List<VendaParcela> Parcelas { get; }

        #endregion

        #region Métodos

        public void TentarPreencherId()
        {
            if (Id == Guid.Empty)
                Id = GuidCombGenerator.Generate();
        }

        /// <summary>
        /// Shows as the payment method's text, through the ParaTexto extension.
        /// </summary>
        public override string ToString()
            => FormaDePagamento.ParaTexto();

        public void AdicionarParcelas(IEnumerable<VendaParcela> parcelas)
        {
            if (parcelas != null && parcelas.Any())
            {
                Parcelas.AddRange(parcelas);
            }
        }
        #endregion
    }
}
