/*
 * Inserts a sale's payment-link record and reads back the one stored for a given sale.
 */
using Eldavo.RalveNix.Core.Models;
using System.Threading.Tasks;

namespace Eldavo.RalveNix.Core.Repositórios
{
    public interface IVendaComLinkPagamentoMuxiRepositório
    {
        Task Inserir(VendaComLinkPagamentoMuxi vendaLinkDePagamento);
        Task<VendaComLinkPagamentoMuxi> Obter(Venda venda);
    }
}
