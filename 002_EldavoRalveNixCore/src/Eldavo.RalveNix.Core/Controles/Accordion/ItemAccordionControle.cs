/*
 * Model for one filter group in an accordion: an id, title, icon and type, three observable lists
 * of filter entries by input kind, and two flags that notify on change. EstáSelecionado is
 * computed on every read and raises no change notification.
 */
using Prism.Mvvm;
using Eldavo.RalveNix.Core.ViewModels;
using System.Collections.ObjectModel;
using System.Linq;

namespace Eldavo.RalveNix.Core.Controles.Accordion
{
    public class ItemAccordionControle : BindableBase
    {
        private bool _done;
        private bool _existemFiltrosSelecionados;

        public int Id { get; set; }
        public string Title { get; set; }
        public string Icone { get; set; }
        public string Tipo { get; set; }

        public bool Done { get => _done; set => SetProperty(ref _done, value); }

        public bool ExistemFiltrosSelecionados { get => _existemFiltrosSelecionados; set => SetProperty(ref _existemFiltrosSelecionados, value); }

        public ObservableCollection<FiltroTodosViewModel> ListaCheckDeFiltros { get; set; } = new ObservableCollection<FiltroTodosViewModel>();
        public ObservableCollection<FiltroTodosViewModel> ListaRadioDeFiltros { get; set; } = new ObservableCollection<FiltroTodosViewModel>();
        public ObservableCollection<FiltroTodosViewModel> ListaInputDeFiltros { get; set; } = new ObservableCollection<FiltroTodosViewModel>();

        /// <summary>
        /// True when any entry in the three lists has a Valor that is neither null nor "False". For
        /// example "True", "azul" or even an empty string count as selected.
        /// </summary>
        public bool EstáSelecionado =>
            ListaCheckDeFiltros.Concat(ListaRadioDeFiltros).Concat(ListaInputDeFiltros)
                .Any(y => y.Valor != default && y.Valor != "False");
    }
}
