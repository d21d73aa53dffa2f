/*
 * Binds a list of status filters to true when any reports EstáSelecionado.
 */
using Eldavo.RalveNix.Core.ViewModels;

namespace Eldavo.RalveNix.Core.Converters
{
    public class FiltroStatusSelecionadoConverter : FiltroSelecionadoConverter<FiltroStatusViewModel>
    {
        public FiltroStatusSelecionadoConverter() : base(filtro => filtro.EstáSelecionado) { }
    }
}
