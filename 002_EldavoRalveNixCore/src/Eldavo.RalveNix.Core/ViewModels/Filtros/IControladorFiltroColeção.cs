/*
 * Controller for the collection filter: the options, the current selection and whether it is
 * non-empty, async loading, and clearing. The selection can be updated from navigation parameters
 * or from a given list.
 */
using Prism.Navigation;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Eldavo.RalveNix.Core.ViewModels.Filtros
{
    public interface IControladorFiltroColeção
    {
        IEnumerable<FiltroColeçãoViewModel> FiltroColeções { get; set; }
        bool PossuiFiltroSelecionado { get; }
        IList<FiltroColeçãoViewModel> ColeçãoSelecionada { get; }
        Task Inicializar();
        void LimparSeleção();
        void AtualizarSeleção(INavigationParameters navigationParameters);
        void AtualizarSeleção(IEnumerable<FiltroColeçãoViewModel> filtroColecaoSelecionado);
    }
}
