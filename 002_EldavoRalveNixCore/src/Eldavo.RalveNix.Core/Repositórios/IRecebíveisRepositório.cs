/*
 * Storage contract for sale receivables. It covers listing filtered by active state and period,
 * lookup by id and update, recording or inactivating a received payment against a receivable, the
 * active future ones, and whether a payment-link sale has a receivable paid another way.
 */
using Eldavo.RalveNix.Core.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Eldavo.RalveNix.Core.Repositórios
{
    public interface IRecebíveisRepositório
    {
        Task<IEnumerable<VendaRecebível>> ObterRecebíveis(
            bool? ativos = null, 
            DateTime? inicioPeríodo = null, 
            DateTime? fimPeríodo = null);
        
        Task<VendaRecebível> ObterRecebível(Guid idRecebível);
        
        Task AtualizarRecebível(VendaRecebível vendaRecebível);
        
        Task RegistrarRecebido(VendaRecebível vendaRecebível, VendaRecebido vendaRecebido, bool forçarBaixaTotal);

        Task InativarRecebido(VendaRecebível vendaRecebível, VendaRecebido vendaRecebido);

        Task<IEnumerable<VendaRecebível>> ObterRecebíveisAtivosFuturos();

        Task<bool> VendaLinkDePagamentoTemRecebívelComOutraFormaDePagamento(Guid idVenda);
    }
}
