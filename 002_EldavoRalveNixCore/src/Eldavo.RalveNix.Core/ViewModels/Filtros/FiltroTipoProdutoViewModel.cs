/*
 * Bindable product-type filter entry combining a TipoProdutoEnum key, icon, name and selected flag
 * with the numeric codes it covers: product-type codes, optional style codes and an optional
 * family code. Each setter raises a change notification only when the value differs. The
 * constructor starts both code lists empty rather than null.
 */
using Prism.Mvvm;
using Eldavo.RalveNix.Core.Models.Enums;
using System.Collections.Generic;

namespace Eldavo.RalveNix.Core.ViewModels
{
    public class FiltroTipoProdutoViewModel : BindableBase
    {
        private TipoProdutoEnum _chave;
        public TipoProdutoEnum Chave
        {
            get { return _chave; }
            set
            {
                if (_chave == value) return;

                _chave = value;
                OnPropertyChanged(nameof(Chave));
            }
        }

        private string _ícone;
        public string Ícone
        {
            get { return _ícone; }
            set
            {
                if (string.Equals(_ícone, value)) return;

                _ícone = value;
                OnPropertyChanged(nameof(Ícone));
            }
        }

        private List<int> _códigosTipoProduto;
        public List<int> CódigosTipoProduto
        {
            get { return _códigosTipoProduto; }
            set
            {
                // object.Equals on lists compares references, so only assigning a different list
                // instance notifies; adding or removing items in the existing list raises nothing
                // for this property.
                if (object.Equals(_códigosTipoProduto, value)) return;

                _códigosTipoProduto = value;
                OnPropertyChanged(nameof(CódigosTipoProduto));
            }
        }

        private string _nome;
        public string Nome
        {
            get { return _nome; }
            set
            {
                if (string.Equals(_nome, value)) return;

                _nome = value;
                OnPropertyChanged(nameof(Nome));
            }
        }

        private bool _filtroSelecionado;
        public bool FiltroSelecionado
        {
            get { return _filtroSelecionado; }
            set
            {
                if (_filtroSelecionado == value) return;

                _filtroSelecionado = value;
                OnPropertyChanged(nameof(FiltroSelecionado));
            }
        }

        /// <summary>
        /// Empty lists let callers add codes or enumerate them without first checking for null.
        /// </summary>
        public FiltroTipoProdutoViewModel()
        {
            CódigosTipoProduto = new List<int>();
            CódigoEstilo = new List<int?>();
        }

        /// <summary>
        /// Nullable elements allow a null entry among the style codes.
        /// </summary>
        private List<int?> _códigoEstilo;
        public List<int?> CódigoEstilo
        {
            get { return _códigoEstilo; }
            set
            {
                if (object.Equals(_códigoEstilo, value)) return;

                _códigoEstilo = value;
                OnPropertyChanged(nameof(CódigoEstilo));
            }
        }

        private int? _códigoFamilia;
        public int? CódigoFamilia
        {
            get { return _códigoFamilia; }
            set
            {
                // Compares boxed nullable values, so null to null counts as no change while null
                // to a number does notify.
                if (object.Equals(_códigoFamilia, value)) return;

                _códigoFamilia = value;
                OnPropertyChanged(nameof(CódigoFamilia));
            }
        }
    }
}
