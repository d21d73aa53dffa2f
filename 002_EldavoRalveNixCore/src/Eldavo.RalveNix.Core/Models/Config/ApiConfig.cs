/*
 * API endpoint settings; CatálogoUrl binds to the accent-free JSON key "CatalogoUrl", and the rest
 * bind by property name.
 */
using Newtonsoft.Json;

namespace Eldavo.RalveNix.Core.Models.Config
{
    public class ApiConfig
    {
        public string ServerUrl { get; set; }
        [JsonProperty("CatalogoUrl")]
        public string CatálogoUrl { get; set; }
        public string MuxUrl { get; set; }
        public string Login { get; set; }
        public string LoginAuth { get; set; }
        public string ImagensUrl { get; set; }
    }
}
