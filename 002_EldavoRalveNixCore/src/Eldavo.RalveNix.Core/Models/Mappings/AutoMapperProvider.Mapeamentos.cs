/*
 * Builds the app's AutoMapper IMapper from the profiles in this assembly. Object construction goes
 * through the container held in _containerExtension. The extension helpers below let profiles
 * chain Ignore calls for destination members that their source cannot supply: sync metadata on
 * IEntidadeSincronizável entities, and the ProdutoViewModel members that the caller fills after
 * mapping.
 */
using AutoMapper;
using Eldavo.RalveNix.Core.ViewModels;

namespace Eldavo.RalveNix.Core.Models.Mappings
{
    public partial class AutoMapperProvider
    {
        /// <summary>
        /// Each call builds a new configuration and scans the assembly again.
        /// </summary>
        public IMapper ObterMapper()
        {
            var configuração = new MapperConfiguration(cfg =>
            {
                // Maps marked ConstructUsingServiceLocator, such as VendaProduto ->
                // VendaProdutoViewModel, get their destination objects from the container, so
                // those view models receive their injected dependencies.
                cfg.ConstructServicesUsing(tipo => _containerExtension.Resolve(tipo));
                // Only Profile classes in this assembly are registered.
                cfg.AddMaps(typeof(AutoMapperProvider).Assembly);
            });

            // This factory is used at mapping time to create resolvers and converters through the
            // same container.
            return configuração.CreateMapper(tipo => _containerExtension.Resolve(tipo));
        }
    }

    /// <summary>
    /// The sync members are named by string because TDestino is only known through the
    /// IEntidadeSincronizável constraint.
    /// </summary>
    internal static class ExtensõesDeMapeamento
    {
        // Origem sem dados de sincronização (uma tela, um DTO que não os traz): ficam os da entidade, ou os que o repositório der ao salvar.
        public static IMappingExpression<TOrigem, TDestino> IgnorarSincronização<TOrigem, TDestino>(this IMappingExpression<TOrigem, TDestino> mapa)
            where TDestino : IEntidadeSincronizável
            => mapa.ForMember(nameof(IEntidadeSincronizável.RowVersion), o => o.Ignore())
                .ForMember(nameof(IEntidadeSincronizável.SincronizaçãoPendente), o => o.Ignore())
                .ForMember(nameof(IEntidadeSincronizável.DataÚltimaAtualização), o => o.Ignore());

        // Listas, estoque, seleção e imagens: quem chama preenche depois do mapa.
        public static IMappingExpression<TOrigem, ProdutoViewModel> IgnorarOQueQuemChamaPreenche<TOrigem>(this IMappingExpression<TOrigem, ProdutoViewModel> mapa)
            => mapa
                .ForMember(d => d.Subprodutos, o => o.Ignore())
                .ForMember(d => d.ItensMaletas, o => o.Ignore())
                .ForMember(d => d.Similares, o => o.Ignore())
                .ForMember(d => d.Cores, o => o.Ignore())
                .ForMember(d => d.ConjuntosRelacionados, o => o.Ignore())
                .ForMember(d => d.DadosEstoque, o => o.Ignore())
                .ForMember(d => d.EstáSelecionado, o => o.Ignore())
                .ForMember(d => d.ImagemPrincipalEstatica, o => o.Ignore())
                .ForMember(d => d.Imagens, o => o.Ignore())
                .ForMember(d => d.ImagensDetalhe, o => o.Ignore())
                .ForMember(d => d.ImagensAltaResolução, o => o.Ignore())
                .ForMember(d => d.BanhosECores, o => o.Ignore());
    }
}
