/*
 * Advertising store: synchronous local read, removal and comparison of online against local lists,
 * plus async batch save and an online fetch.
 */
using Eldavo.RalveNix.Core.Models.DTOs;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Eldavo.RalveNix.Core.Repositórios
{
    public interface IPublicidadesRepositório
    {
        Task SalvarPublicidades(List<PublicidadeDTO> publicidades);
        List<PublicidadeDTO> ObterPublicidades();
        Task ObterPublicidadesOnline();
        bool RemoverPublicidades();
        bool ExistePublicidadeNova(List<PublicidadeDTO> publicidadesOnline, List<PublicidadeDTO> publicidadesLocais);

        #region PESQUISAS
        /// <summary>
        /// Same three PesquisaDTO reads as IPesquisaRepositorio, with identical signatures.
        /// </summary>
        Task<List<PesquisaDTO>> ObterPesquisas();
        Task<PesquisaDTO> ObterPesquisaMaisRecente();        
        Task<PesquisaDTO> ObterPesquisaAtual();
        #endregion PESQUISAS
    }
}
