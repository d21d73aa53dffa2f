/*
 * One entry of a store lookup JSON reply, bound by System.Text.Json through its attribute names,
 * with typed date and URL.
 */
using System;
using System.Text.Json.Serialization;

namespace Eldavo.RalveNix.Core.Store
{
    public class AppStoreLookupResult
    {
        [JsonPropertyName("currentVersionReleaseDate")]
        public DateTimeOffset CurrentVersionReleaseDate { get; set; }

        [JsonPropertyName("version")]
        public string Version { get; set; }

        [JsonPropertyName("trackViewUrl")]
        public Uri TrackViewUrl { get; set; }
    }
}
