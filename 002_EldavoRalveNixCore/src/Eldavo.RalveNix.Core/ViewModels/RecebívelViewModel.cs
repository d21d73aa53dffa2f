/*
 * Bindable row for one receivable installment of a sale, holding the amount due, the installment's
 * full value and what has been received. Two flags, PossuiPagamentoParcial and
 * FormaDePagamentoÉLinkDePagamento, are computed on each read. They are announced from the setters
 * of the fields they depend on, so bound views refresh. Copiar produces a separate object that can
 * be edited without touching the original.
 */
using Prism.Mvvm;
using Eldavo.RalveNix.Core.Models.Enums;
using System;

namespace Eldavo.RalveNix.Core.ViewModels
{
    public class RecebívelViewModel : BindableBase
    {
        private Guid _idParcela;
        private Guid _idVenda;
        private DateTime _dataRecebimento;
        private string _nomeCliente;
        private int _númeroRecebível;
        private int _totalParcelas;
        private decimal _valorRecebível;
        private decimal _valorTotalParcela;
        private decimal _valorRecebido;
        private FormaDePagamentoEnum _formaDePagamento;
        private bool _forçarBaixaTotal;

        public Guid IdParcela { get => _idParcela; set => SetProperty(ref _idParcela, value); }

        public Guid IdVenda { get => _idVenda; set => SetProperty(ref _idVenda, value); }

        public DateTime DataRecebimento { get => _dataRecebimento; set => SetProperty(ref _dataRecebimento, value); }

        public string NomeCliente { get => _nomeCliente; set => SetProperty(ref _nomeCliente, value); }

        public int NúmeroRecebível { get => _númeroRecebível; set => SetProperty(ref _númeroRecebível, value); }

        public int TotalParcelas { get => _totalParcelas; set => SetProperty(ref _totalParcelas, value); }

        /// <summary>
        /// PossuiPagamentoParcial reads both this value and ValorTotalParcela, so each of their
        /// setters raises it. The notification fires only when the value actually changes.
        /// </summary>
        public decimal ValorRecebível
        {
            get => _valorRecebível;
            set => SetProperty(ref _valorRecebível, value, () => RaisePropertyChanged(nameof(PossuiPagamentoParcial)));
        }

        public decimal ValorTotalParcela
        {
            get => _valorTotalParcela;
            set => SetProperty(ref _valorTotalParcela, value, () => RaisePropertyChanged(nameof(PossuiPagamentoParcial)));
        }

        /// <summary>
        /// ValorRecebido feeds neither derived flag, so its setter raises only its own change.
        /// </summary>
        public decimal ValorRecebido { get => _valorRecebido; set => SetProperty(ref _valorRecebido, value); }

        public FormaDePagamentoEnum FormaDePagamento
        {
            get => _formaDePagamento;
            set => SetProperty(ref _formaDePagamento, value, () => RaisePropertyChanged(nameof(FormaDePagamentoÉLinkDePagamento)));
        }

        public bool ForçarBaixaTotal { get => _forçarBaixaTotal; set => SetProperty(ref _forçarBaixaTotal, value); }

        /// <summary>
        /// True when the amount due is below the installment's full value, for example 40 of 100.
        /// Equal or larger values give false.
        /// </summary>
        public bool PossuiPagamentoParcial => ValorRecebível < ValorTotalParcela;

        /// <summary>
        /// Only the credit and debit payment-link kinds count; any other payment form gives false.
        /// </summary>
        public bool FormaDePagamentoÉLinkDePagamento =>
            FormaDePagamento == FormaDePagamentoEnum.LinkDePagamentoCrédito || FormaDePagamento == FormaDePagamentoEnum.LinkDePagamentoDébito;

        /// <summary>
        /// Copies each settable property, so the copy's derived flags come out the same. Being a
        /// new instance, it starts with no PropertyChanged subscribers, so editing it leaves views
        /// bound to the original unchanged.
        /// </summary>
        public RecebívelViewModel Copiar()
            => new RecebívelViewModel
            {
                IdParcela = IdParcela,
                IdVenda = IdVenda,
                DataRecebimento = DataRecebimento,
                NomeCliente = NomeCliente,
                NúmeroRecebível = NúmeroRecebível,
                TotalParcelas = TotalParcelas,
                ValorRecebível = ValorRecebível,
                ValorTotalParcela = ValorTotalParcela,
                ValorRecebido = ValorRecebido,
                FormaDePagamento = FormaDePagamento,
                ForçarBaixaTotal = ForçarBaixaTotal,
            };
    }
}
