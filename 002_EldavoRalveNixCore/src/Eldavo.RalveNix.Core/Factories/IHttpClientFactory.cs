/*
 * Creates HttpClient instances, a general one and one for the API manager.
 */
using System.Net.Http;

namespace Eldavo.RalveNix.Core.Factories
{
    public interface IHttpClientFactory
    {
        HttpClient CriarHttpClient();

        HttpClient CriarHttpClientParaAPIManager();
    }
}
