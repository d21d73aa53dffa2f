/*
 * Detailed view of one consultant purchase. It has the same summary fields as the list entry plus
 * the purchased items and the distributor id.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Eldavo.RalveNix.Core.Models.DTOs
{
    public class CompraDetalheConsultoraDTO
    {
        [JsonProperty("orderId")]
        public string IdOrigem { get; set; }
        [JsonProperty("companyName")]
        public string NomeDaEmpresa { get; set; }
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
        /// <summary>
        /// Stays null if the payload has no "items" key, since no list is created here.
        /// </summary>
        [JsonProperty("items")]
        public List<CompraItemConsultoraDTO> Itens { get; set; }
        [JsonProperty("distributorId")]
        public int IdDistribuidor { get; set; }
    }
}
