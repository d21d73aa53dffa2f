/*
 * Factory with an initialization step and an accessor returning an IEldavoOAuth2Authenticator.
 */
using Eldavo.RalveNix.Core.ViewModels;
using Eldavo.RalveNix.Core.Seguranca;

namespace Eldavo.RalveNix.Core.Factories
{
    public interface IEldavoAuthenticatorFactory
    {
        void Inicializar();

        IEldavoOAuth2Authenticator Obter();
    }
}
