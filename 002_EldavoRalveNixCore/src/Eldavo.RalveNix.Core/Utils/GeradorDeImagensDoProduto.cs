/*
 * Builds image locations for products. Online URLs sit under the configured image base in an
 * "alta" or "baixa" folder. A local file path is preferred over the URL when that file exists on
 * the device.
 */
using Eldavo.RalveNix.Core.Adapters;
using Eldavo.RalveNix.Core.Models.Config;
using Xamarin.Essentials.Interfaces;
using System.IO;

namespace Eldavo.RalveNix.Core.Utils
{
    public class GeradorDeImagensDoProduto : IGeradorDeImagensDoProduto
    {
        private readonly IFileAdapter _fileAdapter;
        private readonly IFileSystem _fileSystem;
        private readonly IConfigFile _configFile;

        public GeradorDeImagensDoProduto(IFileAdapter fileAdapter,
                                         IFileSystem fileSystem,
                                         IConfigFile configFile)
        {
            _fileAdapter = fileAdapter;
            _fileSystem = fileSystem;
            _configFile = configFile;
        }

        public string ConstruirUrlOnline(long códigoDoProduto, int? códigoCor = null, string sequência = "1", bool altaResolução = false, bool imagemSeisDigitos = false)
        {
            var link = Obterlink(altaResolução);
            return link + GerarNomeImagem(códigoDoProduto, códigoCor, sequência, imagemSeisDigitos);
        }
        private string GerarNomeImagem(long códigoDoProduto, int? códigoCor = null, string sequência = "1", bool imagemSeisDigitos = false)
        {
            // Product 1234, colour 5 and sequence "2" give 123405_2.jpg. A null colour becomes 00,
            // and colours above 99 keep all their digits. With imagemSeisDigitos, colour and
            // sequence are dropped: 1234.jpg.
            if (!imagemSeisDigitos)
                return $"{códigoDoProduto}{códigoCor.GetValueOrDefault().ToString().PadLeft(2, '0')}_{sequência}.jpg";
            else
                return $"{códigoDoProduto}.jpg";
        }
        private string Obterlink(bool altaResolução = false)
        {
            var resolução = altaResolução ? "alta" : "baixa";
            // The folder is appended directly, so ImagensUrl must end with a slash: base X gives
            // Xalta/ or Xbaixa/.
            return $"{_configFile.ConfigRoot.Api.ImagensUrl}{resolução}/";
        }

        public string ObterEndereçoDaImagem(int? códigoCampanha, bool catálogo, long códigoProduto, int? códigoCor, string imagemSequência, bool imagemSeisDigitos = false)
        {
            // Local names use a different layout, product_sequence_colour. Product 1234, sequence
            // "2" and a null colour give 1234_2_0.jpg, inside the folder the adapter picks for the
            // campaign and catalogue flag.
            string endereçoDaImagemDoAparelho = Path.Combine(_fileAdapter.ObterDiretórioParaImagemDoProduto(_fileSystem, códigoCampanha, catálogo), $"{códigoProduto}_{imagemSequência}_{códigoCor.GetValueOrDefault()}.jpg");

            if (_fileAdapter.Exists(endereçoDaImagemDoAparelho))
                return endereçoDaImagemDoAparelho;

            // The fallback is always the low-resolution URL.
            return ConstruirUrlOnline(códigoProduto, códigoCor, imagemSequência, false, imagemSeisDigitos);
        }

        public string ObterEndereçoDaImagem(long produtoId, string imagemSequência, bool altaResolução = false)
        {
            // This overload never checks local files and uses product_sequence naming: 1234 and
            // "1" give <base>baixa/1234_1.jpg.
            return $"{Obterlink(altaResolução)}{produtoId}_{imagemSequência}.jpg";
        }
    }
}
