/*
 * Shares a sale's image. The caller supplies the PNG bytes, the file adapter writes them to a file
 * given the sale Id, and the share sheet opens with the title "Venda". Failures are reported to
 * the logger and not rethrown.
 */
using Eldavo.RalveNix.Core.Adapters;
using Eldavo.RalveNix.Core.Infraestrutura;
using Eldavo.RalveNix.Core.Models;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Essentials.Interfaces;
using Prism.Logging;

namespace Eldavo.RalveNix.Core.RecursosAparelho
{
    public class CompartilhadorVenda
    {
        private readonly IShare _share;
        private readonly IFileSystem _fileSystem;
        private readonly IFileAdapter _fileAdapter;
        private readonly EldavoAppCenterLogger _logger;

        public CompartilhadorVenda(IShare share,
            IFileSystem fileSystem,
            IFileAdapter fileAdapter,
            EldavoAppCenterLogger logger)
        {
            _share = share;
            _fileSystem = fileSystem;
            _fileAdapter = fileAdapter;
            _logger = logger;
        }

        /// <summary>
        /// Declared virtual, so a subclass can override the whole share step.
        /// </summary>
        public virtual async Task CompartilharDetalhesDaVenda(Venda venda, byte[] imagemVenda)
        {
            try
            {
                string caminhoArquivo = await _fileAdapter.CriarArquivoDeImagemDeCompartilhamentoDaVenda(_fileSystem, venda.Id, imagemVenda);
                await _share.RequestAsync(new ShareFileRequest(
                    "Venda",
                    new ShareFile(caminhoArquivo, "image/png")));
            }
            catch (Exception ex)
            {
                // After reporting, the exception is dropped, so the returned task still completes
                // successfully.
                _logger.Report(ex);
            }
        }
    }
}
