/*
 * Periodic background task that runs one pass of survey synchronization through a synchronizer
 * resolved from the Prism container. StartJob awaits that pass and returns false. Interval is
 * never assigned and stays zero.
 */
using Matcha.BackgroundService;
using Prism.DryIoc;
using Prism.Ioc;
using Eldavo.RalveNix.Core.Services.Sincronizacao;
using System;
using System.Threading.Tasks;

namespace Eldavo.RalveNix.Core.ServicoEmSegundoPlano
{
    public class PesquisaService : IPeriodicTask
    {
        private readonly ISincronizadorDePesquisa _sincronizadorDePesquisa;
        public TimeSpan Interval { get; }

        public PesquisaService()
        {
            _sincronizadorDePesquisa = PrismContainerExtension.Current.Resolve<ISincronizadorDePesquisa>();
        }
        public async Task<bool> StartJob()
        {
            await JobSincronizacaoPesquisas();
            return false;
        }
        private async Task JobSincronizacaoPesquisas()
        {
            await _sincronizadorDePesquisa.SincronizarPesquisas();
        }
    }
}
