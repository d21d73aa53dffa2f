/*
 * Product record exchanged as JSON, mostly plain properties under camelCase keys. The product and
 * color codes are the exception: when they are not set, they fall back to values cut from the
 * decimal digits of ProdutoId. Both fallbacks run in the getters, so serialization emits the
 * derived codes too. Properties with no JsonProperty attribute use their C# names.
 */
using Newtonsoft.Json;
using Eldavo.RalveNix.Core.Models.DTOs.Converters;
using System;
using System.Collections.Generic;

namespace Eldavo.RalveNix.Core.Models.DTOs
{
    public class ProdutoDTO
    {
        /// <summary>
        /// Backing fields for the two derived codes. A product code of 0 or less, or a null color,
        /// counts as not set and triggers the ProdutoId fallback.
        /// </summary>
        private int _códigoProduto;

        private int? _códigoCor;

        public int ProdutoId { get; set; }

        [JsonProperty("codigoProduto")]
        public int CódigoProduto
        {
            get => ObterCodigoProduto();
            set => _códigoProduto = value;
        }

        /// <summary>
        /// Uses the explicit code when it is positive. Otherwise it keeps at most the first six
        /// characters of ProdutoId as text, so 12345678 gives 123456 and 1234 gives 1234.
        /// </summary>
        private int ObterCodigoProduto()
        {
            if (_códigoProduto <= 0)
            {
                return int.Parse(ProdutoId.ToString().Length >= 6 ? ProdutoId.ToString().Substring(0, 6) : ProdutoId.ToString());
            }
            return _códigoProduto;
        }

        [JsonProperty("titulo")]
        public string Título { get; set; }

        [JsonProperty("codigoCor")]
        public int? CódigoCor
        {
            get => ObterCodigoCor();
            set => _códigoCor = value;
        }
        /// <summary>
        /// Returns the explicit color when set. Otherwise only an eight-character ProdutoId yields
        /// a color, taken from its last two characters: 12345678 gives 78, while 1234567 gives
        /// null.
        /// </summary>
        private int? ObterCodigoCor()
        {
            if (_códigoCor == null)
            {
                if (ProdutoId.ToString().Length != 8) return null;
                return ConverterInt(ProdutoId.ToString().Substring(6, 2));
            }
            return _códigoCor;
        }

        /// <summary>
        /// Returns null for null or empty text, and otherwise calls int.Parse, which throws on
        /// non-numeric input.
        /// </summary>
        private int? ConverterInt(string value)
        {
            if (string.IsNullOrEmpty(value)) return null;
            return int.Parse(value);
        }

        [JsonProperty("codigoFamilia")]
        public int CódigoFamilia { get; set; }

        [JsonProperty("codigoGrupo")]
        public int CódigoGrupo { get; set; }

        [JsonProperty("descricao")]
        public string Descrição { get; set; }
        public string Conceito { get; set; }

        [JsonProperty("preco")]
        public decimal Preço { get; set; }

        [JsonProperty("precoPromocao")]
        public decimal? PreçoPromoção { get; set; }

        [JsonProperty("dataTerminoPromocao")]
        public DateTime? DataTerminoPromocao { get; set; }

        [JsonProperty("catalogo")]
        public bool Catálogo { get; set; }

        public bool Inativo { get; set; }
        public DateTimeOffset DataEntradaLinha { get; set; }
        public Sexo Sexo { get; set; }
        public bool Infantil { get; set; }

        [JsonProperty("codigoCampanha")]
        public int? CódigoCampanha { get; set; }

        [JsonProperty("codigoTema")]
        public int? CódigoTema { get; set; }

        [JsonProperty("codigoEstilo")]
        public int? CódigoEstilo { get; set; }

        [JsonProperty("codigoFormato")]
        public int? CódigoFormato { get; set; }

        [JsonProperty("DataUltimaAtualizacao")]
        public DateTimeOffset? DataÚltimaAtualização { get; set; }

        /// <summary>
        /// Read and written through ImagensSequenciaConverter instead of the default string
        /// handling.
        /// </summary>
        [JsonProperty("imagensSequencia")]
        [JsonConverter(typeof(ImagensSequenciaConverter))]
        public string ImagensSequência { get; set; }

        [JsonProperty("produtosAcessorios")]
        public List<ProdutoAcessórioDTO> ProdutosAcessórios { get; set; }
        public List<SubProdutoDTO> SubProdutos { get; set; }
        public List<ProdutoRelacionadoDTO> ProdutosRelacionados { get; set; }
        public List<ConjuntoRelacionadoDTO> ConjuntosRelacionados { get; set; }

        [JsonProperty("DataAlteracao")]
        public DateTimeOffset? DataAlteração { get; set; }

        [JsonProperty("codigoSync")]
        public long CódigoSync { get; set; }

        [JsonProperty("descricaoCorComercial")]
        public string DescricaoCorComercial { get; set; }
        public EstoqueDistribuidorDTO Estoque { get; set; }
    }
}
