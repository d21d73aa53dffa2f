/*
 * Contract, implemented by SkiaSharpHelpers, for drawing a shareable product card from a product
 * and its image bytes.
 */
using Eldavo.RalveNix.Core.Models.DTOs;
using Eldavo.RalveNix.Core.Services;
using Eldavo.RalveNix.Core.ViewModels;
using SkiaSharp;

namespace Eldavo.RalveNix.Core.Utils
{
    public interface ISkiaSharpHelpers
    {
        byte[] DesenharImagemParaCompartilhamento(ProdutoViewModel produto, byte[] imagemBytes);
    }
}
