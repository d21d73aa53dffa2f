using AutoMapper;

namespace Eldavo.RalveNix.Core.Models.Mappings
{
    public partial class AutoMapperProvider
    {
        public IMapper ObterMapper()
        {
            var configuração = new MapperConfiguration(cfg =>
            {
                cfg.ConstructServicesUsing(tipo => _containerExtension.Resolve(tipo));
                cfg.AddMaps(typeof(AutoMapperProvider).Assembly);
            });

            return configuração.CreateMapper(tipo => _containerExtension.Resolve(tipo));
        }
    }

    internal static class ExtensõesDeMapeamento
    {
        // Origem sem dados de sincronização (uma tela, um DTO que não os traz): ficam os da entidade, ou os que o repositório der ao salvar.
        public static IMappingExpression<TOrigem, TDestino> IgnorarSincronização<TOrigem, TDestino>(this IMappingExpression<TOrigem, TDestino> mapa)
            where TDestino : IEntidadeSincronizável
            => mapa.ForMember(nameof(IEntidadeSincronizável.RowVersion), o => o.Ignore())
                .ForMember(nameof(IEntidadeSincronizável.SincronizaçãoPendente), o => o.Ignore())
                .ForMember(nameof(IEntidadeSincronizável.DataÚltimaAtualização), o => o.Ignore());
    }
}
