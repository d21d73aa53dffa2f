/*
 * One product held in stock: full code, product id, quantity, an active flag, the last-update
 * timestamp and a row version.
 */
using Newtonsoft.Json;
using System;

namespace Eldavo.RalveNix.Core.Models.DTOs
{
    public class MinhaMaletaProdutoDTO
    {
        public string CodigoProdutoCompleto { get; set; }
        public long IdProduto { get; set; }
        public int QuantidadeProduto { get; set; }
        /// <summary>
        /// Defaults to true, so a new or deserialized instance without the field counts as active.
        /// </summary>
        public bool Ativo { get; set; } = true;
        public DateTimeOffset DataUltimaAtualizacao { get; set; }
        public string RowVersion { get; set; }
    }
}
