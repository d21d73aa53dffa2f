/*
 * Holds a title, a list of family view models and a price-changed flag for binding; each setter
 * returns early on an equal value, otherwise stores it and raises PropertyChanged.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Eldavo.RalveNix.Core.ViewModels
{
    public class AgrupamentoDeFamiliaViewModel : BindableObject
    {
        private string _titulo;

        public string Titulo
        {
            get { return _titulo; }
            set
            {
                // Ordinal comparison is case-sensitive, so changing "a" to "A" notifies, while
                // null to null does not.
                if (string.Equals( _titulo, value, StringComparison.Ordinal))
                {
                    return;
                }

                _titulo = value;
                OnPropertyChanged(nameof(Titulo));
            }
        }

        private List<FamiliaAlteracaoPrecoViewModel> familias = new List<FamiliaAlteracaoPrecoViewModel>();

        private bool precoAlterado;

        public bool PrecoAlterado
        {
            get { return precoAlterado; }
            set
            {
                if (precoAlterado == value)
                {
                    return;
                }

                precoAlterado = value;

                OnPropertyChanged(nameof(PrecoAlterado));
            }
        }

        public List<FamiliaAlteracaoPrecoViewModel> Familias
        {
            get { return familias; }
            set
            {
                // For a List this is reference equality: a new list with the same items still
                // notifies, while adding to the current list in place raises nothing.
                if (object.Equals(familias, value))
                {
                    return;
                }

                familias = value;

                OnPropertyChanged(nameof(Familias));
            }
        }
    }
}
