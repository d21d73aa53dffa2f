using AutoMapper;
using Eldavo.RalveNix.Core.Models.DTOs;
using Eldavo.RalveNix.Core.ViewModels;

namespace Eldavo.RalveNix.Core.Models.Mappings
{
    // Produtos -> ProdutoViewModel das listas e detalhes (e de volta, ao escolher, salvar em catálogo ou compartilhar).
    // Os view models de produto pedem o gerador de imagens (e a conectividade): vêm do container.
    // As coleções de cores, similares, conjuntos, subprodutos e itens da maleta, e os dados de estoque,
    // são preenchidos por quem chama; o preço exibido é o preço final, com as configurações de preço aplicadas.
    public class ViewModelsDeProdutoProfile : Profile
    {
        public ViewModelsDeProdutoProfile()
        {
            // Keep DadosEstoque after IgnorarOQueQuemChamaPreenche: when a member is configured
            // twice, AutoMapper keeps the last ForMember.
            CreateMap<Produto, ProdutoViewModel>()
                .ConstructUsingServiceLocator()
                .ForMember(d => d.IdProduto, o => o.MapFrom(s => s.Id))
                .ForMember(d => d.Preço, o => o.MapFrom(s => s.PreçoFinalCalculado))
                .IgnorarOQueQuemChamaPreenche()
                .ForMember(d => d.DadosEstoque, o => o.MapFrom(s => s.Estoque)); // o estoque que a busca online já traz
            // The summary has no description, campaign, format, theme, catalog, status, price
            // message or sizes, so those stay unset. A null CorLetraSanto gives a null color text.
            CreateMap<ProdutoResumido, ProdutoViewModel>()
                .ConstructUsingServiceLocator()
                .ForMember(d => d.IdProduto, o => o.MapFrom(s => s.Id))
                .ForMember(d => d.Preço, o => o.MapFrom(s => s.PreçoFinalCalculado))
                .ForMember(d => d.DescricaoCorComercial, o => o.MapFrom(s => s.CorLetraSanto.DescriçãoComercial))
                .ForMember(d => d.Descrição, o => o.Ignore())
                .ForMember(d => d.CódigoCampanha, o => o.Ignore())
                .ForMember(d => d.CódigoFormato, o => o.Ignore())
                .ForMember(d => d.CódigoTema, o => o.Ignore())
                .ForMember(d => d.Catálogo, o => o.Ignore())
                .ForMember(d => d.Inativo, o => o.Ignore())
                .ForMember(d => d.MensagemCustomizadaDePreçoAtivo, o => o.Ignore())
                .ForMember(d => d.Tamanhos, o => o.Ignore())
                .IgnorarOQueQuemChamaPreenche();

            // Similares e conjuntos só guardam o código do outro produto: a tela de detalhes o carrega pelo código.
            CreateMap<ProdutoSimilar, ProdutoViewModel>(MemberList.Source)
                .ConstructUsingServiceLocator()
                .ForSourceMember(s => s.Id, o => o.DoNotValidate())
                .ForSourceMember(s => s.IdProdutoSimilar, o => o.DoNotValidate());
            // MemberList.Source checks that every source member is used, not that every view-model
            // member is filled. The two ids are left out of that check.
            CreateMap<ConjuntoRelacionado, ProdutoViewModel>(MemberList.Source)
                .ConstructUsingServiceLocator()
                .ForSourceMember(s => s.Id, o => o.DoNotValidate())
                .ForSourceMember(s => s.IdProdutoRelacionado, o => o.DoNotValidate());

            // Produto escolhido na busca <-> produto exibido.
            CreateMap<ProdutoViewModel, BuscaProdutoSelecionado>()
                .ForMember(d => d.Tamanho, o => o.Ignore());
            // Source-side check as above. Tamanho and TítuloCompleto have no counterpart and are
            // left out.
            CreateMap<BuscaProdutoSelecionado, ProdutoViewModel>(MemberList.Source)
                .ConstructUsingServiceLocator()
                .ForSourceMember(s => s.Tamanho, o => o.DoNotValidate())
                .ForSourceMember(s => s.TítuloCompleto, o => o.DoNotValidate());

            // Same ignores as the search-selection map in CatálogosProfile: the catalog, its
            // active flag and its price setting are set outside this map.
            CreateMap<ProdutoViewModel, CatálogoPersonalizadoProduto>()
                .ForMember(d => d.Id, o => o.Ignore())
                .ForMember(d => d.IdCatálogoPersonalizado, o => o.Ignore())
                .ForMember(d => d.Ativo, o => o.Ignore())
                .ForMember(d => d.ConfiguraçãoPreço, o => o.Ignore())
                .IgnorarSincronização();
            // O catálogo compartilhado leva o preço de tabela e o preço da consultora.
            CreateMap<ProdutoViewModel, CatálogoPersonalizadoProdutoCompartilhadoDTO>()
                .ForMember(d => d.Preço, o => o.MapFrom(s => s.PreçoOriginal))
                .ForMember(d => d.PreçoComConfiguracão, o => o.MapFrom(s => s.Preço));

            // Tamanhos do produto -> subprodutos (detalhes) e itens da maleta; carrinho, estoque e quantidades vêm depois.
            CreateMap<ProdutoTamanho, SubprodutoViewModel>()
                .ConstructUsingServiceLocator()
                .ForMember(d => d.CódigoSubproduto, o => o.MapFrom(s => s.IdProdutoNoServidor))
                .ForMember(d => d.ProdutoId, o => o.MapFrom(s => s.IdProduto))
                .ForMember(d => d.PermiteAdicionarItensCarrinho, o => o.Ignore())
                .ForMember(d => d.Estoque, o => o.Ignore())
                .ForMember(d => d.Carrinho, o => o.Ignore());
            // The quantity of a maleta item is not taken from the size.
            CreateMap<ProdutoTamanho, ItensMaletaViewModel>()
                .ConstructUsingServiceLocator()
                .ForMember(d => d.CódigoSubproduto, o => o.MapFrom(s => s.IdProdutoNoServidor))
                .ForMember(d => d.Quantidade, o => o.Ignore());

            // Detalhe de uma compra no distribuidor; o produto de cada item é buscado depois.
            CreateMap<CompraDetalheConsultoraDTO, CompraDetalheConsultoraViewModel>();
            // A null product code stays null instead of becoming an empty string.
            CreateMap<CompraItemConsultoraDTO, CompraItemConsultoraViewModel>()
                .ForMember(d => d.CódigoCompletoProduto, o => o.MapFrom(s => s.CódigoCompletoProduto == null ? null : s.CódigoCompletoProduto.ToString()))
                .ForMember(d => d.Produto, o => o.Ignore())
                .ForMember(d => d.QuantidadeSelecionada, o => o.Ignore())
                .ForMember(d => d.QuantidadeMaxAtingida, o => o.Ignore())
                .ForMember(d => d.ProdutoSelecionado, o => o.Ignore())
                .ForMember(d => d.MovimentacaoEnviada, o => o.Ignore())
                .ForMember(d => d.Selecionavel, o => o.Ignore());
        }
    }
}
