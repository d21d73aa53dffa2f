/*
 * Sort option for a radio-button style list, pairing a TipoOrdenaçãoEnum key with a fixed title
 * and bindable selected and enabled flags; each setter notifies only on an actual change.
 */
using Prism.Mvvm;
using Eldavo.RalveNix.Core.Controles;
using Eldavo.RalveNix.Core.Models.Enums;

namespace Eldavo.RalveNix.Core.ViewModels
{
    public class FiltroOrdenacaoViewModel : BindableBase, IRadioButtonItem<TipoOrdenaçãoEnum>
    {
        private TipoOrdenaçãoEnum _chave;
        public TipoOrdenaçãoEnum Chave
        {
            get { return _chave; }
            set
            {
                if (_chave == value) return;

                _chave = value;
                OnPropertyChanged(nameof(Chave));
            }
        }

        public string Título { get; }

        private bool _estáSelecionado;
        public bool EstáSelecionado
        {
            get { return _estáSelecionado; }
            set
            {
                if (_estáSelecionado == value) return;

                _estáSelecionado = value;
                OnPropertyChanged(nameof(EstáSelecionado));
            }
        }

        private bool _estáHabilitado;
        public bool EstáHabilitado
        {
            get { return _estáHabilitado; }
            set
            {
                if (_estáHabilitado == value) return;

                _estáHabilitado = value;
                OnPropertyChanged(nameof(EstáHabilitado));
            }
        }

        /// <summary>
        /// Explicit implementation exposing the typed key as a boxed object for callers that work
        /// through IRadioButtonItem without the type argument.
        /// </summary>
        object IRadioButtonItem.Chave => Chave;

        /// <summary>
        /// Every option starts enabled, and only the DataEntradaLinha option starts selected,
        /// making it the default sort; the title stays null when omitted.
        /// </summary>
        public FiltroOrdenacaoViewModel(TipoOrdenaçãoEnum chave, string título = null)
        {
            Chave = chave;
            Título = título;
            EstáHabilitado = true;

            if (chave == TipoOrdenaçãoEnum.DataEntradaLinha)
            {
                EstáSelecionado = true;
            }
        }
    }
}
