/*
 * Summary of one consultant purchase as returned by an English-keyed API. It has the origin id,
 * company, distributor, date, type, payment method, totals and invoice number and key.
 */
using Newtonsoft.Json;
using System;

namespace Eldavo.RalveNix.Core.Models.DTOs
{
    public class CompraConsultoraDTO
    {
        /// <summary>
        /// The origin id is read from "id" here but from "orderId" in the detail DTO.
        /// </summary>
        [JsonProperty("id")]
        public string IdOrigem { get; set; }
        [JsonProperty("companyName")]
        public string NomeDaEmpresa { get; set; }
        /// <summary>
        /// Unlike the detail DTO's "distributorId", this key starts with a capital D.
        /// </summary>
        [JsonProperty("DistributorId")]
        public int DistribuidorId { get; set; }
        [JsonProperty("purchaseDate")]
        public DateTime DataDaCompra { get; set; }
        [JsonProperty("purchaseType")]
        public string TipoDaCompra { get; set; }
        [JsonProperty("paymentMethod")]
        public string FormaDePagamento { get; set; }
        [JsonProperty("total")]
        public decimal ValorTotal { get; set; }
        [JsonProperty("totalItems")]
        public int TotalItems { get; set; }
        [JsonProperty("nfNumber")]
        public string NumeroNotaFiscal { get; set; }
        [JsonProperty("nfKey")]
        public string KeyNotaFiscal { get; set; }
    }
}
