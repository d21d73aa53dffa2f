/*
 * Turns product data from the API into entities and view models. The ProdutoDTO -> Produto map
 * copies scalar members, then maps the child DTO lists through the running mapper and passes them
 * to Produto's Adicionar* methods. The child maps below leave Id and the parent link unset.
 * Members marked Ignore stay at their defaults for the caller to fill. The Muxi link map takes
 * IdVenda from LinkName and uses Guid.Empty when the name is not a GUID, so a LinkName of "abc"
 * gives Guid.Empty.
 */
using System;
using AutoMapper;
using Eldavo.RalveNix.Core.Models.DTOs;
using Eldavo.RalveNix.Core.ViewModels;

namespace Eldavo.RalveNix.Core.Models.Mappings
{
    // Dados de produto que vêm da API (produtos, famílias, coleções, cores, grupos, estoque, compras) -> entidades e view models.
    public class ProdutosProfile : Profile
    {
        public ProdutosProfile()
        {
            // As listas do produto só se leem: os itens entram pelos métodos Adicionar*, que lhes dão o Id do produto.
            CreateMap<ProdutoDTO, Produto>()
                .ForMember(d => d.Id, o => o.MapFrom(s => s.ProdutoId))
                .ForMember(d => d.CódigoTipo, o => o.MapFrom(s => s.CódigoGrupo))
                .ForMember(d => d.PreçoOriginal, o => o.MapFrom(s => s.Preço))
                .ForMember(d => d.CorLetraSanto, o => o.Ignore())
                .ForMember(d => d.Cores, o => o.Ignore())
                .ForMember(d => d.Acessórios, o => o.Ignore())
                .ForMember(d => d.Tamanhos, o => o.Ignore())
                .ForMember(d => d.Similares, o => o.Ignore())
                .ForMember(d => d.ConjuntosRelacionados, o => o.Ignore())
                .AfterMap((s, d, contexto) =>
                {
                    // contexto.Mapper is the mapper running this map, so the child maps declared
                    // below apply here. By AutoMapper's default a null DTO list maps to an empty
                    // array, not null.
                    d.AdicionarAcessórios(contexto.Mapper.Map<ProdutoAcessório[]>(s.ProdutosAcessórios));
                    // Each SubProdutoDTO becomes a ProdutoTamanho through the SubprodutoDTO map
                    // below.
                    d.AdicionarTamanhos(contexto.Mapper.Map<ProdutoTamanho[]>(s.SubProdutos));
                    // ProdutosRelacionados feed Similares through the ProdutoRelacionadoDTO ->
                    // ProdutoSimilar map.
                    d.AdicionarSimilares(contexto.Mapper.Map<ProdutoSimilar[]>(s.ProdutosRelacionados));
                    d.AdicionarConjuntosRelacionados(contexto.Mapper.Map<ConjuntoRelacionado[]>(s.ConjuntosRelacionados));
                });
            // Id and IdProduto stay at their defaults here; only the accessory code comes from the
            // DTO.
            CreateMap<ProdutoAcessórioDTO, ProdutoAcessório>()
                .ForMember(d => d.Id, o => o.Ignore())
                .ForMember(d => d.IdProduto, o => o.Ignore())
                .ForMember(d => d.IdAcessório, o => o.MapFrom(s => s.CódigoAcessório));
            // The server's subproduct code goes to IdProdutoNoServidor, kept apart from the local
            // Id, which stays unset.
            CreateMap<SubProdutoDTO, ProdutoTamanho>()
                .ForMember(d => d.Id, o => o.Ignore())
                .ForMember(d => d.IdProduto, o => o.Ignore())
                .ForMember(d => d.IdProdutoNoServidor, o => o.MapFrom(s => s.CódigoSubproduto))
                .ForMember(d => d.CódigoCompletoProduto, o => o.MapFrom(s => s.CódigoCompletoSubProduto));
            // The DTO does not supply IdProdutoSimilar, so it stays at its default after mapping.
            CreateMap<ProdutoRelacionadoDTO, ProdutoSimilar>()
                .ForMember(d => d.Id, o => o.Ignore())
                .ForMember(d => d.IdProdutoSimilar, o => o.Ignore());
            // IdProdutoRelacionado is not taken from the DTO, so it stays at its default.
            CreateMap<ConjuntoRelacionadoDTO, ConjuntoRelacionado>()
                .ForMember(d => d.Id, o => o.Ignore())
                .ForMember(d => d.IdProdutoRelacionado, o => o.Ignore());

            // O produto resumido tira código e cor do Id.
            CreateMap<ProdutoDTO, ProdutoResumido>()
                .ForMember(d => d.Id, o => o.MapFrom(s => s.ProdutoId))
                .ForMember(d => d.CódigoTipo, o => o.MapFrom(s => s.CódigoGrupo))
                .ForMember(d => d.PreçoOriginal, o => o.MapFrom(s => s.Preço))
                .ForMember(d => d.CódigoProduto, o => o.Ignore())
                .ForMember(d => d.CódigoCor, o => o.Ignore())
                .ForMember(d => d.CorLetraSanto, o => o.Ignore());
            // Builds a partial Produto from the summary: every member the summary lacks is ignored
            // and stays at its default. The DescricaoCorComercial MapFrom is an expression, so
            // AutoMapper guards it against nulls, and a null CorLetraSanto yields null instead of
            // throwing.
            CreateMap<ProdutoResumido, Produto>()
                .ForMember(d => d.CódigoFamilia, o => o.Ignore())
                .ForMember(d => d.Descrição, o => o.Ignore())
                .ForMember(d => d.Conceito, o => o.Ignore())
                .ForMember(d => d.Catálogo, o => o.Ignore())
                .ForMember(d => d.Inativo, o => o.Ignore())
                .ForMember(d => d.DataEntradaLinha, o => o.Ignore())
                .ForMember(d => d.DataAlteração, o => o.Ignore())
                .ForMember(d => d.Sexo, o => o.Ignore())
                .ForMember(d => d.Infantil, o => o.Ignore())
                .ForMember(d => d.CódigoCampanha, o => o.Ignore())
                .ForMember(d => d.CódigoTema, o => o.Ignore())
                .ForMember(d => d.CódigoEstilo, o => o.Ignore())
                .ForMember(d => d.CódigoFormato, o => o.Ignore())
                .ForMember(d => d.Cores, o => o.Ignore())
                .ForMember(d => d.Acessórios, o => o.Ignore())
                .ForMember(d => d.Tamanhos, o => o.Ignore())
                .ForMember(d => d.Similares, o => o.Ignore())
                .ForMember(d => d.ConjuntosRelacionados, o => o.Ignore())
                .ForMember(d => d.DescricaoCorComercial, o => o.MapFrom(s => s.CorLetraSanto.DescriçãoComercial))
                .ForMember(d => d.Estoque, o => o.Ignore());

            // The family code from the API becomes the entity key.
            CreateMap<FamíliaDTO, Família>()
                .ForMember(d => d.Id, o => o.MapFrom(s => s.CódigoFamília));
            // BindingContext is UI state, not data, so the map never touches it.
            CreateMap<FamíliaDTO, FamiliaAlteracaoPrecoViewModel>()
                .ForMember(d => d.Id, o => o.MapFrom(s => s.CódigoFamília))
                .ForMember(d => d.BindingContext, o => o.Ignore());
            // EstáSelecionado stays at its default, so every freshly mapped filter starts out as
            // not selected.
            CreateMap<Família, FiltroFamíliaViewModel>()
                .ForMember(d => d.NomeFamília, o => o.MapFrom(s => s.Descrição))
                .ForMember(d => d.EstáSelecionado, o => o.Ignore());
            // Cópia do agrupamento escolhido, para a tela editar sem mexer na lista de origem.
            CreateMap<AgrupamentoDeFamiliaViewModel, AgrupamentoDeFamiliaViewModel>()
                .ForMember(d => d.BindingContext, o => o.Ignore());
            // Same-type copy, like the grouping above; BindingContext is kept out of the copy.
            CreateMap<FamiliaAlteracaoPrecoViewModel, FamiliaAlteracaoPrecoViewModel>()
                .ForMember(d => d.BindingContext, o => o.Ignore());
            // Percentual and Valor are not in the DTO and stay at their defaults.
            CreateMap<GrupoDTO, Grupo>()
                .ForMember(d => d.Percentual, o => o.Ignore())
                .ForMember(d => d.Valor, o => o.Ignore());
            // A collection is keyed by its campaign code.
            CreateMap<ColeçãoDTO, Coleção>()
                .ForMember(d => d.Id, o => o.MapFrom(s => s.CódigoCampanha));
            // A colour is keyed by its colour code.
            CreateMap<CorLetraSantoDTO, CorLetraSanto>()
                .ForMember(d => d.Id, o => o.MapFrom(s => s.CódigoCor));

            // O estoque da maleta entra depois, por AdcionarEstoqueMinhaMaleta.
            CreateMap<EstoqueDistribuidorDTO, DadosEstoqueViewModel>()
                .ForMember(d => d.EstoqueMinhaMaletaTotal, o => o.Ignore());
            // The per-subproduct maleta stock stays unset here, like the total above.
            CreateMap<EstoqueDistribuidorSubprodutoDTO, SubprodutoEstoqueViewModel>()
                .ForMember(d => d.EstoqueMinhaMaleta, o => o.Ignore());

            // Relies entirely on members whose names match.
            CreateMap<CompraConsultoraDTO, CompraConsultora>();

            // O link é criado com o Id da venda como nome.
            CreateMap<InformaçõesLinkPagamentoDaMuxi, VendaComLinkPagamentoMuxi>()
                .ForMember(d => d.Id, o => o.MapFrom(s => Utils.GuidCombGenerator.Generate()))
                .ForMember(d => d.IdVenda, o => o.MapFrom((s, _) => Guid.TryParse(s.LinkName, out var id) ? id : Guid.Empty))
                .ForMember(d => d.IdentificadorLinkNaMuxi, o => o.MapFrom(s => s.Slug))
                .ForMember(d => d.DataExpiraçãoLink, o => o.MapFrom(s => s.DtExpiration))
                .ForMember(d => d.ValorTotal, o => o.MapFrom(s => s.TotalAmount))
                .ForMember(d => d.LinkPagamentoMuxi, o => o.MapFrom(s => s.LinkUrl));
        }
    }
}
