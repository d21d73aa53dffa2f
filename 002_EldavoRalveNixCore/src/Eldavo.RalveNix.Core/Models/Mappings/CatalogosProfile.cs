using AutoMapper;
using Eldavo.RalveNix.Core.ViewModels;

namespace Eldavo.RalveNix.Core.Models.Mappings
{
    // Produtos escolhidos na busca -> produtos de um catálogo personalizado (o catálogo é preenchido por quem chama).
    public class CatálogosProfile : Profile
    {
        public CatálogosProfile()
        {
            // Id, the catalog link, Ativo and the price setting are not in the selection. They
            // must be ignored, or AutoMapper's configuration check flags them.
            CreateMap<BuscaProdutoSelecionado, CatálogoPersonalizadoProduto>()
                .ForMember(d => d.Id, o => o.Ignore())
                .ForMember(d => d.IdCatálogoPersonalizado, o => o.Ignore())
                .ForMember(d => d.Ativo, o => o.Ignore())
                .ForMember(d => d.ConfiguraçãoPreço, o => o.Ignore())
                .IgnorarSincronização();
        }
    }
}
