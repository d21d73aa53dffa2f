/*
 * Represents one option of the "more filters" list, keyed by a TipoMaisFiltros value with a
 * display title. Its selection and enabled flags notify bindings when they change, and it starts
 * enabled and unselected.
 */
using Prism.Mvvm;
using Eldavo.RalveNix.Core.Models.Enums;

namespace Eldavo.RalveNix.Core.ViewModels.Filtros
{
    public class FiltroMaisFiltrosViewModel : BindableBase
    {
        private bool estáSelecionado;
        public bool EstáSelecionado
        {
            get => estáSelecionado;
            set
            {
                // When the value is unchanged, the setter skips the notification.
                if (estáSelecionado == value) return;

                estáSelecionado = value;
                OnPropertyChanged(nameof(EstáSelecionado));
            }
        }

        private bool estáHabilitado;
        public bool EstáHabilitado
        {
            get => estáHabilitado;
            set
            {
                if (estáHabilitado == value) return;

                estáHabilitado = value;
                OnPropertyChanged(nameof(EstáHabilitado));
            }
        }

        public string Título { get; }

        public TipoMaisFiltros Chave { get; }

        public FiltroMaisFiltrosViewModel(TipoMaisFiltros chave, string título)
        {
            Chave = chave;
            Título = título;
            // The option is set enabled explicitly, because the backing bool would otherwise be
            // false.
            EstáHabilitado = true;
        }
    }
}
