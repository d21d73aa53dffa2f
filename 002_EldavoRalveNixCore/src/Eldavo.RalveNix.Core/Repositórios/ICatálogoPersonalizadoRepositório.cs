/*
 * Custom catalog store: lists active catalogs, finds one by Guid or by title, lists every catalog
 * matching a title, updates a catalog, creates one from a title and returns its new Guid, and
 * inactivates by Guid.
 */
using Eldavo.RalveNix.Core.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Eldavo.RalveNix.Core.Repositórios
{
    public interface ICatálogoPersonalizadoRepositório
    {
        Task<IEnumerable<CatálogoPersonalizado>> ObterCatálogosPersonalizadosAtivos();
        Task<CatálogoPersonalizado> ObterCatálogoPersonalizado(Guid idCatálotoPersonalizado);
        Task<CatálogoPersonalizado> ObterCatálogoPersonalizadoPeloTitulo(string titulo);
        Task<IEnumerable<CatálogoPersonalizado>> ObterListaDeCatálogosPersonalizadoPeloTitulo(string titulo);
        Task AtualizarCatálogoPersonalizado(CatálogoPersonalizado catálogoPersonalizado);
        Task<Guid> CriarCatálogoPersonalizado(string título);
        Task InativarCatálogoPersonalizado(Guid idCatálotoPersonalizado);
    }
}
