/*
 * Price-setting store with lookups for all products, by group, product or family, an unfiltered
 * list, inactivation by group and family or by family alone, saving, and clearing.
 */
using Eldavo.RalveNix.Core.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Eldavo.RalveNix.Core.Repositórios
{
    public interface IConfiguraçõesRepositório
    {
        Task<ConfiguraçãoPreço> ObtemConfiguracaoDePrecoParaTodosProdutos();

        Task<ConfiguraçãoPreço> ObterConfiguraçãoDePreços(int GrupoId);

        Task<ConfiguraçãoPreço> ObterConfiguraçãoDePreçosPorProduto(int IdProduto);

        Task<List<ConfiguraçãoPreço>> ObterConfiguraçãoDePreçosPorFamília(int IdFamilia);

        Task<List<ConfiguraçãoPreço>> ObterConfiguraçãoDePreçosSemFiltro();

        Task InativarConfiguraçãoPreçoPorGrupoEFamilia(int IdGrupo, int IdFamilia);

        /// <summary>
        /// Records new and previous value and percentage adjustments; nullable family and group
        /// codes let either scope stay unset.
        /// </summary>
        Task SalvarConfiguraçãoDePreços(decimal valorReajuste, decimal percentualReajuste, decimal valorAnterior, decimal percentualAnterior,
            int? codigoFamilia, int? codigoGrupo);

        Task LimparConfiguraçãoDePreços();

        Task InativarConfiguraçãoPreçoPorFamilia(int idFamilia);

    }
}
