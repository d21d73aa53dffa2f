/*
 * Represents one selectable collection entry for checkbox lists, with a fixed key and title plus
 * selection and enabled flags that notify bindings when they change. Both constructors start the
 * entry enabled, and the three-argument one also sets its initial selection.
 */
using Prism.Mvvm;

namespace Eldavo.RalveNix.Core.ViewModels.Filtros
{
    public class FiltroColeçãoViewModel : BindableBase
    {
        private bool estáSelecionado;
        public bool EstáSelecionado
        {
            get => estáSelecionado;
            set
            {
                // When the value is unchanged, the setter returns early and raises no
                // notification.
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

        public int Chave { get; }

        public FiltroColeçãoViewModel(int idColeção, string título)
        {
            Título = título;
            Chave = idColeção;
            // The entry is set enabled explicitly, because the backing bool would otherwise start
            // false.
            EstáHabilitado = true;
        }

        public FiltroColeçãoViewModel(int idColeção, string título, bool selecionada)
        {
            Título = título;
            Chave = idColeção;
            EstáHabilitado = true;
            EstáSelecionado = selecionada;
        }
    }
}
