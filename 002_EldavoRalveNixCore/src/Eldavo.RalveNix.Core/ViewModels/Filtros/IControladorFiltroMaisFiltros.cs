/*
 * Controller for the extra-filters panel: options, current selection and whether any is set,
 * clearing, and updating from navigation parameters.
 */
using Prism.Navigation;
using System.Collections.Generic;

namespace Eldavo.RalveNix.Core.ViewModels.Filtros
{
    public interface IControladorFiltroMaisFiltros
    {
        IEnumerable<FiltroMaisFiltrosViewModel> FiltroMaisFiltros { get; set; }
        bool PossuiFiltroSelecionado { get; }
        IList<FiltroMaisFiltrosViewModel> FiltrosSelecionados { get; }
        void LimparSeleção();
        void AtualizarSeleção(INavigationParameters navigationParameters);
    }
}
