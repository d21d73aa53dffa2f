/*
 * Generic JSON envelope for endpoints that answer with a list: a success flag plus the items under
 * "data". T must have a public parameterless constructor, so it has to be a concrete class or
 * struct.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Eldavo.RalveNix.Core.Models.DTOs
{
    public class APIListaResponseDTO<T> where T : new()
    {
        [JsonProperty("success")]
        public bool Sucesso { get; set; }
        [JsonProperty("data")]
        public List<T> Dados { get; set; }
    }
}
