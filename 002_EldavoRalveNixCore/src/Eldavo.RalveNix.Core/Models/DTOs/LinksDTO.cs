/*
 * Wraps the list of PesquisaDTO items carried under the JSON key links.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Eldavo.RalveNix.Core.Models.DTOs
{
    public class LinksDTO
    {
        [JsonProperty("links")]
        public List<PesquisaDTO> Links { get; set; }
    }
}
