/*
 * Supplies the base selected-filter converter with a selector that reads a family filter's
 * EstáSelecionado.
 */
using Eldavo.RalveNix.Core.ViewModels;

namespace Eldavo.RalveNix.Core.Converters
{
    public class FiltroFamíliaSelecionadoConverter : FiltroSelecionadoConverter<FiltroFamíliaViewModel>
    {
        public FiltroFamíliaSelecionadoConverter() : base(filtro => filtro.EstáSelecionado) { }
    }
}
