/*
 * Holds a user-info payload read with Newtonsoft.Json, mapping JSON keys onto properties and
 * turning the update date between its raw string form and a DateTime through DateTimeParser.
 */
using Newtonsoft.Json;
using Eldavo.RalveNix.Core.Utils;
using System;

namespace Eldavo.RalveNix.Core.Models.OAuth2
{
    public class UserInfoResponse
    {
        [JsonProperty("sub")]
        public string Sub { get; set; }

        public string IdUsuario { get; set; }

        [JsonProperty("Name")]
        public string Name { get; set; }

        [JsonProperty("name")]
        public string name { get; set; }

        [JsonProperty("nickname")]
        public string Apelido { get; set; }
        public string Picture { get; set; }
        public string CPF { get; set; }
        public string CodigoCliente { get; set; }

        /// <summary>
        /// Newtonsoft.Json reads and writes this private property because of its JsonProperty
        /// attribute, so the raw string round-trips while the DateTime wrapper below stays out of
        /// the JSON.
        /// </summary>
        [JsonProperty("DataAtualizacao")]
        private string _dataAtualizacao { get; set; }

        [JsonIgnore]
        public DateTime DataAtualizacao
        {
            get { return DateTimeParser.ParseUserInfoDate(_dataAtualizacao); }
            set { _dataAtualizacao = DateTimeParser.TransformarUserInfoDate(value); }
        }

        /// <summary>
        /// Falls back to Name, the "Name" key, not the lowercase name property; it returns null
        /// when both are null.
        /// </summary>
        public string ObterApelido()
            => Apelido ?? Name;

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("email_verified")]
        public bool EmailVerified { get; set; }
    }
}
