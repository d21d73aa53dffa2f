/*
 * Distributor record read from JSON: customer code, company and trade names, tax id, contact,
 * address and coordinates. Loja is a display label derived from the city and neighbourhood.
 */
using Newtonsoft.Json;

namespace Eldavo.RalveNix.Core.Models.DTOs
{
    public class DistribuidorDTO
    {
        [JsonProperty("codigoCliente")]
        public int CodigoCliente { get; set; }
        [JsonProperty("razaoSocial")]
        public string RazaoSocial { get; set; }
        [JsonProperty("cnpj")]
        public string CNPJ { get; set; }
        [JsonProperty("nomeComercial")]
        public string NomeComercial { get; set; }
        [JsonProperty("descricao")]
        public string Descricao { get; set; }
        [JsonProperty("telefone")]
        public string Telefone { get; set; }
        [JsonProperty("cep")]
        public string Cep { get; set; }
        [JsonProperty("endereco")]
        public string Endereco { get; set; }
        [JsonProperty("bairro")]
        public string Bairro { get; set; }
        [JsonProperty("numero")]
        public string Numero { get; set; }
        [JsonProperty("cidade")]
        public string Cidade { get; set; }
        [JsonProperty("estado")]
        public string Estado { get; set; }
        [JsonProperty("capital")]
        public bool Capital { get; set; }
        /// <summary>
        /// Latitude and longitude are kept as strings, so no number parsing happens here.
        /// </summary>
        [JsonProperty("lat")]
        public string Lat { get; set; }
        [JsonProperty("lng")]
        public string Lng { get; set; }
        /// <summary>
        /// Built on each read, for example "Campinas - Centro"; a null part joins as empty, giving
        /// " - Centro". It has no setter, so a "Loja" value in incoming JSON is not stored.
        /// </summary>
        public string Loja { get => Cidade + " - " + Bairro; }
    }
}
