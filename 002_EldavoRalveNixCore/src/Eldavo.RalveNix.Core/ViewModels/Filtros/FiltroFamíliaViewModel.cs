/*
 * Bindable family filter entry holding an id, a display name and a selected flag; each setter
 * stores the value and raises a change notification only when it differs, so bound views refresh
 * on real changes.
 */
using Prism.Mvvm;

namespace Eldavo.RalveNix.Core.ViewModels
{
    public class FiltroFamíliaViewModel : BindableBase
    {
        private int _id;
        public int Id
        {
            get { return _id; }
            set
            {
                if (_id == value) return;

                _id = value;
                OnPropertyChanged(nameof(Id));
            }
        }

        private string _nomeFamília;
        public string NomeFamília
        {
            get { return _nomeFamília; }
            set
            {
                // string.Equals compares ordinally and treats two nulls as equal, so setting null
                // again raises nothing.
                if (string.Equals(_nomeFamília, value)) return;

                _nomeFamília = value;
                OnPropertyChanged(nameof(NomeFamília));
            }
        }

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
    }
}
