/*
 * Holds the editable price-adjustment inputs for one target as bindable state: the target's
 * identity (CodigoGrupo, CodigoFamilia, NomeGrupo), the magnitude of a percentage adjustment and
 * of a monetary adjustment, the sign chosen for each, and the magnitudes last loaded, which a
 * later save sends along as the previous values. Every setter compares the incoming value with the
 * stored one and returns early on a match. PropertyChanged is therefore raised only on real
 * changes. A listener that reacts to any change, such as the whole-application page recomputing
 * its percentage validation flag, gets no redundant notifications.
 */
using System.ComponentModel;
using Prism.Mvvm;

namespace Eldavo.RalveNix.Core.ViewModels
{
    public class ConfiguracaoPrecoGrupoViewModel : BindableBase
    {
        /// <summary>
        /// Sign for the percentage adjustment. It is kept apart from Percentual, which holds only
        /// the magnitude, and callers combine the two into a signed value when saving.
        /// </summary>
        private OperadorDeAlteracaoPreco _operadorSelecionadoPercentual;
        public OperadorDeAlteracaoPreco OperadorSelecionadoPercentual
        {
            get => _operadorSelecionadoPercentual;
            set
            {
                if (_operadorSelecionadoPercentual == value)
                    return;

                _operadorSelecionadoPercentual = value;
                RaisePropertyChanged(nameof(OperadorSelecionadoPercentual));
            }
        }

        /// <summary>
        /// Sign for the monetary adjustment. It pairs with Valor the same way
        /// OperadorSelecionadoPercentual pairs with Percentual.
        /// </summary>
        private OperadorDeAlteracaoPreco _operadorSelecionadoValorMonetario;
        public OperadorDeAlteracaoPreco OperadorSelecionadoValorMonetario
        {
            get => _operadorSelecionadoValorMonetario;
            set
            {
                if (_operadorSelecionadoValorMonetario == value)
                    return;

                _operadorSelecionadoValorMonetario = value;
                RaisePropertyChanged(nameof(OperadorSelecionadoValorMonetario));
            }
        }

        /// <summary>
        /// The whole-application page leaves both codes null, and that pair of nulls is what marks
        /// the target as the entire application.
        /// </summary>
        private int? _codigoGrupo;
        public int? CodigoGrupo
        {
            get { return _codigoGrupo; }
            set
            {
                // Equals(object, object) treats two nulls as equal. Assigning null to a null code
                // therefore raises nothing.
                if (Equals(_codigoGrupo, value))
                    return;

                _codigoGrupo = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(CodigoGrupo)));
            }
        }

        private int? _codigoFamilia;
        public int? CodigoFamilia
        {
            get { return _codigoFamilia; }
            set
            {
                if (Equals(_codigoFamilia, value))
                    return;

                _codigoFamilia = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(CodigoFamilia)));
            }
        }

        private string _nomeGrupo;
        public string NomeGrupo
        {
            get { return _nomeGrupo; }
            set
            {
                // String equality here is by value and case-sensitive. "Grupo" replacing "grupo"
                // still notifies.
                if (Equals(_nomeGrupo, value))
                    return;

                _nomeGrupo = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(NomeGrupo)));
            }
        }

        /// <summary>
        /// Magnitude only. For example, a stored adjustment of -15 is loaded as 15, and the sign is
        /// carried by OperadorSelecionadoPercentual = Negativo.
        /// </summary>
        private decimal _percentual;
        public decimal Percentual
        {
            get { return _percentual; }
            set
            {
                // Boxed decimal equality compares numeric value. Replacing 1.0 with 1.00 counts as
                // no change and raises nothing.
                if (Equals(_percentual, value))
                    return;

                _percentual = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(Percentual)));
            }
        }

        private decimal _valor;
        public decimal Valor
        {
            get { return _valor; }
            set
            {
                if (Equals(_valor, value))
                    return;

                _valor = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(Valor)));
            }
        }

        private decimal _valorReajusteAbsoluto;
        public decimal ValorReajusteAbsoluto
        {
            get { return _valorReajusteAbsoluto; }
            set
            {
                if (Equals(_valorReajusteAbsoluto, value))
                    return;

                _valorReajusteAbsoluto = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(ValorReajusteAbsoluto)));
            }
        }

        /// <summary>
        /// The loader fills this with the monetary magnitude it just read. Save passes it unchanged
        /// as the previous value, so it reflects the last load, not later edits.
        /// </summary>
        private decimal _valorAnteriorReajusteAbsoluto;
        public decimal ValorAnteriorReajusteAbsoluto
        {
            get { return _valorAnteriorReajusteAbsoluto; }
            set
            {
                if (Equals(_valorAnteriorReajusteAbsoluto, value))
                    return;

                _valorAnteriorReajusteAbsoluto = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(ValorAnteriorReajusteAbsoluto)));
            }
        }

        private decimal _percentualReajusteAbsoluto;
        public decimal PercentualReajusteAbsoluto
        {
            get { return _percentualReajusteAbsoluto; }
            set
            {
                if (Equals(_percentualReajusteAbsoluto, value))
                    return;

                _percentualReajusteAbsoluto = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(PercentualReajusteAbsoluto)));
            }
        }

        /// <summary>
        /// Percentage counterpart of ValorAnteriorReajusteAbsoluto, also captured at load time as
        /// an unsigned magnitude.
        /// </summary>
        private decimal _percentualAnteriorReajusteAbsoluto;
        public decimal PercentualAnteriorReajusteAbsoluto
        {
            get { return _percentualAnteriorReajusteAbsoluto; }
            set
            {
                if (Equals(_percentualAnteriorReajusteAbsoluto, value))
                    return;

                _percentualAnteriorReajusteAbsoluto = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(PercentualAnteriorReajusteAbsoluto)));
            }
        }

    }
}
