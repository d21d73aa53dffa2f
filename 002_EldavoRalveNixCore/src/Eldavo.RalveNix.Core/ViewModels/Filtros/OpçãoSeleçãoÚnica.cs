/*
 * Bindable option for a single-choice list, holding a typed key, a title, and selected and enabled
 * flags. Each setter returns early when the value is unchanged, so PropertyChanged fires only on
 * real changes. The explicit IRadioButtonItem.Chave exposes the key as object, so radio-button
 * controls can read it without knowing T.
 */
using Prism.Mvvm;
using Eldavo.RalveNix.Core.Controles;
using System;

namespace Eldavo.RalveNix.Core.ViewModels.Filtros
{
    public class OpçãoSeleçãoÚnica<T> : BindableBase, IRadioButtonItem
    {
        private bool _estáSelecionado;
        public bool EstáSelecionado
        {
            get => _estáSelecionado;
            set
            {
                if (_estáSelecionado == value)
                    return;

                _estáSelecionado = value;

                OnPropertyChanged(nameof(EstáSelecionado));
            }
        }
        private bool _estáHabilitado;
        public bool EstáHabilitado
        {
            get => _estáHabilitado;
            set
            {
                if (_estáHabilitado == value)
                    return;

                _estáHabilitado = value;

                OnPropertyChanged(nameof(EstáHabilitado));
            }
        }
        private string _título;
        public string Título
        {
            get => _título;
            set
            {
                // The comparison is ordinal, so a title that differs only in letter case still
                // counts as a change.
                if (string.Equals(_título, value, StringComparison.Ordinal))
                    return;

                _título = value;

                OnPropertyChanged(nameof(Título));
            }
        }
        private T _chave;
        public T Chave
        {
            get => _chave;
            set
            {
                // The static Equals handles null keys on either side.
                if (Equals(_chave, value))
                    return;

                _chave = value;

                OnPropertyChanged(nameof(Chave));
            }
        }
        object IRadioButtonItem.Chave => Chave;
        /// <summary>
        /// A new option starts enabled and not selected.
        /// </summary>
        public OpçãoSeleçãoÚnica(T chave, string título)
        {
            Chave = chave;
            Título = título;
            EstáHabilitado = true;
        }
    }
}
