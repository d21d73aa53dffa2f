/*
 * Stock of one subproduct: code, name, size, and optional total and physical-store stock.
 */
using Newtonsoft.Json;

namespace Eldavo.RalveNix.Core.Models.DTOs
{
    public class EstoqueDistribuidorSubprodutoDTO
    {
        [JsonProperty("codigoSubproduto")]
        public int CódigoSubproduto { get; set; }
        public string SubProduto { get; set; }
        public string Tamanho { get; set; }
        /// <summary>
        /// Both stock values are nullable, so a missing figure stays null instead of becoming 0.
        /// </summary>
        public int? Estoque { get; set; }
        public int? EstoqueLojaFisica { get; set; }
    }
}
