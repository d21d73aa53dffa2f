/*
 * Holds the bindable state of one payment on a sale installment and derives from it how much is
 * still owed. ValorTotalRecebido, ValorBaixa and ÉBaixaTotal have no setters and are recomputed on
 * every read. Each setter whose value feeds them raises their change notifications by hand. A
 * getter that starts reading another property therefore needs a matching notification in that
 * property's setter.
 */
using Prism.Mvvm;
using Eldavo.RalveNix.Core.Models;
using Eldavo.RalveNix.Core.Models.Enums;
using Eldavo.RalveNix.Core.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Eldavo.RalveNix.Core.ViewModels
{
    public class DetalhesPagamentoViewModel : BindableBase
    {
        #region Propriedades Agrupadoras Auxiliares

        private Guid? _idParcela;
        public Guid? IdParcela
        {
            get { return _idParcela; }
            set
            {
                // Nullable equality treats two nulls as equal, so assigning null again raises
                // nothing.
                if (_idParcela.Equals(value))
                {
                    return;
                }

                _idParcela = value;
                OnPropertyChanged(nameof(IdParcela));
            }
        }

        private Guid _idVenda;
        public Guid IdVenda
        {
            get { return _idVenda; }
            set
            {
                if (_idVenda == value)
                {
                    return;
                }

                _idVenda = value;
                OnPropertyChanged(nameof(IdVenda));
            }
        }

        private DateTimeOffset _dataRecebido;
        public DateTimeOffset DataRecebido
        {
            get { return _dataRecebido; }
            set
            {
                if (_dataRecebido == value)
                {
                    return;
                }

                _dataRecebido = value;
                OnPropertyChanged(nameof(DataRecebido));
            }
        }

        private decimal _valorRecebido;
        public decimal ValorRecebido
        {
            get { return _valorRecebido; }
            set
            {
                if (decimal.Equals(_valorRecebido, value))
                {
                    return;
                }

                _valorRecebido = value;
                // ÉBaixaTotal compares ValorRecebido with ValorParcela, so it is notified whenever
                // either one changes.
                OnPropertyChanged(nameof(ÉBaixaTotal));
                OnPropertyChanged(nameof(ValorRecebido));
            }
        }

        private FormaDePagamentoEnum _formaDePagamento;
        public FormaDePagamentoEnum FormaDePagamento
        {
            get { return _formaDePagamento; }
            set
            {
                if (_formaDePagamento == value)
                {
                    return;
                }

                _formaDePagamento = value;
                OnPropertyChanged(nameof(FormaDePagamento));
            }
        }

        private CondiçãoDePagamentoEnum _condiçãoDePagamento;
        public CondiçãoDePagamentoEnum CondiçãoDePagamento
        {
            get { return _condiçãoDePagamento; }
            set
            {
                if (_condiçãoDePagamento == value)
                {
                    return;
                }

                _condiçãoDePagamento = value;
                // The payment condition picks which value ValorTotalRecebido returns, which in
                // turn changes ValorBaixa.
                OnPropertyChanged(nameof(ValorTotalRecebido));
                OnPropertyChanged(nameof(ValorBaixa));
                OnPropertyChanged(nameof(CondiçãoDePagamento));
            }
        }

        private string _nomeCliente;
        public string NomeCliente
        {
            get { return _nomeCliente; }
            set
            {
                if (string.Equals(_nomeCliente, value, StringComparison.Ordinal))
                {
                    return;
                }

                _nomeCliente = value;
                OnPropertyChanged(nameof(NomeCliente));
            }
        }

        private int _númeroParcela;
        public int NúmeroParcela
        {
            get { return _númeroParcela; }
            set
            {
                if (_númeroParcela == value)
                {
                    return;
                }

                _númeroParcela = value;
                OnPropertyChanged(nameof(NúmeroParcela));
            }
        }

        private int _totalParcelas;
        public int TotalParcelas
        {
            get { return _totalParcelas; }
            set
            {
                if (_totalParcelas == value)
                {
                    return;
                }

                _totalParcelas = value;
                OnPropertyChanged(nameof(TotalParcelas));
            }
        }

        private decimal _valorParcela;
        public decimal ValorParcela
        {
            get { return _valorParcela; }
            set
            {
                if (decimal.Equals(_valorParcela, value))
                {
                    return;
                }

                _valorParcela = value;
                OnPropertyChanged(nameof(ÉBaixaTotal));
                OnPropertyChanged(nameof(ValorBaixa));
                OnPropertyChanged(nameof(ValorParcela));
            }
        }

        private decimal _valorTotalRecebidoDaParcela;
        public decimal ValorTotalRecebidoDaParcela
        {
            get { return _valorTotalRecebidoDaParcela; }
            set
            {
                if (decimal.Equals(_valorTotalRecebidoDaParcela, value))
                {
                    return;
                }

                _valorTotalRecebidoDaParcela = value;
                // The installment's received total feeds ValorTotalRecebido whenever the condition
                // is not ÀVista.
                OnPropertyChanged(nameof(ValorTotalRecebido));
                OnPropertyChanged(nameof(ValorBaixa));
                OnPropertyChanged(nameof(ValorTotalRecebidoDaParcela));
            }
        }

        private decimal _valorTotalDaVenda;
        public decimal ValorTotalDaVenda
        {
            get { return _valorTotalDaVenda; }
            set
            {
                if (decimal.Equals(_valorTotalDaVenda, value))
                {
                    return;
                }

                _valorTotalDaVenda = value;
                OnPropertyChanged(nameof(ValorTotalRecebido));
                OnPropertyChanged(nameof(ValorBaixa));
                OnPropertyChanged(nameof(ValorTotalDaVenda));
            }
        }

        public decimal ValorTotalRecebido
        {
            // When CondiçãoDePagamento is ÀVista, the whole sale total counts as received.
            // Otherwise only the amount recorded for this installment counts.
            get { return CondiçãoDePagamento == CondiçãoDePagamentoEnum.ÀVista ? ValorTotalDaVenda : ValorTotalRecebidoDaParcela; }
        }

        public void PreencherValorTotalRecebidoDaParcela(IList<VendaRecebido> recebidosDoBanco)
        {
            // Adds up ValorRecebido over the entries whose IdParcela equals this one's. An empty
            // list or no match gives 0. Assigning through the setter also notifies
            // ValorTotalRecebido and ValorBaixa.
            ValorTotalRecebidoDaParcela = recebidosDoBanco.Where(e => e.IdParcela == IdParcela).Sum(e => e.ValorRecebido);
        }

        private MvvmHelpers.ObservableRangeCollection<VendaParcela> _outrasParcelasComPagamentoTotal;
        public MvvmHelpers.ObservableRangeCollection<VendaParcela> OutrasParcelasComPagamentoTotal
        {
            get { return _outrasParcelasComPagamentoTotal; }
            set
            {
                if (Equals(_outrasParcelasComPagamentoTotal, value))
                {
                    return;
                }

                _outrasParcelasComPagamentoTotal = value;
                OnPropertyChanged(nameof(OutrasParcelasComPagamentoTotal));
            }
        }

        public bool ÉBaixaTotal
        {
            // True only when the installment is flagged as paid and this payment is below its
            // value. For example, flagged paid with 80 received of 100 gives true, and 100 of 100
            // gives false.
            get { return ParcelaEstáPaga && ValorRecebido < ValorParcela; }
        }

        private bool _parcelaEstáPaga;
        public bool ParcelaEstáPaga
        {
            get { return _parcelaEstáPaga; }
            set
            {
                if (_parcelaEstáPaga == value)
                {
                    return;
                }

                _parcelaEstáPaga = value;
                OnPropertyChanged(nameof(ÉBaixaTotal));
                OnPropertyChanged(nameof(ParcelaEstáPaga));
            }
        }

        public decimal ValorBaixa
        {
            get
            {
                // For example, an installment of 100 with 40 received gives 60. With ÀVista the
                // whole sale total is subtracted, so the result can be negative.
                return ValorParcela - ValorTotalRecebido;
            }
        }

        #endregion
    }
}
