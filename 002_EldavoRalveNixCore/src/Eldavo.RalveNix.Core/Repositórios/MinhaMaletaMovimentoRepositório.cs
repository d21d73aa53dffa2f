/*
 * Keeps the list of maleta movements as one JSON string under the "MovimentoMaleta" key of the
 * Prism IApplicationStore properties. Every write replaces the entire list, and every read
 * deserializes all of it before filtering in memory. SalvarMovimento is the only method that
 * persists through SavePropertiesAsync, while RemoverMovimentos changes only the in-memory
 * dictionary. The read methods share one guard: null or empty properties give an empty list. A
 * missing key gives an empty list in some readers and null in others.
 */
using Microsoft.IdentityModel.Tokens;
using Prism.AppModel;
using Eldavo.RalveNix.Core.Controles;
using Eldavo.RalveNix.Core.Database;
using Eldavo.RalveNix.Core.Models;
using Eldavo.RalveNix.Core.Models.DTOs;
using Eldavo.RalveNix.Core.Models.Enums;
using Eldavo.RalveNix.Core.Models.Extensions;
using Eldavo.RalveNix.Core.Seguranca;
using Eldavo.RalveNix.Core.Services;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Eldavo.RalveNix.Core.Repositórios
{
    public class MinhaMaletaMovimentoRepositório : IMinhaMaletaMovimentoRepositório
    {
        private readonly IApplicationStore _applicationStore;

        public MinhaMaletaMovimentoRepositório(IApplicationStore applicationStore)
        {
            _applicationStore = applicationStore;
        }

        /// <summary>
        /// Callers must pass the full list to keep, because the stored value is overwritten, not
        /// appended. A null or empty list returns early without touching storage, so it cannot
        /// clear saved movements; RemoverMovimentos does that.
        /// </summary>
        public async Task SalvarMovimento(List<MinhaMaletaMovimento> movimentos)
        {
            if (_applicationStore.Properties is null
                    || movimentos is null
                    || movimentos.IsNullOrEmpty()) return;
          

            string data = Newtonsoft.Json.JsonConvert.SerializeObject(movimentos);

            _applicationStore.Properties["MovimentoMaleta"] = data;
            await _applicationStore.SavePropertiesAsync();
        }

        /// <summary>
        /// There is no await inside, so this and the other readers run synchronously and return an
        /// already completed task.
        /// </summary>
        public async Task<List<MinhaMaletaMovimento>> ObterMovimentos()
        {
            if (_applicationStore.Properties is null || _applicationStore.Properties.IsNullOrEmpty())
            {
                return new List<MinhaMaletaMovimento>();
            }

            if (_applicationStore.Properties.ContainsKey("MovimentoMaleta"))
            {
                string movimentos = _applicationStore.Properties["MovimentoMaleta"] as string;
                var resultado = Newtonsoft.Json.JsonConvert.DeserializeObject<List<MinhaMaletaMovimento>>(movimentos);
               
                return resultado;
            }

            return new List<MinhaMaletaMovimento>();
        }




        /// <summary>
        /// Removes the key from the in-memory properties and reports whether it was present.
        /// Nothing here calls SavePropertiesAsync, so the removal is written out only when a later
        /// save runs.
        /// </summary>
        public bool RemoverMovimentos()
        {
            if (_applicationStore.Properties is null) return false;

            return _applicationStore.Properties.Remove("MovimentoMaleta");
        }



        public async Task<List<MinhaMaletaMovimento>> ObterIdsMovimentosCadastrados()
        {
            if (_applicationStore.Properties is null || _applicationStore.Properties.IsNullOrEmpty())
            {
                return new List<MinhaMaletaMovimento>();
            }

            if (_applicationStore.Properties.ContainsKey("MovimentoMaleta"))
            {
                  string movimentos = _applicationStore.Properties["MovimentoMaleta"] as string;
                var resultado = Newtonsoft.Json.JsonConvert.DeserializeObject<List<MinhaMaletaMovimento>>(movimentos);
                // Returns whole movement objects reduced by IdOrigem, not bare ids. A missing key
                // yields null rather than an empty list, so callers must check for null.
                var listaFinal = IEnumerableExtensions.DistinctBy(resultado, x => x.IdOrigem).ToList();
                
                return listaFinal;
            }

            return null;
        }


        public async Task<List<MinhaMaletaMovimento>> ObterMovimentosPorIdOrigem(string idOrigem, MinhaMaletaTipoMovimentoEnum tipoMovimento)
        {
            if (_applicationStore.Properties is null || _applicationStore.Properties.IsNullOrEmpty())
            {
                return new List<MinhaMaletaMovimento>();
            }

            if (_applicationStore.Properties.ContainsKey("MovimentoMaleta"))
            {
                string movimentos = _applicationStore.Properties["MovimentoMaleta"] as string;
                var resultado = Newtonsoft.Json.JsonConvert.DeserializeObject<List<MinhaMaletaMovimento>>(movimentos);
                // Matches by suffix, and only for the given TipoMovimento: idOrigem "42" selects
                // movements with IdOrigem "42" or "1042". Every stored IdOrigem must be non-null,
                // or EndsWith throws.
                var listaFinal = resultado.Where(x => x.IdOrigem.EndsWith(idOrigem) && x.TipoMovimento == tipoMovimento);
                return listaFinal.ToList();
            }

            return new List<MinhaMaletaMovimento>();
        }




        public async Task<List<MinhaMaletaMovimento>> ObterMovimentosNoPeríodo(DateTime DataInicioPeríodoFiltro, DateTime DataFimPeríodoFiltro)
        {
            if (_applicationStore.Properties is null || _applicationStore.Properties.IsNullOrEmpty())
            {
                return new List<MinhaMaletaMovimento>();
            }

            if (_applicationStore.Properties.ContainsKey("MovimentoMaleta"))
            {
                string movimentos = _applicationStore.Properties["MovimentoMaleta"] as string;
                var resultado = Newtonsoft.Json.JsonConvert.DeserializeObject<List<MinhaMaletaMovimento>>(movimentos);

                
                // DataMovimento is stored as text and parsed with DateTime.Parse under the current
                // culture on each comparison. Both bounds are inclusive, so with an end bound at
                // midnight a movement at 10:00 that same day is excluded. An unparsable date
                // throws FormatException.
                IEnumerable<MinhaMaletaMovimento> resultadosPeríodo = resultado.Where(a => DateTime.Parse(a.DataMovimento) >= DataInicioPeríodoFiltro && DateTime.Parse(a.DataMovimento) <= DataFimPeríodoFiltro);


                var lista = resultadosPeríodo.ToList();
                return lista;
            }

            return null;
        }




        public async Task<List<MinhaMaletaMovimento>> ObterMovimentosPorTipo(MinhaMaletaTipoMovimentoEnum tipoMovimento)
        {
            if (_applicationStore.Properties is null || _applicationStore.Properties.IsNullOrEmpty())
            {
                return new List<MinhaMaletaMovimento>();
            }

            if (_applicationStore.Properties.ContainsKey("MovimentoMaleta"))
            {
                string movimentos = _applicationStore.Properties["MovimentoMaleta"] as string;
                var resultado = Newtonsoft.Json.JsonConvert.DeserializeObject<List<MinhaMaletaMovimento>>(movimentos);

                // Filters only on TipoMovimento; a missing key makes this method return null.
                var listaFinal = resultado.Where(x => x.TipoMovimento == tipoMovimento);

                return listaFinal.ToList();
            }

            return null;
        }
    }
}
