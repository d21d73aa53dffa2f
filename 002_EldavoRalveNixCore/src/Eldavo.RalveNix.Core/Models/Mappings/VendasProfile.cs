using System;
using AutoMapper;
using Eldavo.RalveNix.Core.ViewModels;

namespace Eldavo.RalveNix.Core.Models.Mappings
{
    // Vendas, parcelas, recebíveis, recebidos e clientes: entidades <-> view models das telas de venda e recebimento.
    public class VendasProfile : Profile
    {
        /// <summary>
        /// A receivable built from a parcel is always active and points to that same parcel object.
        /// Nome do cliente and TotalParcelas read through Parcela.Venda; if either is null,
        /// AutoMapper gives null or 0 instead of throwing.
        /// </summary>
        public VendasProfile()
        {
            // Ao gerar os recebíveis de uma venda a prazo, cada parcela vira um recebível ainda não sincronizado.
            CreateMap<VendaParcela, VendaRecebível>()
                .ForMember(d => d.IdParcela, o => o.MapFrom(s => s.Id))
                .ForMember(d => d.ValorRecebível, o => o.MapFrom(s => s.ValorParcela))
                .ForMember(d => d.NúmeroRecebível, o => o.MapFrom(s => s.NúmeroParcela))
                .ForMember(d => d.Ativo, o => o.MapFrom(s => true))
                .IgnorarSincronização()
                .ForMember(d => d.Parcela, o => o.MapFrom(s => s))
                .ForMember(d => d.Recebidos, o => o.Ignore());

            // DateTimeOffset.DateTime keeps the clock value and drops the offset, so the screen
            // shows the date as stored.
            CreateMap<VendaParcela, ParcelamentoViewModel>()
                .ForMember(d => d.NúmeroDaParcela, o => o.MapFrom(s => s.NúmeroParcela))
                .ForMember(d => d.DataRecebimento, o => o.MapFrom(s => s.DataRecebimento.DateTime))
                .ForMember(d => d.Valor, o => o.MapFrom(s => s.ValorParcela))
                .ForMember(d => d.ValorDaParcelaEstáEmEdição, o => o.Ignore());
            // Id and IdVenda stay at their defaults. A parcel built from the screen is not tied to
            // any sale by this map.
            CreateMap<ParcelamentoViewModel, VendaParcela>()
                .ForMember(d => d.NúmeroParcela, o => o.MapFrom(s => s.NúmeroDaParcela))
                .ForMember(d => d.ValorParcela, o => o.MapFrom(s => s.Valor))
                .ForMember(d => d.Id, o => o.Ignore())
                .ForMember(d => d.IdVenda, o => o.Ignore())
                .ForMember(d => d.Recebível, o => o.Ignore())
                .ForMember(d => d.Venda, o => o.Ignore())
                .IgnorarSincronização();

            // O item do carrinho precisa do gerador de imagens: vem do container.
            CreateMap<VendaProduto, VendaProdutoViewModel>()
                .ConstructUsingServiceLocator()
                .ForMember(d => d.Título, o => o.MapFrom(s => s.TítuloProduto))
                .ForMember(d => d.Preço, o => o.MapFrom(s => s.ValorProduto))
                .ForMember(d => d.CorLetraSantoDescrição, o => o.Ignore())
                .ForMember(d => d.ImagensSequência, o => o.Ignore());
            // Id and IdVenda stay at their defaults, so the item is linked to its sale outside
            // this map.
            CreateMap<VendaProdutoViewModel, VendaProduto>()
                .ForMember(d => d.TítuloProduto, o => o.MapFrom(s => s.Título))
                .ForMember(d => d.ValorProduto, o => o.MapFrom(s => s.Preço))
                .ForMember(d => d.Id, o => o.Ignore())
                .ForMember(d => d.IdVenda, o => o.Ignore())
                .IgnorarSincronização();
            // The quantity is not taken from the search selection.
            CreateMap<BuscaProdutoSelecionado, VendaProdutoViewModel>()
                .ConstructUsingServiceLocator()
                .ForMember(d => d.Quantidade, o => o.Ignore());

            // Recebimento de uma parcela: o recebível do banco <-> a tela (que edita uma cópia); o que se recebe vira um recebido.
            // Nome do cliente e total de parcelas vêm da venda, quando carregada; o valor a receber agora é digitado na tela.
            CreateMap<VendaRecebível, RecebívelViewModel>()
                .ForMember(d => d.DataRecebimento, o => o.MapFrom(s => s.DataRecebimento.DateTime))
                .ForMember(d => d.IdVenda, o => o.MapFrom(s => s.Parcela.IdVenda))
                .ForMember(d => d.ValorTotalParcela, o => o.MapFrom(s => s.Parcela.ValorParcela))
                .ForMember(d => d.NomeCliente, o => o.MapFrom(s => s.Parcela.Venda.NomeCliente))
                .ForMember(d => d.TotalParcelas, o => o.MapFrom(s => s.Parcela.Venda.Parcelas.Count))
                .ForMember(d => d.ValorRecebido, o => o.Ignore())
                .ForMember(d => d.ForçarBaixaTotal, o => o.Ignore());
            // Ativo, Parcela and Recebidos are ignored. When the map runs onto an existing
            // receivable, those keep their current values.
            CreateMap<RecebívelViewModel, VendaRecebível>()
                .ForMember(d => d.Ativo, o => o.Ignore())
                .IgnorarSincronização()
                .ForMember(d => d.Parcela, o => o.Ignore())
                .ForMember(d => d.Recebidos, o => o.Ignore());
            // DataRecebido is the device's local time at the moment of mapping, not the due date.
            // Each call stamps a new time.
            CreateMap<RecebívelViewModel, VendaRecebido>()
                .ForMember(d => d.DataRecebido, o => o.MapFrom(s => DateTimeOffset.Now))
                .ForMember(d => d.Id, o => o.Ignore())
                .ForMember(d => d.Ativo, o => o.Ignore())
                .ForMember(d => d.DataInclusão, o => o.Ignore())
                .ForMember(d => d.Parcela, o => o.Ignore())
                .ForMember(d => d.Venda, o => o.Ignore())
                .IgnorarSincronização();

            // Pagamentos recebidos: o total recebido começa no valor deste pagamento (PreencherValorTotalRecebidoDaParcela soma a parcela).
            CreateMap<VendaRecebido, RecebidoViewModel>()
                .ForMember(d => d.NomeCliente, o => o.MapFrom(s => s.Venda.NomeCliente))
                .ForMember(d => d.TotalParcelas, o => o.MapFrom(s => s.Venda.Parcelas.Count))
                .ForMember(d => d.NúmeroParcela, o => o.MapFrom(s => s.Parcela.NúmeroParcela))
                .ForMember(d => d.ValorTotalRecebido, o => o.MapFrom(s => s.ValorRecebido))
                .ForMember(d => d.PosiçãoRecebido, o => o.Ignore());
            // The inclusion date and the loaded sale and parcel are not written back from the
            // screen.
            CreateMap<RecebidoViewModel, VendaRecebido>()
                .ForMember(d => d.DataInclusão, o => o.Ignore())
                .ForMember(d => d.Parcela, o => o.Ignore())
                .ForMember(d => d.Venda, o => o.Ignore())
                .IgnorarSincronização();

            // Detalhes de um pagamento: o recebido vem com a venda e a parcela carregadas.
            CreateMap<VendaRecebido, DetalhesPagamentoViewModel>()
                .ForMember(d => d.CondiçãoDePagamento, o => o.MapFrom(s => s.Venda.CondiçãoDePagamento))
                .ForMember(d => d.NomeCliente, o => o.MapFrom(s => s.Venda.NomeCliente))
                .ForMember(d => d.ValorTotalDaVenda, o => o.MapFrom(s => s.Venda.ValorTotal))
                .ForMember(d => d.TotalParcelas, o => o.MapFrom(s => s.Venda.Parcelas.Count))
                .ForMember(d => d.NúmeroParcela, o => o.MapFrom(s => s.Parcela.NúmeroParcela))
                .ForMember(d => d.ValorParcela, o => o.MapFrom(s => s.Parcela.ValorParcela))
                .ForMember(d => d.ParcelaEstáPaga, o => o.MapFrom(s => s.Parcela != null && s.Parcela.EstáPaga))
                .ForMember(d => d.ValorTotalRecebidoDaParcela, o => o.Ignore())
                .ForMember(d => d.OutrasParcelasComPagamentoTotal, o => o.Ignore());

            // Cadastro de cliente: a tela edita o cliente do banco; os dados de sincronização ficam os dele.
            CreateMap<Cliente, ClienteViewModel>()
                .ForMember(d => d.TelefoneCelular, o => o.MapFrom(s => s.Celular))
                .ForMember(d => d.Vendas, o => o.Ignore());
            // The phone number goes back under the entity's own name, Celular.
            CreateMap<ClienteViewModel, Cliente>()
                .ForMember(d => d.Celular, o => o.MapFrom(s => s.TelefoneCelular))
                .IgnorarSincronização()
                .ForMember(d => d.IdUsuário, o => o.Ignore());
        }
    }
}
