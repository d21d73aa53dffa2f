/*
 * One accessory linked to a product, read from the JSON keys codigoAcessorio and descricao.
 */
using Newtonsoft.Json;

namespace Eldavo.RalveNix.Core.Models.DTOs
{
    public class ProdutoAcessórioDTO
    {
        [JsonProperty("codigoAcessorio")]
        public long CódigoAcessório { get; set; }

        [JsonProperty("descricao")]
        public string Descrição { get; set; }

    }
}
