/*
 * Same shape as the collection filter controller for the all-items filter, with shorter member
 * names: load, clear, and update from navigation parameters or a list.
 */
using Prism.Navigation;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Eldavo.RalveNix.Core.ViewModels.Filtros
{
    public interface IControladorFiltroTodos
    {
        IEnumerable<FiltroTodosViewModel> FiltroTodos { get; set; }
        bool PossuiFiltroSelecionado { get; }
        IList<FiltroTodosViewModel> Selecionada { get; }
        Task Inicializar();
        void Limpar();
        void Atualizar(INavigationParameters navigationParameters);
        void Atualizar(IEnumerable<FiltroTodosViewModel> filtroTodosSelecionado);
    }
}
