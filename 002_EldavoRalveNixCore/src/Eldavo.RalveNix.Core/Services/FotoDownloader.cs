/*
 * Gets a product photo as bytes and can save it to the device gallery. ObterImagemDoProduto tries
 * the high-resolution URL at the chosen index when the device has internet. Without internet, or
 * when that download yields nothing, it reads the stored file at the same index in Imagens.
 * BaixarFotoDoProduto hands the bytes to the gallery, and every failure becomes null or false.
 */
using Eldavo.RalveNix.Core.Adapters;
using Eldavo.RalveNix.Core.Factories;
using Eldavo.RalveNix.Core.RecursosAparelho;
using Eldavo.RalveNix.Core.ViewModels;
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Essentials.Interfaces;

namespace Eldavo.RalveNix.Core.Services
{
    public class FotoDownloader : IFotoDownloader
    {
        private readonly IFileAdapter _fileAdapter;
        private readonly IGaleriaFotos _galeriaFotos;
        private readonly IConnectivity _connectivity;
        private readonly IHttpClientFactory _httpClientFactory;

        public FotoDownloader(IFileAdapter fileAdapter, IConnectivity connectivity, IHttpClientFactory httpClientFactory, IGaleriaFotos galeriaFotos)
        {
            _galeriaFotos = galeriaFotos;
            _fileAdapter = fileAdapter;
            _connectivity = connectivity;
            _httpClientFactory = httpClientFactory;
        }
        public async Task<bool> BaixarFotoDoProduto(ProdutoViewModel produto, int imagemSelecionada)
        {
            var bytes = await ObterImagemDoProduto(produto, imagemSelecionada);

            if (bytes != null)
            {
                // The file name uses the product id and a 1-based position: id 42 with index 0 is
                // saved as 42_1.jpg.
                var resultado = await _galeriaFotos.PersistirImagemNaGaleria(bytes, $"{produto.IdProduto}_{imagemSelecionada + 1}.jpg");

                return resultado;
            }

            return false;
        }

        public async Task<byte[]> ObterImagemDoProduto(ProdutoViewModel produto, int imagemSelecionada)
        {
            byte[] imagem = null;

            try
            {
                if (_connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    // ElementAtOrDefault returns null instead of throwing when the index is past
                    // the end of the list.
                    var urlImagemGrande = produto.ImagensAltaResolução.ElementAtOrDefault(imagemSelecionada);

                    imagem = await ObterImagemAltaResoluçãoOnline(urlImagemGrande);
                }

                // The local fallback runs both when there is no internet and when the online
                // download returned null.
                if (imagem == null)
                {
                    var caminhoArquivoImagemOffline = produto.Imagens.ElementAtOrDefault(imagemSelecionada);

                    if (_fileAdapter.Exists(caminhoArquivoImagemOffline))
                    {
                        imagem = _fileAdapter.LerTodosBytes(caminhoArquivoImagemOffline);
                    }
                }
            }
            catch (Exception)
            {
            }

            // Any exception, including one from the file adapter, leaves the result null, so
            // callers see null for every kind of failure.
            return imagem;
        }

        private async Task<byte[]> ObterImagemAltaResoluçãoOnline(string url)
        {
            try
            {
                var httpClient = _httpClientFactory.CriarHttpClient();

                // A 10-second cap on the download; a timeout throws and is turned into null by the
                // catch.
                httpClient.Timeout = TimeSpan.FromSeconds(10);

                var resultado = await httpClient.GetByteArrayAsync(url);
                return resultado;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
