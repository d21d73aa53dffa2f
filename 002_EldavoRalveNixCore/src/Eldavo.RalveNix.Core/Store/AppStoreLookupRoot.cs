/*
 * Top level of the store lookup JSON reply: a result count and the list of results.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Eldavo.RalveNix.Core.Store
{
    public class AppStoreLookupRoot
    {
        [JsonPropertyName("resultCount")]
        public long ResultCount { get; set; }

        [JsonPropertyName("results")]
        public List<AppStoreLookupResult> LookupResults { get; set; }
    }
}
