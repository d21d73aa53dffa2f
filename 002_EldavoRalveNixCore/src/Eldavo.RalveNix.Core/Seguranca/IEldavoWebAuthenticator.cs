using System.Threading.Tasks;
namespace Eldavo.RalveNix.Core.Seguranca
{
    public interface IEldavoWebAuthenticator
    {
        /// <summary>
        /// Set by LoginAsync; an empty string means no token was obtained.
        /// </summary>
        string AuthToken { get; set; }
        Task LoginAsync();
    }
}
