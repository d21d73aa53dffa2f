using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Auth;

namespace Eldavo.RalveNix.Core.Seguranca
{
    public interface IEldavoOAuth2Authenticator
    {
        string ClientId { get; }
        /// <summary>
        /// Both login and refresh resolve to a Xamarin.Auth Account.
        /// </summary>
        Task<Account> Login();
        Task<Account> PedirRefreshToken(IDictionary<string, string> queryValues);
    }
}
