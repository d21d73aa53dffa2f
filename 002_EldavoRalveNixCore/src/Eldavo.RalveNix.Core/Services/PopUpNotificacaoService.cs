using System.Linq;
using System.Threading.Tasks;
using Matcha.BackgroundService;
using Eldavo.RalveNix.Core.Helpers;
using Eldavo.RalveNix.Core.Repositórios;
using Prism.Navigation;

namespace Eldavo.RalveNix.Core.Services
{
    public interface IPopUpNotificacaoService
    {
        Task JobNoticação();

        Task JobMensagens();
    }

    public class PopUpNotificacaoService : IPopUpNotificacaoService
    {
        private readonly NotificadorRecebíveis _notificadorRecebíveis;
        private readonly IConsultoraAPIService _consultoraAPIService;

        public PopUpNotificacaoService(NotificadorRecebíveis notificadorRecebíveis, IConsultoraAPIService consultoraAPIService)
        {
            _notificadorRecebíveis = notificadorRecebíveis;
            _consultoraAPIService = consultoraAPIService;
        }

        public async Task JobNoticação()
        {
            await _notificadorRecebíveis.GerarNotificaçõesParaTodosRecebíveisPendentes();
        }

        /// <summary>
        /// Nothing here marks a message as viewed, so each run notifies every message the API still
        /// reports as unviewed.
        /// </summary>
        public async Task JobMensagens()
        {
            var listaMensagens = await _consultoraAPIService.ObterListaMensagens();
            // A null list or null Messages ends the run without notifications.
            if (listaMensagens?.Messages == null)
            {
                return;
            }

            var gerenciadorNotificacoes = Xamarin.Forms.DependencyService.Get<IGerenciadorNotificacoes>();
            foreach (var mensagem in listaMensagens.Messages.Where(x => !x.Viewed))
            {
                // The message id goes as the navigation parameter for "MensagemPage".
                gerenciadorNotificacoes.EnviarNotificacao("RalveNix Eldavo", mensagem.Title, "MensagemPage", param: mensagem.Id.ToString());
            }
        }
    }
}
