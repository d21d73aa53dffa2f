/*
 * Maps a catalog product to the sqlite-net table Produtos and holds in-memory relations
 * (accessories, sizes, similars, related sets and other colors) that [Ignore] keeps out of the
 * table. Prices pass through two stages. First, PreçoOriginal goes through each global
 * ConfiguraçãoPreço added by DefinirConfiguraçãoPreço, in the order they were added. Then that
 * result goes through the single ConfiguraçãoPreçoProduto, if one was set. The Adicionar methods
 * stamp this product's Id onto each child before appending it, so Id should be assigned before
 * calling them.
 */
using System.Collections.Generic;
using System.Linq;
using SQLite;
using Eldavo.RalveNix.Core.Utils;
using System;
using Eldavo.RalveNix.Core.Models.DTOs;
using System.Diagnostics.Contracts;

namespace Eldavo.RalveNix.Core.Models
{
    [Table("Produtos")]
    public class Produto
    {
        /// <summary>
        /// Holds the global adjustments in insertion order. It is created in the constructor and
        /// only appended to afterwards, so the price getters never meet a null list.
        /// </summary>
        private List<ConfiguraçãoPreço> _configuraçãoPreço;
        /// <summary>
        /// Optional per-product adjustment, applied after the global ones. It stays null until
        /// DefinirConfiguraçãoPreçoProduto receives a non-null value.
        /// </summary>
        private ConfiguraçãoPreçoProduto _configuraçãoPreçoProduto;

        /// <summary>
        /// Creates every collection empty, so the Adicionar methods and price getters work on a
        /// fresh object.
        /// </summary>
        public Produto()
        {
            Acessórios = new List<ProdutoAcessório>();
            Similares = new List<ProdutoSimilar>();
            ConjuntosRelacionados = new List<ConjuntoRelacionado>();
            Tamanhos = new List<ProdutoTamanho>();
            Cores = new List<Produto>();
            _configuraçãoPreço = new List<ConfiguraçãoPreço>();
        }

        [PrimaryKey]
        public long Id { get; set; }

        [Column("CodigoProduto")]
        public int CódigoProduto { get; set; }

        [Column("Titulo"), NotNull]
        public string Título { get; set; }

        [Column("CodigoCor")]
        public int? CódigoCor { get; set; }

        [Column("CodigoFamilia")]
        public int CódigoFamilia { get; set; }

        [Column("CodigoTipo")]
        public int CódigoTipo { get; set; }

        [Column("Descricao"), NotNull]
        public string Descrição { get; set; }

        public string Conceito { get; set; }

        /// <summary>
        /// Base price before any adjustment. A null here flows through AjustarPreco and both
        /// computed prices.
        /// </summary>
        [Column("Preco")]
        public decimal? PreçoOriginal { get; set; }

        /// <summary>
        /// Applies only the global adjustments and ignores the per-product configuration. If the
        /// adjustment yields null, it falls back to PreçoOriginal.
        /// </summary>
        public decimal? PreçoComConfiguraçãoGeral
        {
            get
            {
                var valorAjustadoAtual = AjustarPreco();
                return valorAjustadoAtual ?? PreçoOriginal;
            }
        }

        /// <summary>
        /// Feeds each non-null configuration the previous result, so later entries see earlier
        /// changes. If the chain ends at -5, it returns 0. A null total stays null, because a
        /// lifted comparison with null is false.
        /// </summary>
        private decimal? AjustarPreco()
        {
            decimal? valorModificado = PreçoOriginal;

            foreach (var configuraçãoPreçoAtual in _configuraçãoPreço)
            {
                if (configuraçãoPreçoAtual is null)
                {
                    continue;
                }

                valorModificado = configuraçãoPreçoAtual.AjustarPreço(valorModificado);
            }

            return valorModificado < 0 ? 0 : valorModificado;
        }

        /// <summary>
        /// Applies the global adjustments first and then the product configuration. If that
        /// configuration is absent or returns null, the globally adjusted price is returned.
        /// </summary>
        [Ignore]
        public decimal? PreçoFinalCalculado
        {
            get
            {
                var valorAjustadoAtual = AjustarPreco();
                var valorOriginal = valorAjustadoAtual ?? PreçoOriginal;

                var preçoFinalCalculado = _configuraçãoPreçoProduto?.AplicarConfiguraçãoPreço(valorOriginal);

                return preçoFinalCalculado ?? valorOriginal;
            }
        }

        [Column("DataTerminoPromocao")]
        public DateTime? DataTerminoPromocao { get; set; }

        [Column("PrecoPromocao")]
        public decimal? PreçoPromoção { get; set; }

        /// <summary>
        /// Each call appends, so passing the same list twice applies those adjustments twice. A
        /// null list is ignored.
        /// </summary>
        public void DefinirConfiguraçãoPreço(List<ConfiguraçãoPreço> configuraçãoPreço)
        {
            if (configuraçãoPreço != null)
            {
                _configuraçãoPreço.AddRange(configuraçãoPreço);
            }
        }

        public void DefinirConfiguraçãoPreço(ConfiguraçãoPreço configuraçãoPreçoUnica)
        {
            if (configuraçãoPreçoUnica != null)
            {
                _configuraçãoPreço.Add(configuraçãoPreçoUnica);
            }
        }

        /// <summary>
        /// Replaces any earlier product configuration. Null is ignored, so this method cannot clear
        /// a configuration already set.
        /// </summary>
        public void DefinirConfiguraçãoPreçoProduto(ConfiguraçãoPreçoProduto configuraçãoPreçoProduto)
        {
            if (configuraçãoPreçoProduto != null)
            {
                _configuraçãoPreçoProduto = configuraçãoPreçoProduto;
            }
        }

        /// <summary>
        /// True when any global entry has a nonzero value or percentage, or when a product
        /// configuration exists. Global entries whose value and percentage are both zero do not
        /// count.
        /// </summary>
        [Ignore]
        public bool PossuiCustomizaçãoDePreçoAtiva => (_configuraçãoPreço != null &&
                                         (_configuraçãoPreço.Any(a => a.ValorReajuste != 0) ||
                                          _configuraçãoPreço.Any(a => a.PercentualReajuste != 0))
                                         ||
                                         _configuraçãoPreçoProduto != null);

        /// <summary>
        /// Chooses its message only by whether the global list is null, not by its contents.
        /// MensagemCustomizadaDePreçoAtivo inspects the adjustments themselves.
        /// </summary>
        [Ignore]
        public string MensagemCustomizadaDePreçoAtivo2 => _configuraçãoPreço is null
                ? "*Você modificou o preço deste produto. Para reverter essa mudança vá em Configuração de Preço."
                : "*Você modificou os preços de todos os produtos do aplicativo. Para reverter essa mudança vá em Configuração de Preço.";


        /// <summary>
        /// Returns the all-products message when any global entry has a nonzero value or
        /// percentage. Otherwise it returns the this-product message, which also covers a product
        /// configuration alone or no customization at all.
        /// </summary>
        [Ignore]
        public string MensagemCustomizadaDePreçoAtivo
        {
            get
            {
                var mensagem = String.Empty;

                if (_configuraçãoPreço is null is false)
                {
                    if (_configuraçãoPreço.Any(a => a.ValorReajuste != 0))
                    {
                        mensagem = "*Você modificou os preços de todos os produtos do aplicativo. Para reverter essa mudança vá em Configuração de Preço.";
                        return mensagem;
                    }
                }

                if (_configuraçãoPreço is null is false)
                {
                    if (_configuraçãoPreço.Any(a => a.PercentualReajuste != 0))
                    {
                        mensagem = "*Você modificou os preços de todos os produtos do aplicativo. Para reverter essa mudança vá em Configuração de Preço.";
                        return mensagem;
                    }
                }

                mensagem = "*Você modificou o preço deste produto. Para reverter essa mudança vá em Configuração de Preço.";

                return mensagem;
            }
        }

        [Column("Catalogo")]
        public bool Catálogo { get; set; }

        public bool Inativo { get; set; }

        public DateTimeOffset DataEntradaLinha { get; set; }

        [Column("DataAlteracao")]
        public DateTimeOffset DataAlteração { get; set; }

        [NotNull]
        public Sexo Sexo { get; set; }

        public bool Infantil { get; set; }

        [Column("CodigoCampanha")]
        public int? CódigoCampanha { get; set; }

        [Column("CodigoTema")]
        public int? CódigoTema { get; set; }

        [Column("CodigoEstilo")]
        public int? CódigoEstilo { get; set; }

        /// <summary>
        /// The index is named IX_CodigoSync here; ProdutoResumido gives its own column a different
        /// index name.
        /// </summary>
        [Column("CodigoSync"), Indexed(Name = "IX_CodigoSync")]
        public int CódigoSync { get; set; }

        [Column("CodigoFormato")]
        public int? CódigoFormato { get; set; }

        public string ImagensSequência { get; set; }

        /// <summary>
        /// These lists are getter-only and created in the constructor. Fill them through the
        /// Adicionar methods, which also set each child's link back to this product.
        /// </summary>
        [Ignore]
        public List<ProdutoAcessório> Acessórios { get; }

        [Ignore]
        public List<ProdutoTamanho> Tamanhos { get; }

        [Ignore]
        public CorLetraSanto CorLetraSanto { get; set; }

        [Ignore]
        public List<ProdutoSimilar> Similares { get; }

        /// <summary>
        /// Unlike the other relations, this list has a setter. AdicionarOutrasCores adds to it
        /// without changing the added products.
        /// </summary>
        [Ignore]
        public List<Produto> Cores { get; set; }

        [Ignore]
        public string DescricaoCorComercial { get; set; }

        [Ignore]
        public EstoqueDistribuidorDTO Estoque { get; set; }

        [Ignore]
        public List<ConjuntoRelacionado> ConjuntosRelacionados { get; }

        /// <summary>
        /// Adds nothing for null or empty input. The added products keep their own Id.
        /// </summary>
        public void AdicionarOutrasCores(IEnumerable<Produto> outrasCores)
        {
            if (outrasCores != null && outrasCores.Any())
            {
                Cores.AddRange(outrasCores);
            }
        }

        /// <summary>
        /// Sets each accessory's IdProduto to this Id before appending. A product still at the
        /// default Id 0 therefore produces accessories pointing at 0.
        /// </summary>
        public void AdicionarAcessórios(IEnumerable<ProdutoAcessório> acessórios)
        {
            if (acessórios != null && acessórios.Any())
            {
                foreach (var acessório in acessórios)
                {
                    acessório.IdProduto = Id;
                }

                Acessórios.AddRange(acessórios);
            }
        }

        /// <summary>
        /// Writes this Id into each item's IdProdutoSimilar before appending.
        /// </summary>
        public void AdicionarSimilares(IEnumerable<ProdutoSimilar> similares)
        {
            if (similares != null && similares.Any())
            {
                foreach (var similar in similares)
                {
                    similar.IdProdutoSimilar = Id;
                }

                Similares.AddRange(similares);
            }
        }

        /// <summary>
        /// Writes this Id into each item's IdProdutoRelacionado before appending.
        /// </summary>
        public void AdicionarConjuntosRelacionados(IEnumerable<ConjuntoRelacionado> conjuntosRelacionados)
        {
            if (conjuntosRelacionados != null && conjuntosRelacionados.Any())
            {
                foreach (var item in conjuntosRelacionados)
                {
                    item.IdProdutoRelacionado = Id;
                }

                ConjuntosRelacionados.AddRange(conjuntosRelacionados);
            }
        }

        /// <summary>
        /// Writes this Id into each size's IdProduto before appending.
        /// </summary>
        public void AdicionarTamanhos(IEnumerable<ProdutoTamanho> tamanhos)
        {
            if (tamanhos != null && tamanhos.Any())
            {
                foreach (var item in tamanhos)
                {
                    item.IdProduto = Id;
                }

                Tamanhos.AddRange(tamanhos);
            }
        }
    }
}
