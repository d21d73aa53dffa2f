/*
 * Holds the collection-filter state for a page: the options loaded from the collections repository
 * and the subset currently chosen. Inicializar fills FiltroColeções only while it is empty, so
 * repeated calls query the repository at most once. A selection comes either from the navigation
 * parameters returned by a checkbox-list popup or from a list passed directly, and it replaces
 * ColeçãoSelecionada. LimparSeleção empties the selection and unticks every option.
 * PossuiFiltroSelecionado is computed from ColeçãoSelecionada, so each change to that list also
 * raises a notification for it.
 */
using System;
using System.Collections.Generic;
using Prism.Navigation;
using Eldavo.RalveNix.Core.Models;
using System.Threading.Tasks;
using Eldavo.RalveNix.Core.Repositórios;
using Eldavo.RalveNix.Core.Utils;
using System.Linq;
using Eldavo.RalveNix.Core.Navegação;
using Prism.Mvvm;

namespace Eldavo.RalveNix.Core.ViewModels.Filtros
{
    public class ControladorFiltroColeção : BindableBase, IControladorFiltroColeção
    {
        private readonly IColeçõesRepositório _coleçõesRepositório;

        private IEnumerable<FiltroColeçãoViewModel> filtroColeções;
        public IEnumerable<FiltroColeçãoViewModel> FiltroColeções
        {
            get => filtroColeções;
            set
            {
                // This is a reference comparison, so only assigning a different list instance
                // raises the change notification.
                if (filtroColeções == value) return;

                filtroColeções = value;

                OnPropertyChanged(nameof(FiltroColeções));
            }
        }

        /// <summary>
        /// This is true only when ColeçãoSelecionada is non-null and holds at least one item, so
        /// null and an empty list both count as no filter.
        /// </summary>
        public bool PossuiFiltroSelecionado
        {
            get
            {
                if (ColeçãoSelecionada == null ||
                    ColeçãoSelecionada.Count <= 0)
                {
                    return false;
                }

                return true;
            }
        }

        private IList<FiltroColeçãoViewModel> coleçãoSelecionada;
        public IList<FiltroColeçãoViewModel> ColeçãoSelecionada
        {
            get => coleçãoSelecionada;
            private set
            {
                if (coleçãoSelecionada == value) return;

                coleçãoSelecionada = value;

                // PossuiFiltroSelecionado has no setter and is computed from this list, so
                // bindings to it are notified here.
                OnPropertyChanged(nameof(PossuiFiltroSelecionado));
                OnPropertyChanged(nameof(ColeçãoSelecionada));
            }
        }

        public ControladorFiltroColeção(IColeçõesRepositório coleçõesRepositório)
        {
            _coleçõesRepositório = coleçõesRepositório;

            FiltroColeções = new List<FiltroColeçãoViewModel>();
        }

        public ControladorFiltroColeção()
        {
        }

        public async Task Inicializar()
        {
            // Once options exist this step is skipped, so the repository is queried only on calls
            // made while the list is still empty.
            if (!FiltroColeções.Any())
            {
                // Carregar as opções do filtro de coleção:
                var filtroMaisFiltrosColecaoViewModelList = await _coleçõesRepositório.ObterColeções();

                // Each repository item becomes an option keyed by its Id and titled by its
                // Descrição, and the two-argument constructor leaves it enabled and unselected.
                FiltroColeções = filtroMaisFiltrosColecaoViewModelList
                    .Select(x => new FiltroColeçãoViewModel(x.Id, x.Descrição))
                    .ToList();
            }
        }

        public void AtualizarSeleção(INavigationParameters navigationParameters)
        {
            // When the popup result key is absent, the method returns and the current selection is
            // left untouched.
            if (!navigationParameters.ContainsKey("ColecaoCheckboxListItemsSource"))
            {
                return;
            }

            var coleçãoCheckboxListItemsSource =
                (IEnumerable<FiltroColeçãoViewModel>)navigationParameters["ColecaoCheckboxListItemsSource"];

            var tipoPopupLista = navigationParameters.GetValueOrDefault<TipoPopupLista>("TipoPopupLista");
            // The selection is replaced only by a result from the collection popup that has at
            // least one item, so a null or empty list keeps the previous selection.
            if (tipoPopupLista == TipoPopupLista.Coleção &&
                coleçãoCheckboxListItemsSource != null &&
                coleçãoCheckboxListItemsSource.Any())
            {
                // ToList builds a new list, and the new reference makes the setter raise its
                // notifications.
                ColeçãoSelecionada = coleçãoCheckboxListItemsSource.ToList();
            }

        }

        public void AtualizarSeleção(IEnumerable<FiltroColeçãoViewModel> filtroColecaoSelecionado)
        {
            ColeçãoSelecionada = filtroColecaoSelecionado.ToList();
        }

        public void LimparSeleção()
        {
            // Clearing in place keeps the same reference, so the setter raises nothing, and the
            // explicit notification at the end covers that.
            if (ColeçãoSelecionada != null)
            {
                ColeçãoSelecionada.Clear();
            }
            else
            {
                ColeçãoSelecionada = new List<FiltroColeçãoViewModel>();
            }

            // The tick on every loaded option is also reset, so the checkbox list shows nothing
            // chosen.
            foreach (var item in FiltroColeções)
            {
                item.EstáSelecionado = false;
            }

            RaisePropertyChanged(nameof(PossuiFiltroSelecionado));
        }
    }
}
