/*
 * Maps a lighter product row to ProdutosResumidos and prices it with the same two-stage chain as
 * Produto. Global ConfiguraçãoPreço entries apply in insertion order, then an optional
 * ConfiguraçãoPreçoProduto. Assigning Id derives CódigoProduto and CódigoCor from its decimal
 * digits. Those two are [Ignore]d, so they are rebuilt each time Id is assigned.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Eldavo.RalveNix.Core.Utils;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Eldavo.RalveNix.Core.Models
{
    [Table("ProdutosResumidos")]
    public class ProdutoResumido
    {
        private long _id;
        private ConfiguraçãoPreçoProduto _configuraçãoPreçoProduto;

        [PrimaryKey]
        public long Id
        {
            get
            {
                return _id;
            }

            // Id 12345607 gives CódigoProduto 123456 and CódigoCor 7. Id 12345600 gives
            // CódigoProduto 123456 and leaves CódigoCor as it was, which is null on a new object.
            // The long is cast to int before the division and remainder.
            set
            {
                _id = value;
                CódigoProduto = ExtrairPrimeiros6Dígitos();
                var valorCódigoCor = ExtrairÚltimos2Dígitos();
                if (valorCódigoCor > 0)
                {
                    CódigoCor = valorCódigoCor;
                }
            }
        }

        [Column("Titulo"), NotNull]
        public string Título { get; set; }

        [Column("Preco")]
        public decimal? PreçoOriginal { get; set; }

        [Column("PrecoPromocao")]
        public decimal? PreçoPromoção { get; set; }

        [Column("DataTerminoPromocao")]
        public DateTime? DataTerminoPromocao { get; set; }

        [Ignore]
        public decimal? PreçoComConfiguraçãoGeral
        {
            get
            {
                var valorAjustadoAtual = AjustarPreco();
                return valorAjustadoAtual ?? PreçoOriginal;
            }
        }

        /// <summary>
        /// Runs the same chain as Produto.AjustarPreco: each non-null entry transforms the running
        /// value, negatives become 0 and null stays null.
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
        /// Applies the global adjustments, then the product configuration. If that configuration is
        /// absent or yields null, it falls back to the globally adjusted price.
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

        [Ignore]
        public bool PossuiCustomizaçãoDePreçoAtiva => (_configuraçãoPreço != null &&
                                         (_configuraçãoPreço.Any(a => a.ValorReajuste != 0) ||
                                          _configuraçãoPreço.Any(a => a.PercentualReajuste != 0))
                                         ||
                                         _configuraçãoPreçoProduto != null);

        [Column("CodigoSync"), Indexed(Name = "IX_CodigoSyncResumido")]
        public int CódigoSync { get; set; }

        [Ignore]
        public int CódigoProduto { get; private set; }

        [Ignore]
        public int? CódigoCor { get; private set; }

        [Ignore]
        public CorLetraSanto CorLetraSanto { get; set; }
        public string ImagensSequência { get; set; }

        [Column("CodigoTipo")]
        public int CódigoTipo { get; set; }

        /// <summary>
        /// Integer division drops the last two digits, which the Id setter treats as the color.
        /// </summary>
        private int ExtrairPrimeiros6Dígitos()
        {
            return (int)this._id / 100;
        }
        private int ExtrairÚltimos2Dígitos()
        {
            return (int)this._id % 100;
        }

        /// <summary>
        /// Initialized at its declaration and never reassigned, so the price getters always have a
        /// list to iterate.
        /// </summary>
        private List<ConfiguraçãoPreço> _configuraçãoPreço = new List<ConfiguraçãoPreço>();

        /// <summary>
        /// Takes one configuration per call and appends it. Null is ignored.
        /// </summary>
        public void DefinirConfiguraçãoPreço(ConfiguraçãoPreço configuraçãoPreço)
        {
            if (configuraçãoPreço != null)
            {
                _configuraçãoPreço.Add(configuraçãoPreço);
            }
        }

        /// <summary>
        /// Replaces the product configuration. Passing null cannot clear one already set.
        /// </summary>
        public void DefinirConfiguraçãoPreçoProduto(ConfiguraçãoPreçoProduto configuraçãoPreçoProduto)
        {
            if (configuraçãoPreçoProduto != null)
            {
                _configuraçãoPreçoProduto = configuraçãoPreçoProduto;
            }
        }
    }
}
