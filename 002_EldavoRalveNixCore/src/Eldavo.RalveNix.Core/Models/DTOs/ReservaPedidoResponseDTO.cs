/*
 * Binds the response's "success" flag to Sucesso and its integer "data" to Dados.
 */
using Newtonsoft.Json;

namespace Eldavo.RalveNix.Core.Models.DTOs
{
    public class ReservaPedidoResponseDTO
    {
        [JsonProperty("success")]
        public bool Sucesso { get; set; }
        [JsonProperty("data")]
        public int Dados { get; set; }
    }
}
