/*
 * One page of consultant purchases: the purchases under "consultantPurchases" and the paging data.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Eldavo.RalveNix.Core.Models.DTOs
{
    public class ListaCompraConsultoraDTO
    {
        [JsonProperty("consultantPurchases")]
        public List<CompraConsultoraDTO> Purchases { get; set; }
        /// <summary>
        /// Has no attribute, so it binds by the serializer's default naming.
        /// </summary>
        public PaginacaoDTO Paginator { get; set; }
    }
}
