/*
 * Stores a payment link for a sale, built from a base link plus an external identifier, together
 * with its expiry date and total value.
 */
using Eldavo.RalveNix.Core.Utils;
using SQLite;
using System;

namespace Eldavo.RalveNix.Core.Models
{
    [Table("VendaComLinkPagamentoMuxi")]
    public class VendaComLinkPagamentoMuxi
    {
        [PrimaryKey]
        public Guid Id { get; set; }
        [Indexed]
        [NotNull]
        public Guid IdVenda { get; set; }
        public string IdentificadorLinkNaMuxi { get; set; }

        [Ignore]
        public string LinkDePagamento => LinkPagamentoMuxi;

        [NotNull]
        [Column("DataExpiracaoLink")]
        public DateTime DataExpiraçãoLink { get; set; }
        public decimal ValorTotal { get; set; }
        public string LinkPagamentoMuxi { get; set; }

        /// <summary>
        /// Keeps a link that is already set. Otherwise it joins the argument and the identifier:
        /// with no link yet and identifier "abc", passing "base/" gives "base/abc". With no
        /// identifier, the link stays as it was.
        /// </summary>
        public void AdicionarLinkMuxConfiguração(string link)
        {
            LinkPagamentoMuxi = !string.IsNullOrEmpty(LinkPagamentoMuxi) ? LinkPagamentoMuxi : string.IsNullOrEmpty(IdentificadorLinkNaMuxi) ? LinkPagamentoMuxi : $"{link}{IdentificadorLinkNaMuxi}";
        }

        #region Métodos

        public void TentarPreencherId()
        {
            if (Id == Guid.Empty)
            {
                Id = GuidCombGenerator.Generate();
            }
        }

        /// <summary>
        /// Compares with local DateTime.Now; a link whose expiry is exactly now does not yet count
        /// as expired.
        /// </summary>
        public virtual bool LinkDePagamentoExpirado() => DataExpiraçãoLink < DateTime.Now;

        #endregion
    }
}
