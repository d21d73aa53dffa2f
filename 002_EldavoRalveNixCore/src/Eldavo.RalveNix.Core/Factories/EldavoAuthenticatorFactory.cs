/*
 * Holds one OAuth2 authenticator built from the config file. Inicializar must run before Obter,
 * which otherwise returns null, and each Inicializar call replaces the held instance.
 */
using Eldavo.RalveNix.Core.Models.Config;
using Eldavo.RalveNix.Core.Seguranca;

namespace Eldavo.RalveNix.Core.Factories
{
    public class EldavoAuthenticatorFactory : IEldavoAuthenticatorFactory
    {
        private IEldavoOAuth2Authenticator _authenticator;
        private readonly IConfigFile _configFile;

        public EldavoAuthenticatorFactory(IConfigFile configFile) {
            _configFile = configFile;
        }

        public void Inicializar()
        {
            _authenticator = new EldavoOAuth2Authenticator(_configFile);
        }

        public IEldavoOAuth2Authenticator Obter()
        {
            return _authenticator;
        }
    }
}
