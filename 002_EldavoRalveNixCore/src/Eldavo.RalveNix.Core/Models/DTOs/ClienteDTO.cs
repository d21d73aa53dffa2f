/*
 * Client record exchanged as JSON, with contact data, a split address, a row version and the
 * last-update timestamp. Most accented names are mapped to ASCII keys.
 */
using Newtonsoft.Json;
using System;

namespace Eldavo.RalveNix.Core.Models.DTOs
{
    public class ClienteDTO
    {
        public Guid Id { get; set; }
        public string Nome { get; set; }
        public string Celular { get; set; }
        public string CPF { get; set; }
        /// <summary>
        /// Kept as a string, so no date parsing or format checking happens during deserialization.
        /// </summary>
        [JsonProperty("dataAniversario")]
        public string DataAniversário { get; set; }
        public string TelefoneResidencial { get; set; }
        public string Email { get; set; }
        public string RowVersion { get; set; }
        [JsonProperty("enderecoLogradouro")]
        public string EndereçoLogradouro { get; set; }
        [JsonProperty("enderecoNumero")]
        public string EndereçoNúmero { get; set; }
        [JsonProperty("enderecoComplemento")]
        public string EndereçoComplemento { get; set; }
        [JsonProperty("enderecoBairro")]
        public string EndereçoBairro { get; set; }
        [JsonProperty("enderecoCidade")]
        public string EndereçoCidade { get; set; }
        [JsonProperty("enderecoEstado")]
        public string EndereçoEstado { get; set; }
        [JsonProperty("enderecoCEP")]
        public string EndereçoCEP { get; set; }
        [JsonProperty("dataUltimaAtualizacao")]
        public DateTimeOffset DataÚltimaAtualização { get; set; }
        /// <summary>
        /// Nullable so a payload that leaves the flag out stays null instead of becoming false.
        /// </summary>
        public bool? Ativo { get; set; }
    }
}
