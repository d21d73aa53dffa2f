using Eldavo.RalveNix.Core.Helpers;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Eldavo.RalveNix.Core.Seguranca
{
    public interface IUserSession
    {
        Task<string> ObterApelido();
        Task<string> ObterAccessToken();
        Task<string> ObterIdToken();
        Task<string> ObterRefreshToken();
        Task<string> ObterNome();
        Task<string> ObterEmail();
        Task<string> ObterIdUsuario();
        Task<string> ObterSub();
        Task<string> ObterUserName();
        Task<string> ObterFotoPerfil();
        Task<string> ObterCódigoDoCliente();
        Task<bool> ObterEstáLogado();
        Task TentarLogin();
        void Logout();
        /// <summary>
        /// Checked by most API calls before they read the access token; false makes them skip the
        /// request.
        /// </summary>
        Task<bool> UsuárioPossuiAccessTokenVálido();
        Task<bool> PossuiDadosNecessáriosParaEvitarLogin();
    }
}
