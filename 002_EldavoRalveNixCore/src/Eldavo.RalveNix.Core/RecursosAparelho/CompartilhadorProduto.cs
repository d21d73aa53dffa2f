/*
 * Shares a product image in three dependent steps. The SkiaSharp helper redraws the original bytes
 * for the product, the file adapter writes the result to a file, and the share sheet receives that
 * file as a PNG titled with the product code. Each step needs the previous step's output.
 */
using Eldavo.RalveNix.Core.Adapters;
using Eldavo.RalveNix.Core.Utils;
using Eldavo.RalveNix.Core.ViewModels;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Essentials.Interfaces;

namespace Eldavo.RalveNix.Core.RecursosAparelho
{
    public class CompartilhadorProduto : ICompartilhadorProduto
    {
        private readonly ISkiaSharpHelpers _skiaSharpHelpers;
        private readonly IFileSystem _fileSystem;
        private readonly IShare _share;
        private readonly IFileAdapter _fileAdapter;

        public CompartilhadorProduto(
            ISkiaSharpHelpers skiaSharpHelpers,
            IFileSystem fileSystem,
            IShare share,
            IFileAdapter fileAdapter)
        {
            _skiaSharpHelpers = skiaSharpHelpers;
            _fileSystem = fileSystem;
            _share = share;
            _fileAdapter = fileAdapter;
        }

        public async Task CompartilharImagemProduto(ProdutoViewModel produto, int imagemSelecionada, byte[] imagemOriginal)
        {
            // Any exception from drawing, writing or sharing is caught below and discarded without
            // logging, so callers cannot tell whether sharing happened.
            try
            {
                byte[] imagemRetorno = _skiaSharpHelpers.DesenharImagemParaCompartilhamento(produto, imagemOriginal);
                // imagemSelecionada is used only here, passed along to the file adapter.
                string caminhoArquivo = await _fileAdapter.CriarArquivoDeImagemDeCompartilhamentoDoProduto(_fileSystem, produto.CódigoProduto, imagemSelecionada, imagemRetorno);
                await _share.RequestAsync(new ShareFileRequest(
                    produto.CódigoProduto.ToString(),
                    new ShareFile(caminhoArquivo, "image/png")));
            }
            catch (Exception)
            {
            }
        }
    }
}
