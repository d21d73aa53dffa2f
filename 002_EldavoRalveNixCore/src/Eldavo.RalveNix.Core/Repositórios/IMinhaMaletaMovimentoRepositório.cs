/*
 * Records MinhaMaleta movements: saves a batch, lists all, filters by origin id with movement
 * type, by type alone, or by a start and end date, and ObterIdsMovimentosCadastrados returns full
 * movement objects.
 */
using Eldavo.RalveNix.Core.Models;
using Eldavo.RalveNix.Core.Models.Enums;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Eldavo.RalveNix.Core.Repositórios
{
    public interface IMinhaMaletaMovimentoRepositório
    {
        Task SalvarMovimento(List<MinhaMaletaMovimento> movimentos);
        Task<List<MinhaMaletaMovimento>> ObterMovimentos();
        /// <summary>
        /// Unlike the other members, removal is synchronous and returns a bool instead of a Task.
        /// </summary>
        bool RemoverMovimentos();
        Task<List<MinhaMaletaMovimento>> ObterIdsMovimentosCadastrados();
        Task<List<MinhaMaletaMovimento>> ObterMovimentosPorIdOrigem(string idOrigem, MinhaMaletaTipoMovimentoEnum tipoMovimento);
        Task<List<MinhaMaletaMovimento>> ObterMovimentosNoPeríodo(DateTime DataInicioPeríodoFiltro, DateTime DataFimPeríodoFiltro);

        Task<List<MinhaMaletaMovimento>> ObterMovimentosPorTipo(MinhaMaletaTipoMovimentoEnum tipoMovimento);
    }
}
