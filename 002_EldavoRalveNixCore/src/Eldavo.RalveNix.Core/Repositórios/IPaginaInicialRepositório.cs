/*
 * Home-page store: local read, removal and save, an online fetch, and a check comparing online and
 * local copies for novelty.
 */
using Eldavo.RalveNix.Core.Models.DTOs;
using System.Threading.Tasks;

namespace Eldavo.RalveNix.Core.Repositórios
{
    public interface IPaginaInicialRepositório
    {
        PaginaInicialDTO ObterPaginaInicial();
        Task ObterPaginaInicialOnline();
        bool PaginaInicialNova(PaginaInicialDTO paginaInicialOnline, PaginaInicialDTO paginaInicialLocal);
        bool RemoverPaginaInicial();
        Task SalvarPaginaInicial(PaginaInicialDTO paginaInicial);
    }
}
