/*
 * Data access for sales and their parts. Sales can be inserted, updated (with a flag for order
 * editing), merged in bulk, cancelled, and read by id or by code. They can also be read by client
 * or by period, each with or without a sale-type filter, for the last thirty days, or from one or
 * more receivables. Installments can be listed as open for a date, read by id and updated, and
 * sale products merged in bulk. ObterNumeroDeVenda returns the sale number as text and
 * ReiniciarNumeroVenda resets it.
 */
using Eldavo.RalveNix.Core.Models;
using Eldavo.RalveNix.Core.Models.Enums;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Eldavo.RalveNix.Core.Repositórios
{
    public interface IVendasRepositório
    {
        Task InserirVenda(Venda venda);
        Task AtualizarVenda(Venda venda, bool EstaEditandoPedido = false);
        Task ConsolidarVendas(IEnumerable<Venda> vendas);
        Task<IEnumerable<Venda>> ObterVendas();
        Task<Venda> ObterVenda(System.Guid vendaId);
        Task CancelarVenda(System.Guid vendaId);
        Task<IEnumerable<Venda>> ObterVendasDosRecebíveis(IEnumerable<VendaRecebível> recebíveis);

        Task<Venda> ObterVendaDoRecebível(VendaRecebível vendaRecebível);
        Task ConsolidarVendaProdutos(IEnumerable<VendaProduto> vendaProdutos);

        Task<IEnumerable<Venda>> ObterVendasDoCliente(System.Guid idCliente, TipoVendaEnum tipoVenda);

        Task<IEnumerable<Venda>> ObterVendasDoCliente(System.Guid idCliente);

        Task<IEnumerable<Venda>> ObterVendasDosÚltimosTrintaDias();

        Task<IEnumerable<Venda>> ObterVendasNoPeríodo(
            System.DateTime dataInicioPeríodo,
            System.DateTime dataFinalPeríodo,
            TipoVendaEnum tipoVenda);

        Task<IEnumerable<Venda>> ObterVendasNoPeríodo(
            System.DateTime dataInicioPeríodo,
            System.DateTime dataFinalPeríodo);

        Task<IEnumerable<VendaParcela>> ObterParcelasEmAberto(System.DateTime recebimento);

        Task AtualizarParcela(VendaParcela vendaParcela);

        Task<VendaParcela> ObterParcelaVenda(System.Guid idParcela);

        Task<string> ObterNumeroDeVenda();
        Task ReiniciarNumeroVenda();

        Task<Venda> ObterVendaPeloCodigoVenda(
            string codigoVenda);
    }
}
