/*
 * Read-only access to PesquisaDTO records: the full list, the most recent, and the current one.
 */
using Eldavo.RalveNix.Core.Models.DTOs;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Eldavo.RalveNix.Core.Repositórios
{
    public interface IPesquisaRepositorio
    {
        Task<List<PesquisaDTO>> ObterPesquisas();
        Task<PesquisaDTO> ObterPesquisaMaisRecente();
        Task<PesquisaDTO> ObterPesquisaAtual();
    }
}
