/*
 * Builds a payment-link request from a sale plus preset merchant data. The amount, link name,
 * installments and card type come from the sale.
 */
using Eldavo.RalveNix.Core.Models.Enums;
using System;

namespace Eldavo.RalveNix.Core.Models.DTOs
{
    public class RequisiçãoLinkPagamentoMuxiRequestDTO
    {
        public string SlugCustomer { get; set; }
        public string SlugMerchant { get; set; }
        public string LinkName { get; set; }
        public decimal TotalAmount { get; set; }
        public DateTime DtExpiration { get; set; }
        public bool Active { get; set; } = true;
        public string productType { get; private set; }
        public int Installments { get; set; }

        /// <summary>
        /// LinkName is the sale Id as text, and Installments is the count of Parcelas, so three
        /// parcels give 3. Active keeps its default of true.
        /// </summary>
        public RequisiçãoLinkPagamentoMuxiRequestDTO(DadosParaRequisiçãoMuxiDTO dadosParaRequisição, Venda venda)
        {
            SlugCustomer = dadosParaRequisição.SlugCustomer;
            SlugMerchant = dadosParaRequisição.SlugMerchant;
            DtExpiration = dadosParaRequisição.DtExpiration;
            TotalAmount = venda.ValorTotal;
            LinkName = venda.Id.ToString();
            Installments = venda.Parcelas.Count;
            productType = ObterType(venda);
        }
        /// <summary>
        /// Maps the payment method to the enum member name DEBIT or CREDIT; any other method yields
        /// an empty string.
        /// </summary>
        private string ObterType(Venda venda)
        {
            if (venda.FormaDePagamento == FormaDePagamentoEnum.LinkDePagamentoDébito)
                return TipoVendaRequisiçãoMuxiEnum.DEBIT.ToString();
            if (venda.FormaDePagamento == FormaDePagamentoEnum.LinkDePagamentoCrédito)
                return TipoVendaRequisiçãoMuxiEnum.CREDIT.ToString();
            return string.Empty;
        }
    }
}
