/*
 * Shape of a payment-link response: Objects holds one entry per link, with its slug, active flag,
 * amount, status, URL, and insert, update and expiration dates, all bound by property name.
 */
using System.Collections.Generic;

namespace Eldavo.RalveNix.Core.Models.DTOs
{
    public class RequisiçãoLinkPagamentoMuxiResponseDTO
    {
        public IEnumerable<InformaçõesLinkPagamentoDaMuxi> Objects { get; set; }
    }

    public class InformaçõesLinkPagamentoDaMuxi
    {
        public string Slug { get; set; }
        public bool Active { get; set; }
        public System.DateTime DtInsert { get; set; }
        public System.DateTime DtUpdate { get; set; }
        public string LinkName { get; set; }
        public System.DateTime DtExpiration { get; set; }
        public decimal TotalAmount { get; set; }
        public string PaymentLinkStatus { get; set; }
        public string LinkUrl { get; set; }
    }
}
