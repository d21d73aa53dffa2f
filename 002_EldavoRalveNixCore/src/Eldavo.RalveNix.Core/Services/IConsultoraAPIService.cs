/*
 * Consultant API contract: the consultant's distributor, the unread message count, a paged message
 * list (page 1, 10 per page by default), one message by id, and marking a message as read.
 */
using Eldavo.RalveNix.Core.Helpers;
using Eldavo.RalveNix.Core.Models.DTOs;
using Eldavo.RalveNix.Core.Seguranca;
using System.Threading.Tasks;
using Flurl;


namespace Eldavo.RalveNix.Core.Services
{
    public interface IConsultoraAPIService
    {
        Task<DistribuidorDTO> ObterDistribuidor();

        Task<int> ObterQuantidadeMensagensNaoVisualizadas();

        Task<ListaMensagensDTO> ObterListaMensagens(int? page = 1, int? qtyPerPage = 10);

        Task<MensagemDTO> ObterMensagemPeloId(int id);

        Task<bool> GravarMensagemLida(int mensagemId);
    }
}
