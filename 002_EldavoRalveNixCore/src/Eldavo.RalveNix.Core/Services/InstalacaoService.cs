/*
 * Supplies the app's installation number and caches it in preferences. BuscarNumerodeInstalacao
 * returns the cached value when it is positive. Otherwise it calls GerarNumeroDeInstalacao, which
 * fetches an installation entity from the server through the generic sync service, stores its Id
 * and returns it.
 */
using Eldavo.RalveNix.Core.Infraestrutura;
using Eldavo.RalveNix.Core.Models;
using Eldavo.RalveNix.Core.Models.DTOs;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials.Interfaces;
using Prism.Logging;

namespace Eldavo.RalveNix.Core.Services
{
    public class InstalacaoService : IInstalacaoService
    {
        private readonly IRalveNixEldavoService<Instalacao, InstalacaoDTO> _ralveNixEldavoService;
        private readonly IConnectivity _connectivity;
        private readonly EldavoAppCenterLogger _logger;

        protected readonly IPreferences _preferências;


        public InstalacaoService(IRalveNixEldavoService<Instalacao, InstalacaoDTO> ralveNixEldavoService, IConnectivity connectivity, EldavoAppCenterLogger logger, IPreferences preferências)
        {
            _ralveNixEldavoService = ralveNixEldavoService;
            _connectivity = connectivity;
            _logger = logger;
            _preferências = preferências;

        }
        public async Task<int> GerarNumeroDeInstalacao()
        {
            // Without internet, or when the fetch throws, the result is 0 and nothing is stored,
            // so the next lookup asks the server again. A null entity from the service (no token
            // or a bad status) throws on .Id and ends the same way, logged.
            if (_connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet)
            {
                try
                {
                    var dadosInstalacao = await _ralveNixEldavoService.ObterDadosDeEntidadeDoServidor();
                    _preferências.Set("NumeroInstalcaoApp", dadosInstalacao.Id);
                    return dadosInstalacao.Id;
                }
                catch (Exception ex)
                {
                    _logger.Report(ex);
                }
            }
            return 0;
        }

        public async Task<int> BuscarNumerodeInstalacao()
        {
            // The preference key must be spelled the same here and in the writer above. 0 is the
            // default when the key is absent, and any value not above 0 counts as missing.
            int NumeroInstalcaoApp = _preferências.Get("NumeroInstalcaoApp", 0);
            if (NumeroInstalcaoApp > 0)
            {
                return NumeroInstalcaoApp;
            }
            NumeroInstalcaoApp = await GerarNumeroDeInstalacao();
            return NumeroInstalcaoApp;
        }
    }
}
