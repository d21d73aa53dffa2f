/*
 * Keeps the state of the "all filters" panel: the option list FiltroTodos and the entries chosen
 * from it. Atualizar rebuilds Selecionada either from the accordion items passed back in
 * navigation parameters or from a list given directly. Limpar empties the selection and resets
 * each option's Valor. PossuiFiltroSelecionado follows Selecionada, and each setter change raises
 * a notification for both.
 */
using Prism.Mvvm;
using Prism.Navigation;
using Eldavo.RalveNix.Core.Controles.Accordion;
using Eldavo.RalveNix.Core.Navegação;
using Eldavo.RalveNix.Core.Repositórios;
using Eldavo.RalveNix.Core.Utils;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Eldavo.RalveNix.Core.ViewModels.Filtros
{
    public class ControladorFiltroTodos : BindableBase, IControladorFiltroTodos
    {
        private readonly IColeçõesRepositório _coleçõesRepositório;

        private IEnumerable<FiltroTodosViewModel> filtroTodos;
        public IEnumerable<FiltroTodosViewModel> FiltroTodos
        {
            get => filtroTodos;
            set
            {
                if (filtroTodos == value) return;

                filtroTodos = value;

                OnPropertyChanged(nameof(FiltroTodos));
            }
        }

        public bool PossuiFiltroSelecionado
        {
            get
            {
                // A null or empty selection means no filter is active.
                if (Selecionada == null || Selecionada.Count <= 0)
                {
                    return false;
                }

                return true;
            }
        }

        private IList<FiltroTodosViewModel> selecionada;
        public IList<FiltroTodosViewModel> Selecionada
        {
            get => selecionada;
            private set
            {
                if (selecionada == value) return;

                selecionada = value;

                OnPropertyChanged(nameof(PossuiFiltroSelecionado));
                OnPropertyChanged(nameof(Selecionada));
            }
        }

        public ControladorFiltroTodos(IColeçõesRepositório coleçõesRepositório)
        {
            _coleçõesRepositório = coleçõesRepositório;

            FiltroTodos = new List<FiltroTodosViewModel>();
        }

        public ControladorFiltroTodos()
        {
        }

        public async Task Inicializar()
        {
        }

        public void Atualizar(INavigationParameters navigationParameters)
        {
            // When the key is absent, the method returns and the selection is left unchanged.
            if (!navigationParameters.ContainsKey("FiltroTodos"))
            {
                return;
            }

            var coleçãoCheckboxListItemsSource =
                (IEnumerable<ItemAccordionControle>)navigationParameters["FiltroTodos"];

            // The check lists of every accordion item are flattened, and only entries whose Valor
            // is neither default nor "False" are kept. For example, values null, "False" and
            // "True" keep only the "True" entry. The selection is replaced even when the result is
            // empty.
            Selecionada = coleçãoCheckboxListItemsSource
                .SelectMany(x => x.ListaCheckDeFiltros)
                .Where(y => y.Valor != default && y.Valor != "False")
                .ToList();
        }

        public void Atualizar(IEnumerable<FiltroTodosViewModel> filtroColecaoSelecionado)
        {
            // ToList gives a new list instance, so the setter raises its notifications.
            Selecionada = filtroColecaoSelecionado.ToList();
        }

        public void Limpar()
        {
            // Clearing in place keeps the same reference, so PossuiFiltroSelecionado is notified
            // explicitly at the end.
            if (Selecionada != null)
            {
                Selecionada.Clear();
            }
            else
            {
                Selecionada = new List<FiltroTodosViewModel>();
            }

            foreach (var item in FiltroTodos)
            {
                // Setting Valor back to default makes each option fail the filter used in
                // Atualizar.
                item.Valor = default;
            }

            RaisePropertyChanged(nameof(PossuiFiltroSelecionado));
        }
    }
}
