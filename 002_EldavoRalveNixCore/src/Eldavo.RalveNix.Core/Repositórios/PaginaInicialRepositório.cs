/*
 * Caches one start-page PaginaInicialDTO as JSON under the "PaginaInicial" application property.
 * ObterPaginaInicialOnline drives the refresh: it fetches the active page from IEldavoAPIService
 * and compares it with the cached one through PaginaInicialNova. Only then does it call
 * SalvarPaginaInicial, which stores the page only when the current time lies inside its
 * DataInicio–DataFim window. Readers get a new empty DTO when the properties or the key are
 * absent.
 */
using Microsoft.IdentityModel.Tokens;
using Prism.AppModel;
using Eldavo.RalveNix.Core.Controles;
using Eldavo.RalveNix.Core.Database;
using Eldavo.RalveNix.Core.Models;
using Eldavo.RalveNix.Core.Models.DTOs;
using Eldavo.RalveNix.Core.Seguranca;
using Eldavo.RalveNix.Core.Services;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Eldavo.RalveNix.Core.Repositórios
{
    public class PaginaInicialRepositório : IPaginaInicialRepositório
    {
        private readonly IApplicationStore _applicationStore;
        private readonly IEldavoAPIService _eldavoApiService;

        public PaginaInicialRepositório(IEldavoAPIService eldavoApiService, IApplicationStore applicationStore)
        {
            _eldavoApiService = eldavoApiService;
            _applicationStore = applicationStore;
        }

        public async Task SalvarPaginaInicial(PaginaInicialDTO paginaInicialDTO)
        { 
            if (_applicationStore is null || _applicationStore.Properties is null || paginaInicialDTO is null) return;
                     
            // DataInicio is inclusive and DataFim exclusive, both compared against local
            // DateTime.Now. A page outside the window is not stored, and any cached page is left
            // in place, since removal happens only inside this branch.
            if (paginaInicialDTO.DataInicio <= DateTime.Now && paginaInicialDTO.DataFim > DateTime.Now)
            {
                RemoverPaginaInicial();
                string data = Newtonsoft.Json.JsonConvert.SerializeObject(paginaInicialDTO);
                _applicationStore.Properties["PaginaInicial"] = data;
                await _applicationStore.SavePropertiesAsync();
            }
        }

        public PaginaInicialDTO ObterPaginaInicial()
        {
            if (_applicationStore is null || _applicationStore.Properties is null || _applicationStore.Properties.IsNullOrEmpty())
            {
                return new PaginaInicialDTO();
            }

            if (_applicationStore.Properties?.ContainsKey("PaginaInicial") ?? false)
            {
                var paginaInicial = _applicationStore.Properties["PaginaInicial"];
                if (paginaInicial != null)
                {
                    var resultado = Newtonsoft.Json.JsonConvert.DeserializeObject<PaginaInicialDTO>(paginaInicial.ToString());
                    return resultado;
                }
            }

            return new PaginaInicialDTO();
        }

        public bool RemoverPaginaInicial()
        {
            if (_applicationStore.Properties is null) return false;

            return _applicationStore.Properties.Remove("PaginaInicial");
        }

        public async Task ObterPaginaInicialOnline()
        {
            var paginaInicialOnline = await _eldavoApiService.ObterPaginaInicialAtiva();
            var paginaInicialEhNova = PaginaInicialNova(paginaInicialOnline, ObterPaginaInicial());
            if (paginaInicialEhNova)
            {
                await SalvarPaginaInicial(paginaInicialOnline);
            }
        }

        public bool PaginaInicialNova(PaginaInicialDTO paginaInicialOnline, PaginaInicialDTO paginaInicialLocal)
        {
            if (paginaInicialOnline == null) return false;
            // ObterPaginaInicial returns an empty DTO rather than null when nothing is cached, so
            // that case is decided by the Id and DataAlt comparisons below.
            if (paginaInicialLocal == null) return true;
            // Either a different Id or a changed DataAlt counts as new. Local Id 5 with online Id
            // 5 and a different DataAlt returns true; equal Id and DataAlt return false.
            if (paginaInicialLocal.Id != paginaInicialOnline.Id)
            {
                return true;
            }

            if (paginaInicialLocal.DataAlt != paginaInicialOnline.DataAlt)
            {
                return true;
            }

            return false;
        }
    }
}
