/*
 * Generic JSON envelope for endpoints that answer with a single object. The success flag and the
 * payload are read from "success" and "data".
 */
using Newtonsoft.Json;

namespace Eldavo.RalveNix.Core.Models.DTOs
{
    public class ApiResponseDTO<T> where T : new()
    {
        [JsonProperty("success")]
        public bool Sucesso { get; set; }
        [JsonProperty("data")]
        public T Dados { get; set; }
    }
}
