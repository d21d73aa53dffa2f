/*
 * Process-wide mutable slot holding a single Xamarin.Auth WebAuthenticator.
 */
using Xamarin.Auth;

namespace Eldavo.RalveNix.Core.Seguranca
{
    public static class AutenticadorEstado
    {
        public static WebAuthenticator Authenticator;
    }
}
