/*
 * Holds a customer's identity, contact and address data as bindable properties, each of which
 * raises a change notification only when the new value differs from the stored one. String
 * properties compare with ordinal rules, so a value that differs only in letter case still counts
 * as a change. Vendas holds the customer's sales and drives the computed PossuiVendas flag, while
 * Ativo starts as true for every new instance.
 */
using Prism.Mvvm;
using Eldavo.RalveNix.Core.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Eldavo.RalveNix.Core.ViewModels
{
    public class ClienteViewModel : BindableBase
    {
        private Guid _id;
        private string _nome;
        private string _cpf;
        /// <summary>
        /// The birthday is kept as raw text; no date parsing or format check happens in this class.
        /// </summary>
        private string _dataAniversário;
        private string _telefoneCelular;
        private string _telefoneResidencial;
        private string _email;
        private string _endereçoLogradouro;
        private string _endereçoNúmero;
        private string _endereçoComplemento;
        private string _endereçoBairro;
        private string _endereçoCidade;
        private string _endereçoEstado;
        private string _endereçoCEP;
        /// <summary>
        /// Left null until a collection is assigned; PossuiVendas treats null the same as an empty
        /// collection.
        /// </summary>
        private ICollection<Venda> _vendas;
        /// <summary>
        /// New instances start active until Ativo is set otherwise.
        /// </summary>
        private bool _ativo = true;

        public Guid Id
        {
            get => _id;
            set
            {
                // Guid equality guard: assigning the same id again raises no notification.
                if (_id == value)
                    return;

                _id = value;
                OnPropertyChanged();
            }
        }
        public string Nome
        {
            get => _nome;
            set
            {
                // Ordinal comparison: "ana" and "Ana" are different, so setting either over the
                // other raises PropertyChanged, while setting the same text again does not. Two
                // nulls compare equal, so clearing an already null field is silent.
                if (string.Equals(_nome, value, StringComparison.Ordinal))
                    return;

                _nome = value;
                OnPropertyChanged();
            }
        }
        public string Cpf
        {
            get => _cpf;
            set
            {
                // Stored exactly as given; this setter does no formatting or digit validation.
                if (string.Equals(_cpf, value, StringComparison.Ordinal))
                    return;

                _cpf = value;
                OnPropertyChanged();
            }
        }
        public string DataAniversário
        {
            get => _dataAniversário;
            set
            {
                if (string.Equals(_dataAniversário, value, StringComparison.Ordinal))
                    return;

                _dataAniversário = value;
                OnPropertyChanged();
            }
        }
        public string TelefoneCelular
        {
            get => _telefoneCelular;
            set
            {
                // Phone numbers are kept as plain strings with no normalization, so the same
                // number written with and without punctuation counts as a change.
                if (string.Equals(_telefoneCelular, value, StringComparison.Ordinal))
                    return;

                _telefoneCelular = value;
                OnPropertyChanged();
            }
        }
        public string TelefoneResidencial
        {
            get => _telefoneResidencial;
            set
            {
                if (string.Equals(_telefoneResidencial, value, StringComparison.Ordinal))
                    return;

                _telefoneResidencial = value;
                OnPropertyChanged();
            }
        }
        public string Email
        {
            get => _email;
            set
            {
                if (string.Equals(_email, value, StringComparison.Ordinal))
                    return;

                _email = value;
                OnPropertyChanged();
            }
        }
        public string EndereçoLogradouro
        {
            get => _endereçoLogradouro;
            set
            {
                if (string.Equals(_endereçoLogradouro, value, StringComparison.Ordinal))
                    return;

                _endereçoLogradouro = value;
                OnPropertyChanged();
            }
        }
        public string EndereçoNúmero
        {
            get => _endereçoNúmero;
            set
            {
                if (string.Equals(_endereçoNúmero, value, StringComparison.Ordinal))
                    return;

                _endereçoNúmero = value;
                OnPropertyChanged();
            }
        }
        public string EndereçoComplemento
        {
            get => _endereçoComplemento;
            set
            {
                if (string.Equals(_endereçoComplemento, value, StringComparison.Ordinal))
                    return;

                _endereçoComplemento = value;
                OnPropertyChanged();
            }
        }
        public string EndereçoBairro
        {
            get => _endereçoBairro;
            set
            {
                if (string.Equals(_endereçoBairro, value, StringComparison.Ordinal))
                    return;

                _endereçoBairro = value;
                OnPropertyChanged();
            }
        }
        public string EndereçoCidade
        {
            get => _endereçoCidade;
            set
            {
                if (string.Equals(_endereçoCidade, value, StringComparison.Ordinal))
                    return;

                _endereçoCidade = value;
                OnPropertyChanged();
            }
        }
        public string EndereçoEstado
        {
            get => _endereçoEstado;
            set
            {
                if (string.Equals(_endereçoEstado, value, StringComparison.Ordinal))
                    return;

                _endereçoEstado = value;
                OnPropertyChanged();
            }
        }
        public string EndereçoCEP
        {
            get => _endereçoCEP;
            set
            {
                // Like the other address parts, stored as given with only the ordinal change
                // check.
                if (string.Equals(_endereçoCEP, value, StringComparison.Ordinal))
                    return;

                _endereçoCEP = value;
                OnPropertyChanged();
            }
        }
        public ICollection<Venda> Vendas
        {
            get => _vendas;
            set
            {
                // Equals on collections is reference equality unless the collection type overrides
                // it, so adding or removing sales inside the same collection raises nothing here,
                // and PossuiVendas is re-notified only when a different collection is assigned.
                if (Equals(_vendas, value))
                    return;

                _vendas = value;
                // PossuiVendas has no backing field, so the Vendas setter raises it alongside its
                // own notification.
                OnPropertyChanged(nameof(PossuiVendas));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Null and empty collections both give false: the null produced by ?. is not true, so the
        /// pattern yields false.
        /// </summary>
        public bool PossuiVendas => Vendas?.Any() is true;

        public bool Ativo
        {
            get => _ativo;
            set
            {
                // Plain boolean guard: only a real switch between active and inactive raises a
                // notification.
                if (_ativo == value)
                    return;

                _ativo = value;
                OnPropertyChanged();
            }
        }
    }
}
