/*
 * Creates HttpClient instances: either a plain one, or one whose base address is the API server
 * URL from the config file. Every call makes a new client.
 */
using Flurl;
using Eldavo.RalveNix.Core.Models.Config;
using System;
using System.Net.Http;

namespace Eldavo.RalveNix.Core.Factories
{
    public class HttpClientFactory : IHttpClientFactory
    {
        private IConfigFile _configFile;

        public HttpClientFactory(IConfigFile configFile)
        {
            _configFile = configFile;
        }

        public HttpClient CriarHttpClient()
        {
            return new HttpClient();
        }

        public HttpClient CriarHttpClientParaAPIManager()
        {
            // The Uri constructor throws if the configured server URL is null or not an absolute
            // URI.
            return new HttpClient
            {
                BaseAddress = new Uri(_configFile.ConfigRoot.Api.ServerUrl),
            };
        }
    }
}
