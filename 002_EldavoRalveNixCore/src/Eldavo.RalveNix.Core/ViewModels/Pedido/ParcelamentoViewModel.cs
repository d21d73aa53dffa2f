/*
 * Bindable state of a single installment: its number, receipt date, amount, payment method and a
 * flag saying whether its amount is being edited. Every setter returns early when the new value
 * equals the current one, so bindings are notified only on real changes. The page view model reads
 * NúmeroDaParcela, sets FormaDePagamento from the payment popup and toggles the edit flag.
 */
using System;
using Prism.Mvvm;
using Eldavo.RalveNix.Core.Models.Enums;

namespace Eldavo.RalveNix.Core.ViewModels
{
    public class ParcelamentoViewModel : BindableBase
    {
        private int _numeroDaParcela;
        private DateTime _dataRecebimento;
        private decimal _valor;
        private FormaDePagamentoEnum _formaDePagamento;
        private bool _valorDaParcelaEstáEmEdição;

        /// <summary>
        /// Used by the page view model, which passes this number plus one to the cart's installment
        /// recalculation.
        /// </summary>
        public int NúmeroDaParcela
        {
            get => _numeroDaParcela;
            set
            {
                if (_numeroDaParcela == value)
                    return;

                _numeroDaParcela = value;
                OnPropertyChanged(nameof(NúmeroDaParcela));
            }
        }

        /// <summary>
        /// Equals compares the full DateTime ticks, so the same day at a different time counts as a
        /// change.
        /// </summary>
        public DateTime DataRecebimento
        {
            get => _dataRecebimento;
            set
            {
                if (Equals(_dataRecebimento, value))
                    return;

                _dataRecebimento = value;
                OnPropertyChanged(nameof(DataRecebimento));
            }
        }

        public decimal Valor
        {
            get => _valor;
            set
            {
                // decimal.Equals compares numeric value and ignores scale, so changing 1.0m to
                // 1.00m raises no notification.
                if (decimal.Equals(_valor, value))
                    return;

                _valor = value;
                OnPropertyChanged(nameof(Valor));
            }
        }

        public FormaDePagamentoEnum FormaDePagamento
        {
            get => _formaDePagamento;
            set
            {
                if (_formaDePagamento == value)
                    return;

                _formaDePagamento = value;
                OnPropertyChanged(nameof(FormaDePagamento));
            }
        }

        /// <summary>
        /// Toggled by the page's edit command and reset to false after a recalculation.
        /// </summary>
        public bool ValorDaParcelaEstáEmEdição
        {
            get => _valorDaParcelaEstáEmEdição;
            set
            {
                if (_valorDaParcelaEstáEmEdição == value)
                    return;

                _valorDaParcelaEstáEmEdição = value;
                OnPropertyChanged(nameof(ValorDaParcelaEstáEmEdição));
            }
        }
    }
}
