/*
 * Keeps the "more filters" choice: a fixed list of three options built in the constructor, and the
 * items picked in a checkbox-list popup. AtualizarSeleção replaces FiltrosSelecionados from the
 * navigation parameters only when they come from the MaisFiltros popup and hold items.
 * LimparSeleção empties that list in place. PossuiFiltroSelecionado is computed from the list, so
 * both paths raise a notification for it.
 */
using Prism.Mvvm;
using Prism.Navigation;
using Eldavo.RalveNix.Core.Models.Enums;
using Eldavo.RalveNix.Core.Navegação;
using Eldavo.RalveNix.Core.Utils;
using System.Collections.Generic;
using System.Linq;

namespace Eldavo.RalveNix.Core.ViewModels.Filtros
{
    public class ControladorFiltroMaisFiltros : BindableBase, IControladorFiltroMaisFiltros
    {
        private IEnumerable<FiltroMaisFiltrosViewModel> filtroMaisFiltros;
        public IEnumerable<FiltroMaisFiltrosViewModel> FiltroMaisFiltros
        {
            get => filtroMaisFiltros;
            set
            {
                if (filtroMaisFiltros == value) return;

                filtroMaisFiltros = value;

                OnPropertyChanged(nameof(FiltroMaisFiltros));
            }
        }

        /// <summary>
        /// This is null-safe: a null list makes ?.Any() give null, which is not equal to true, so
        /// the result is false.
        /// </summary>
        public bool PossuiFiltroSelecionado => FiltrosSelecionados?.Any() == true;

        private IList<FiltroMaisFiltrosViewModel> filtrosSelecionados;
        public IList<FiltroMaisFiltrosViewModel> FiltrosSelecionados
        {
            get => filtrosSelecionados;
            private set
            {
                if (filtrosSelecionados == value) return;

                filtrosSelecionados = value;

                OnPropertyChanged(nameof(PossuiFiltroSelecionado));
                OnPropertyChanged(nameof(FiltrosSelecionados));
            }
        }

        public ControladorFiltroMaisFiltros()
        {
            // The options are fixed as Infantil, Masculino and Religioso, and each starts enabled
            // and unselected.
            FiltroMaisFiltros = new List<FiltroMaisFiltrosViewModel>()
            {
                new FiltroMaisFiltrosViewModel(TipoMaisFiltros.Infantil, "Infantil"),
                new FiltroMaisFiltrosViewModel(TipoMaisFiltros.Masculino, "Masculino"),
                new FiltroMaisFiltrosViewModel(TipoMaisFiltros.Religioso, "Religioso"),
            };

            // The selection starts as an empty list, so LimparSeleção and PossuiFiltroSelecionado
            // have a list to work on before any popup result arrives.
            FiltrosSelecionados = new List<FiltroMaisFiltrosViewModel>();
        }

        public void AtualizarSeleção(INavigationParameters navigationParameters)
        {
            if (!navigationParameters.ContainsKey("CheckboxListItemsSource"))
            {
                return;
            }

            var checkboxListItemsSource =
                (IEnumerable<FiltroMaisFiltrosViewModel>)navigationParameters["CheckboxListItemsSource"];

            var tipoPopupLista = navigationParameters.GetValueOrDefault<TipoPopupLista>("TipoPopupLista");
            // The popup type must be MaisFiltros and the list must be non-empty; otherwise the
            // current selection stays.
            if (tipoPopupLista == TipoPopupLista.MaisFiltros &&
                checkboxListItemsSource != null &&
                checkboxListItemsSource.Any())
            {
                FiltrosSelecionados = checkboxListItemsSource.ToList();
            }
        }

        public void LimparSeleção()
        {
            // Clear keeps the same reference, so the setter is not involved, and the next line
            // notifies bindings of the computed flag.
            FiltrosSelecionados.Clear();

            RaisePropertyChanged(nameof(PossuiFiltroSelecionado));
        }
    }
}
