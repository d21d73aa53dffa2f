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
}
