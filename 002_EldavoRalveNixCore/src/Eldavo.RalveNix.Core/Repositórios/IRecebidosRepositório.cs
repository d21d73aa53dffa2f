/*
 * Read and update operations for payments received on sales: a list filtered by installment and
 * client name when those are given, one by id, those fully paid within a period, and a batch
 * update.
 */
using Eldavo.RalveNix.Core.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Eldavo.RalveNix.Core.Repositórios
{
    public interface IRecebidosRepositório
    {
        Task<IEnumerable<VendaRecebido>> ObterRecebidos(VendaParcela vendaParcela = null, string nomeCliente = null);
        Task<VendaRecebido> ObterRecebido(Guid idRecebido);
        Task<IEnumerable<VendaRecebido>> ObterRecebidosComPagamentoTotalNoPeríodo(
            DateTime inícioPeríodo, 
            DateTime fimPeríodo);
        Task AtualizarRecebidos(IEnumerable<VendaRecebido> recebidos);
    }
}
