/*
 * Binds accordion filter groups to true when any group's ExistemFiltrosSelecionados flag is set.
 */
using Eldavo.RalveNix.Core.Controles.Accordion;

namespace Eldavo.RalveNix.Core.Converters
{
    public class FiltroTodosSelecionadoConverter : FiltroSelecionadoConverter<ItemAccordionControle>
    {
        public FiltroTodosSelecionadoConverter() : base(filtro => filtro.ExistemFiltrosSelecionados) { }
    }
}
