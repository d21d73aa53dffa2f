/*
 * Binds a list of stock filters to true when any reports EstáSelecionado.
 */
using Eldavo.RalveNix.Core.ViewModels;

namespace Eldavo.RalveNix.Core.Converters
{
    public class FiltroEstoqueSelecionadoConverter : FiltroSelecionadoConverter<FiltroEstoqueViewModel>
    {
        public FiltroEstoqueSelecionadoConverter() : base(filtro => filtro.EstáSelecionado) { }
    }
}
