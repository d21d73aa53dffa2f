/*
 * Holds one selectable custom catalog entry, made up of its id, title and a selected flag. Each
 * property raises PropertyChanged only when its value really changes, so bindings such as a
 * checkbox list are refreshed only on real edits.
 */
using Prism.Mvvm;
using System;
using System.ComponentModel;
namespace Eldavo.RalveNix.Core.ViewModels
{
    public class ItemSeleçãoCatálogoPersonalizadoViewModel : BindableBase, INotifyPropertyChanged
    {
        private bool _estáSelecionado;
        private string _título;
        private Guid _idCatálogoPersonalizado;

        public ItemSeleçãoCatálogoPersonalizadoViewModel(Guid idCatálogoPersonalizado, string título)
        {
            IdCatálogoPersonalizado = idCatálogoPersonalizado;
            Título = título;
            // The field is already false, so this assignment returns early in the setter and
            // raises no notification during construction.
            EstáSelecionado = false;
        }

        public bool EstáSelecionado
        {
            get => _estáSelecionado;
            set
            {
                if (_estáSelecionado == value)
                {
                    return;
                }
                _estáSelecionado = value;
                OnPropertyChanged(nameof(EstáSelecionado));
            }
        }
        public string Título
        {
            get => _título;
            set
            {
                // The comparison is ordinal and case-sensitive. Two null titles count as equal, so
                // assigning null over null is ignored.
                if (string.Equals(_título, value, StringComparison.Ordinal))
                {
                    return;
                }
                _título = value;
                OnPropertyChanged(nameof(Título));
            }
        }
        public Guid IdCatálogoPersonalizado
        {
            get => _idCatálogoPersonalizado;
            set
            {
                if (_idCatálogoPersonalizado == value)
                {
                    return;
                }
                _idCatálogoPersonalizado = value;
                OnPropertyChanged(nameof(IdCatálogoPersonalizado));
            }
        }
    }
}
