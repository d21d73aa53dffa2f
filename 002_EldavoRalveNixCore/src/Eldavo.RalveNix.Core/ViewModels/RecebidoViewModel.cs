/*
 * Bindable row for one payment received on a sale; each property raises change notifications
 * through SetProperty. ValorTotalRecebido is the only computed value. It keeps its default of zero
 * until PreencherValorTotalRecebidoDaParcela is called with the receipts loaded from the database.
 */
using Prism.Mvvm;
using Eldavo.RalveNix.Core.Models;
using Eldavo.RalveNix.Core.Models.Enums;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Eldavo.RalveNix.Core.ViewModels
{
    public class RecebidoViewModel : BindableBase
    {
        private Guid _id;
        private Guid? _idParcela;
        private Guid _idVenda;
        private DateTimeOffset _dataRecebido;
        private decimal _valorRecebido;
        private decimal _valorTotalRecebido;
        private FormaDePagamentoEnum _formaDePagamento;
        private bool _ativo;
        private string _nomeCliente;
        private int _númeroParcela;
        private int _totalParcelas;
        private int _posiçãoRecebido;

        public Guid Id { get => _id; set => SetProperty(ref _id, value); }

        public Guid? IdParcela { get => _idParcela; set => SetProperty(ref _idParcela, value); }

        public Guid IdVenda { get => _idVenda; set => SetProperty(ref _idVenda, value); }

        public DateTimeOffset DataRecebido { get => _dataRecebido; set => SetProperty(ref _dataRecebido, value); }

        public decimal ValorRecebido { get => _valorRecebido; set => SetProperty(ref _valorRecebido, value); }

        public FormaDePagamentoEnum FormaDePagamento { get => _formaDePagamento; set => SetProperty(ref _formaDePagamento, value); }

        public bool Ativo { get => _ativo; set => SetProperty(ref _ativo, value); }

        public string NomeCliente { get => _nomeCliente; set => SetProperty(ref _nomeCliente, value); }

        public int NúmeroParcela { get => _númeroParcela; set => SetProperty(ref _númeroParcela, value); }

        public int TotalParcelas { get => _totalParcelas; set => SetProperty(ref _totalParcelas, value); }

        public int PosiçãoRecebido { get => _posiçãoRecebido; set => SetProperty(ref _posiçãoRecebido, value); }

        /// <summary>
        /// The private setter keeps this total under the control of
        /// PreencherValorTotalRecebidoDaParcela.
        /// </summary>
        public decimal ValorTotalRecebido { get => _valorTotalRecebido; private set => SetProperty(ref _valorTotalRecebido, value); }

        public void PreencherValorTotalRecebidoDaParcela(IList<VendaRecebido> recebidosDoBanco)
        {
            // For an installment, this sums every receipt in the list with the same IdParcela;
            // this receipt counts only if it is in the list. For example, receipts of 30 and 20 on
            // one installment give 50, and an empty list gives 0. Without an installment, the
            // total is this receipt's own ValorRecebido.
            ValorTotalRecebido = IdParcela.HasValue
                ? recebidosDoBanco.Where(e => e.IdParcela == IdParcela).Sum(e => e.ValorRecebido)
                : ValorRecebido;
        }
    }
}
