/*
 * Builds the filter body for a paged product query. The short constructor sets only paging, the
 * sync code and the stock flag. The long one chains to it and then runs each AddFiltro step in a
 * fixed order, turning view-model selections into nullable JSON fields. Empty input leaves a field
 * null, so only chosen filters get values. MaisFiltros runs after AddFiltroSexo and
 * AddFiltroInfantil, so its shortcuts append to or override what those steps wrote.
 */
using Newtonsoft.Json;
using Eldavo.RalveNix.Core.Models.Enums;
using Eldavo.RalveNix.Core.ViewModels.Filtros;
using System.Collections.Generic;
using System.Linq;

namespace Eldavo.RalveNix.Core.Models.DTOs
{
    public class ProdutosRequestDTO
    {
        /// <summary>
        /// Here the default page is 0 and the page size 50; the long constructor passes its own
        /// defaults of 1 and 50.
        /// </summary>
        public ProdutosRequestDTO(int númeroPágina = 0, int quantidadePorPágina = 50, int? códigoSync = null, bool obterEstoque = false)
        {
            NúmeroPagina = númeroPágina;
            QuantidadePorPagina = quantidadePorPágina;
            CódigoSync = códigoSync;
            this.obterEstoque = obterEstoque;
        }

        /// <summary>
        /// Every list argument must be non-null, because each Add step reads Count first, and
        /// filtroColecao and maisFiltros are dereferenced as well. An empty list just leaves its
        /// field null.
        /// </summary>
        public ProdutosRequestDTO(List<int> filtroCodigosProduto, List<int> filtroFamilia, int origemEstoque, bool? infantil, int status,
            decimal precoInicial, decimal precoFinal, List<int?> filtroEstilo, List<int> filtroTipoProduto, List<int> filtroCorProduto, List<int> filtroCategoriaProduto,
            List<int> filtroTemaProduto, List<int> filtroAcessorioProduto, List<int> filtroSexoProduto, List<int?> filtroTamanhos, IControladorFiltroMaisFiltros maisFiltros, bool catalogo, TipoOrdenaçãoEnum tipoOrdenacao, IControladorFiltroColeção filtroColecao, string keyWords = null,
            bool obterEstoque = false,
            int númeroPágina = 1, int quantidadePorPágina = 50, int? códigoSync = null)
            : this(númeroPágina, quantidadePorPágina, códigoSync)
        {
            AddFiltroCodigosProduto(filtroCodigosProduto);
            AddFiltroFamilia(filtroFamilia);
            AddFiltroEstoque(origemEstoque);
            AddFiltroInfantil(infantil);
            AddFiltroStatus(status);
            AddFiltroFaixaPreco(precoInicial, precoFinal);
            AddFiltroEstilo(filtroEstilo);
            AddFiltroGrupo(filtroTipoProduto);
            AddFiltroCor(filtroCorProduto);
            AddFiltroCategoria(filtroCategoriaProduto);
            AddFiltroTemas(filtroTemaProduto);
            AddFiltroAcessorios(filtroAcessorioProduto);
            AddFiltroSexo(filtroSexoProduto);
            AddFiltroColecao(filtroColecao.ColeçãoSelecionada);
            AddOrdenacao(tipoOrdenacao);
            MaisFiltros(maisFiltros.FiltrosSelecionados);
            AddFiltroTamanhos(filtroTamanhos);
            // Set again here because the chained constructor was not given this flag and left it
            // false.
            this.obterEstoque = obterEstoque;
            this.keyWords = keyWords;
            // Catálogo stays null unless catalogo is true, so a false argument leaves the field
            // null rather than false.
            if (catalogo)
                Catálogo = catalogo;
        }


        [JsonProperty("numeroPagina")]
        public int NúmeroPagina { get; }
        /// <summary>
        /// Has no JsonProperty attribute, so Newtonsoft writes it under its C# name
        /// QuantidadePorPagina, unlike the camelCase keys around it.
        /// </summary>
        public int QuantidadePorPagina { get; }

        [JsonProperty("codigoSync")]
        public int? CódigoSync { get; }
        public bool? Inativo { get; set; }

        /// <summary>
        /// Collection codes are sent under the codigoCampanha key; AddFiltroColecao fills this
        /// field.
        /// </summary>
        [JsonProperty("codigoCampanha")]
        public IEnumerable<int> ListaDeColeções { get; set; }

        [JsonProperty("catalogo")]
        public bool? Catálogo { get; set; }

        [JsonProperty("codigoProduto")]
        public long? CódigoProduto { get; set; }

        [JsonProperty("codigosProduto")]
        public List<int> CodigosProduto { get; set; }

        [JsonProperty("produtoIds")]
        public List<long> ProdutoIds { get; set; }

        [JsonProperty("codigoFamilia")]
        public List<int?> codigoFamilia { get; set; }

        [JsonProperty("origemEstoque")]
        public int origemEstoque { get; set; }

        [JsonProperty("inativo")]
        public bool? inativo { get; set; }

        [JsonProperty("codigoGrupo")]
        public List<int?> codigoGrupo { get; set; }

        [JsonProperty("codigoTema")]
        public int? codigoTema { get; set; }

        [JsonProperty("codigosTema")]
        public List<int?> codigosTema { get; set; }

        [JsonProperty("codigoEstilo")]
        public List<int?> codigoEstilo { get; set; }

        [JsonProperty("codigoFormato")]
        public int? codigoFormato { get; set; }

        [JsonProperty("infantil")]
        public bool? infantil { get; set; }

        [JsonProperty("sexo")]
        public List<int?> sexo { get; set; }

        [JsonProperty("precoInicial")]
        public decimal? precoInicial { get; set; }

        [JsonProperty("precoFinal")]
        public decimal? precoFinal { get; set; }

        [JsonProperty("codigoCor")]
        public int? codigoCor { get; set; }

        [JsonProperty("codigosCor")]
        public List<int?> codigosCor { get; set; }

        /// <summary>
        /// Category codes go under the codigosGrupo key, which is separate from codigoGrupo, the
        /// field AddFiltroGrupo fills.
        /// </summary>
        [JsonProperty("codigosGrupo")]
        public List<int?> codigosCategoria { get; set; }

        [JsonProperty("tamanhos")]
        public List<int?> tamanhos { get; set; }

        [JsonProperty("codigosAcessorio")]
        public List<int?> codigosAcessorio { get; set; }

        [JsonProperty("obterEstoque")]
        public bool obterEstoque { get; set; }

        [JsonProperty("keyWords")]
        public string keyWords { get; set; }

        [JsonProperty("carregarSubproduto")]
        public bool carregarSubproduto { get; set; }

        [JsonProperty("ordenacao")]
        public int? ordenacao { get; set; }

        /// <summary>
        /// Translates quick-filter keys: Masculino appends 2 and 3 to sexo, Religioso sets
        /// codigoTema to 3, and Infantil forces infantil to true. A null list changes nothing.
        /// Because AddFiltroSexo runs first, sexo may then hold repeats; for example, [2] becomes
        /// [2, 2, 3].
        /// </summary>
        internal void MaisFiltros(IList<FiltroMaisFiltrosViewModel> maisFiltros)
        {
            if (maisFiltros != null)
            {
                if (maisFiltros.Any(x => x.Chave == TipoMaisFiltros.Masculino))
                {
                    if (sexo == null)
                        sexo = new List<int?>();
                    sexo.Add(2);
                    sexo.Add(3);
                }
            }

            if (maisFiltros != null)
            {
                if (maisFiltros.Any(x => x.Chave == TipoMaisFiltros.Religioso))
                {
                    codigoTema = 3;
                }
            }

            if (maisFiltros != null)
            {
                if (maisFiltros.Any(x => x.Chave == TipoMaisFiltros.Infantil))
                {
                    infantil = true;
                }
            }
        }

        /// <summary>
        /// Copies each family code into codigoFamilia, widening int to int?. The list is created on
        /// first use, and later calls append to it rather than replace it.
        /// </summary>
        internal void AddFiltroFamilia(List<int> filtrosFamília)
        {
            if (filtrosFamília.Count > 0)
            {
                if (codigoFamilia == null)
                    codigoFamilia = new List<int?>();

                filtrosFamília.ForEach((f) =>
                {
                    codigoFamilia.Add(f);
                });
            }
        }

        internal void AddFiltroEstoque(int filtrosEstoque)
        {
            origemEstoque = filtrosEstoque;
        }

        /// <summary>
        /// Overwrites infantil outright, even with null; MaisFiltros may later force it to true.
        /// </summary>
        internal void AddFiltroInfantil(bool? filtrosInfantil)
        {
            infantil = filtrosInfantil;
        }

        /// <summary>
        /// Maps the status code: 1 sets inativo to true and 2 sets it to false. Any other value,
        /// such as 0, leaves it null, so neither state is requested.
        /// </summary>
        internal void AddFiltroStatus(int filtroStatus)
        {
            switch (filtroStatus)
            {
                case 1:
                    inativo = true;
                    break;
                case 2:
                    inativo = false;
                    break;
                default:
                    inativo = null;
                    break;
            }
        }


        /// <summary>
        /// Only positive bounds are kept; for example, (0, 100) sets precoFinal to 100 and leaves
        /// precoInicial null.
        /// </summary>
        internal void AddFiltroFaixaPreco(decimal precoInicial = 0M, decimal precoFinal = 0M)
        {
            if (precoInicial > 0)
                this.precoInicial = precoInicial;

            if (precoFinal > 0)
                this.precoFinal = precoFinal;
        }

        /// <summary>
        /// Uses the same append pattern as AddFiltroFamilia, but the input is already int?, so null
        /// entries pass straight into codigoEstilo.
        /// </summary>
        internal void AddFiltroEstilo(List<int?> filtrosEstilo)
        {
            if (filtrosEstilo.Count > 0)
            {
                if (codigoEstilo == null)
                    codigoEstilo = new List<int?>();

                filtrosEstilo.ForEach((f) =>
                {
                    codigoEstilo.Add(f);
                });
            }
        }

        /// <summary>
        /// Sends the sort choice as the enum's underlying integer.
        /// </summary>
        internal void AddOrdenacao(TipoOrdenaçãoEnum chave)
        {
            ordenacao = (int)chave;
        }

        /// <summary>
        /// Fills codigoGrupo from the product-type selection passed in as filtroTipoProduto.
        /// </summary>
        internal void AddFiltroGrupo(List<int> filtroGrupo)
        {
            if (filtroGrupo.Count > 0)
            {
                if (codigoGrupo == null)
                    codigoGrupo = new List<int?>();

                filtroGrupo.ForEach((f) =>
                {
                    codigoGrupo.Add(f);
                });

            }
        }

        /// <summary>
        /// Color codes go to the list field codigosCor; the single codigoCor is left untouched.
        /// </summary>
        internal void AddFiltroCor(List<int> filtroCor)
        {
            if (filtroCor.Count > 0)
            {
                if (codigosCor == null)
                    codigosCor = new List<int?>();

                filtroCor.ForEach((f) =>
                {
                    codigosCor.Add(f);
                });
            }
        }

        internal void AddFiltroCategoria(List<int> filtroCategoria)
        {
            if (filtroCategoria.Count > 0)
            {
                if (codigosCategoria == null)
                    codigosCategoria = new List<int?>();

                filtroCategoria.ForEach((f) =>
                {
                    codigosCategoria.Add(f);
                });
            }
        }

        /// <summary>
        /// A null list leaves ListaDeColeções as it was, and a non-null empty list sets it to an
        /// empty list. Otherwise it becomes a lazy projection of each item's Chave, evaluated only
        /// when enumerated, for example at serialization, so it reflects the source list at that
        /// moment.
        /// </summary>
        internal void AddFiltroColecao(IList<FiltroColeçãoViewModel> filtroColecao)
        {
            if (filtroColecao != null)
            {
                if (ListaDeColeções == null)
                    ListaDeColeções = new List<int>();

                if (filtroColecao.Count > 0)
                {
                    ListaDeColeções = filtroColecao.Select(x => x.Chave);
                }
            }
        }

        /// <summary>
        /// Unlike the other list fields, CodigosProduto keeps plain int values.
        /// </summary>
        internal void AddFiltroCodigosProduto(List<int> filtrosCodigosProduto)
        {
            if (filtrosCodigosProduto.Count > 0)
            {
                if (CodigosProduto == null)
                    CodigosProduto = new List<int>();

                filtrosCodigosProduto.ForEach((f) =>
                {
                    CodigosProduto.Add(f);
                });
            }
        }

        /// <summary>
        /// Fills codigosTema; the single codigoTema is set only by the Religioso shortcut in
        /// MaisFiltros.
        /// </summary>
        internal void AddFiltroTemas(List<int> filtroTema)
        {
            if (filtroTema.Count > 0)
            {
                if (codigosTema == null)
                    codigosTema = new List<int?>();

                filtroTema.ForEach((f) =>
                {
                    codigosTema.Add(f);
                });
            }
        }

        internal void AddFiltroAcessorios(List<int> filtroAcessorio)
        {
            if (filtroAcessorio.Count > 0)
            {
                if (codigosAcessorio == null)
                    codigosAcessorio = new List<int?>();

                filtroAcessorio.ForEach((f) =>
                {
                    codigosAcessorio.Add(f);
                });
            }
        }

        /// <summary>
        /// Runs last among the filters in the long constructor, after MaisFiltros. Its entries are
        /// int? and may be null.
        /// </summary>
        internal void AddFiltroTamanhos(List<int?> filtroTamanho)
        {
            if (filtroTamanho.Count > 0)
            {
                if (tamanhos == null)
                    tamanhos = new List<int?>();

                filtroTamanho.ForEach((f) =>
                {
                    tamanhos.Add(f);
                });
            }
        }

        /// <summary>
        /// Appends the chosen sex codes; MaisFiltros, which runs later, may append 2 and 3 to the
        /// same list.
        /// </summary>
        internal void AddFiltroSexo(List<int> filtroSexo)
        {
            if (filtroSexo.Count > 0)
            {
                if (sexo == null)
                    sexo = new List<int?>();

                filtroSexo.ForEach((f) =>
                {
                    sexo.Add(f);
                });
            }
        }
    }
}
