/*
 * Registers two-way maps between synced entities and their DTOs. Most pairs go through
 * Sincronizar: the outbound entity -> DTO map copies members by name, and the inbound DTO ->
 * entity map skips SincronizaçãoPendente. Further Ignore calls therefore affect only the inbound
 * direction. The maleta maps are written by hand because the date member is spelled differently on
 * each side. Instalação converts the user Id between text and Guid.
 */
using System;
using AutoMapper;
using Eldavo.RalveNix.Core.Models.DTOs;

namespace Eldavo.RalveNix.Core.Models.Mappings
{
    // Entidades sincronizadas <-> DTOs dos endpoints de sincronização.
    // O servidor não manda SincronizaçãoPendente (o que chega dele já está sincronizado) nem IdUsuário
    // (o SincronizadorDeEntidades o preenche com o usuário logado).
    public class SincronizaçãoProfile : Profile
    {
        public SincronizaçãoProfile()
        {
            // Products and receipts on an incoming sale are left as they are on the entity.
            Sincronizar<Venda, VendaDTO>()
                .ForMember(d => d.IdUsuário, o => o.Ignore())
                .ForMember(d => d.Produtos, o => o.Ignore())
                .ForMember(d => d.Recebidos, o => o.Ignore());
            Sincronizar<VendaProduto, VendaProdutoDTO>();
            // The Recebível and Venda navigations are not filled from the DTO.
            Sincronizar<VendaParcela, VendaParcelaDTO>()
                .ForMember(d => d.Recebível, o => o.Ignore())
                .ForMember(d => d.Venda, o => o.Ignore());
            // The Parcela and Recebidos navigations stay untouched when a receivable comes in.
            Sincronizar<VendaRecebível, VendaRecebívelDTO>()
                .ForMember(d => d.Parcela, o => o.Ignore())
                .ForMember(d => d.Recebidos, o => o.Ignore());
            // Only the receipt's own columns are mapped; its Parcela and Venda are not.
            Sincronizar<VendaRecebido, VendaRecebidoDTO>()
                .ForMember(d => d.Parcela, o => o.Ignore())
                .ForMember(d => d.Venda, o => o.Ignore());
            Sincronizar<ProdutoPromoção, ProdutoPromoçãoDTO>();
            // A missing Ativo in the DTO becomes true; an explicit false stays false.
            Sincronizar<Cliente, ClienteDTO>()
                .ForMember(d => d.IdUsuário, o => o.Ignore())
                .ForMember(d => d.Ativo, o => o.MapFrom(s => s.Ativo ?? true));
            Sincronizar<CatálogoPersonalizado, CatálogoPersonalizadoDTO>()
                .ForMember(d => d.IdUsuário, o => o.Ignore());
            // The ConfiguraçãoPreço navigation is not mapped from the DTO.
            Sincronizar<CatálogoPersonalizadoProduto, CatálogoPersonalizadoProdutoDTO>()
                .ForMember(d => d.ConfiguraçãoPreço, o => o.Ignore());
            Sincronizar<ConfiguraçãoPreçoProduto, ConfiguraçãoPreçoProdutoDTO>()
                .ForMember(d => d.IdUsuário, o => o.Ignore());
            // SinalSelecionado is not taken from the DTO.
            Sincronizar<ConfiguraçãoPreço, ConfiguraçãoPreçoDTO>()
                .ForMember(d => d.IdUsuário, o => o.Ignore())
                .ForMember(d => d.SinalSelecionado, o => o.Ignore());

            // Explicit because the names differ only in accents (DataUltimaAtualizacao vs
            // DataÚltimaAtualização), so name matching would miss them.
            CreateMap<MinhaMaletaProduto, MinhaMaletaProdutoDTO>()
                .ForMember(d => d.DataUltimaAtualizacao, o => o.MapFrom(s => s.DataÚltimaAtualização));
            // The pending flag and user are not taken from the DTO; the date is mapped back
            // explicitly.
            CreateMap<MinhaMaletaProdutoDTO, MinhaMaletaProduto>()
                .ForMember(d => d.DataÚltimaAtualização, o => o.MapFrom(s => s.DataUltimaAtualizacao))
                .ForMember(d => d.SincronizaçãoPendente, o => o.Ignore())
                .ForMember(d => d.IdUsuário, o => o.Ignore());

            // O movimento da maleta só leva ao servidor os dados do movimento.
            CreateMap<MinhaMaletaMovimento, MinhaMaletaMovimentoDTO>();
            // Unlike Sincronizar, this map also skips RowVersion and DataÚltimaAtualização, so
            // none of the DTO's sync data reaches the entity.
            CreateMap<MinhaMaletaMovimentoDTO, MinhaMaletaMovimento>()
                .ForMember(d => d.ValorVenda, o => o.Ignore())
                .IgnorarSincronização()
                .ForMember(d => d.IdUsuário, o => o.Ignore());
            // IncludeBase reuses every ignore of the movement map above for the purchase variant.
            CreateMap<MinhaMaletaMovimentoCompraDTO, MinhaMaletaMovimento>()
                .IncludeBase<MinhaMaletaMovimentoDTO, MinhaMaletaMovimento>();

            // A instalação guarda o usuário como texto; o servidor, como Guid.
            CreateMap<Instalacao, InstalacaoDTO>()
                .ForMember(d => d.IdUsuario, o => o.MapFrom((s, _) => Guid.TryParse(s.IdUsuário, out var id) ? id : Guid.Empty));
            // Guid.Empty becomes null. A user Id that failed to parse on the way out (sent as
            // Guid.Empty) therefore comes back as null.
            CreateMap<InstalacaoDTO, Instalacao>()
                .ForMember(d => d.IdUsuário, o => o.MapFrom(s => s.IdUsuario == Guid.Empty ? null : s.IdUsuario.ToString()))
                .IgnorarSincronização();
        }

        /// <summary>
        /// Returns the inbound map so callers' ForMember calls refine the DTO -&gt; entity
        /// direction only.
        /// </summary>
        private IMappingExpression<TDTO, TEntidade> Sincronizar<TEntidade, TDTO>() where TEntidade : IEntidadeSincronizável
        {
            CreateMap<TEntidade, TDTO>();
            // The member is named by string because TEntidade is generic and known only through
            // the interface.
            return CreateMap<TDTO, TEntidade>()
                .ForMember(nameof(IEntidadeSincronizável.SincronizaçãoPendente), o => o.Ignore());
        }
    }
}
