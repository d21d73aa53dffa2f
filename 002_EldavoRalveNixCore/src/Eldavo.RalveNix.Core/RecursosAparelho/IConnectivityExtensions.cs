/*
 * Connectivity checks: one for Internet over WiFi, and one that decides whether product sync may
 * run given the WiFi-only preference.
 */
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Essentials.Interfaces;

namespace Eldavo.RalveNix.Core.RecursosAparelho
{
    public static class IConnectivityExtensions
    {
        public static bool EstáConectadoÀInternetComWiFi(this IConnectivity connectivity)
        {
            bool est = connectivity.NetworkAccess == NetworkAccess.Internet;
            var prof = connectivity.ConnectionProfiles;
            // A null profile list makes the comparison with true fail, so the result is false.
            return est && prof?.Contains(ConnectionProfile.WiFi) == true;
        }

        public static bool PossuiConexãoParaSincronizaçãoDeProdutos(this IConnectivity connectivity, IPreferences preferences)
        {
            if (connectivity.EstáConectadoÀInternetComWiFi())
            {
                return true;
            }

            bool connectedInternet = connectivity.NetworkAccess == NetworkAccess.Internet;
            // An unset preference reads as false, so mobile data is allowed until WiFi-only is
            // turned on. For example, cellular Internet with no preference returns true.
            bool sincProdutosSomenteWiFi = preferences.Get("SincProdutosSomenteWiFi", false);

            return connectedInternet && !sincProdutosSomenteWiFi;
        }
    }
}
