/*
 * Declares two asynchronous payment-link operations: getting a VendaComLinkPagamentoMuxi for a
 * Venda from the external partner, and checking by sale Guid whether the link may be viewed.
 */
using Eldavo.RalveNix.Core.Models;
using Eldavo.RalveNix.Core.Models.DTOs;
using Eldavo.RalveNix.Core.Models.Enums;
using Eldavo.RalveNix.Core.Repositórios;
using Eldavo.RalveNix.Core.ViewModels;
using System;
using System.Threading.Tasks;

namespace Eldavo.RalveNix.Core.Services
{
    public interface ILinkDePagamentoService
    {
        Task<VendaComLinkPagamentoMuxi> ObterLinkDePagamentoNoParceiroExterno(Venda venda);
        Task<bool> UsuárioPodeVisualizarLinkDePagamentoDaVenda(Guid idVenda);
    }
}
