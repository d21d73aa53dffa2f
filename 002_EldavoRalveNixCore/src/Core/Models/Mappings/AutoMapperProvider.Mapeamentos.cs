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
}
