/*
 * Holds the header of one purchase as bindable properties for a Prism view, together with its list
 * of item view models. Every setter compares the new value with the stored one and returns early
 * when they are equal, so a change notification fires only on a real change. Clone makes a shallow
 * member-wise copy, so the copy and the source share the same Itens list and the same item
 * objects.
 */
namespace Eldavo.RalveNix.Core.ViewModels
{
    using System;
    using System.Collections.Generic;
    using Prism.Mvvm;
    using Eldavo.RalveNix.Core.Models;
    using Eldavo.RalveNix.Core.Services;

    /// <summary>
    /// ICloneable is met through MemberwiseClone, and callers receive an object that they must cast
    /// back to this type.
    /// </summary>
    public class CompraDetalheConsultoraViewModel : BindableBase, ICloneable
    {
        private string idOrigem;
        private string nomeDaEmpresa;
        private DateTime dataDaCompra;
        private string tipoDaCompra;
        private string formaDePagamento;
        private decimal valorTotal;
        private int totalItems;
        private string numeroNotaFiscal;
        private string keyNotaFiscal;
        /// <summary>
        /// The view is told only when a different list instance is assigned, not when rows are
        /// added to or removed from the current list in place.
        /// </summary>
        private List<CompraItemConsultoraViewModel> itens;
        private int idDistribuidor;

        public string IdOrigem
        {
            get
            {
                return this.idOrigem;
            }

            set
            {
                // The comparison is ordinal, so values that differ only in letter case count as a
                // change, and null replacing null counts as unchanged.
                if (string.Equals(this.idOrigem, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.idOrigem = value;
                this.OnPropertyChanged(nameof(this.IdOrigem));
            }
        }

        public string NomeDaEmpresa
        {
            get
            {
                return this.nomeDaEmpresa;
            }

            set
            {
                if (string.Equals(this.nomeDaEmpresa, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.nomeDaEmpresa = value;
                this.OnPropertyChanged(nameof(this.NomeDaEmpresa));
            }
        }

        public DateTime DataDaCompra
        {
            get
            {
                return this.dataDaCompra;
            }

            set
            {
                // DateTime.Equals compares ticks only, so a value with the same ticks but a
                // different Kind is treated as unchanged and raises no notification.
                if (DateTime.Equals(this.dataDaCompra, value))
                {
                    return;
                }

                this.dataDaCompra = value;
                this.OnPropertyChanged(nameof(this.DataDaCompra));
            }
        }

        public string TipoDaCompra
        {
            get
            {
                return this.tipoDaCompra;
            }

            set
            {
                if (string.Equals(this.tipoDaCompra, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.tipoDaCompra = value;
                this.OnPropertyChanged(nameof(this.TipoDaCompra));
            }
        }

        public string FormaDePagamento
        {
            get
            {
                return this.formaDePagamento;
            }

            set
            {
                if (string.Equals(this.formaDePagamento, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.formaDePagamento = value;
                this.OnPropertyChanged(nameof(this.FormaDePagamento));
            }
        }

        public decimal ValorTotal
        {
            get
            {
                return this.valorTotal;
            }

            set
            {
                // Decimal equality is by numeric value, so 10.0m replacing 10.00m counts as
                // unchanged even though the scale differs.
                if (decimal.Equals(this.valorTotal, value))
                {
                    return;
                }

                this.valorTotal = value;
                this.OnPropertyChanged(nameof(this.ValorTotal));
            }
        }

        public int TotalItems
        {
            get
            {
                return this.totalItems;
            }

            set
            {
                if (this.totalItems == value)
                {
                    return;
                }

                this.totalItems = value;
                this.OnPropertyChanged(nameof(this.TotalItems));
            }
        }

        public string NumeroNotaFiscal
        {
            get
            {
                return this.numeroNotaFiscal;
            }

            set
            {
                if (string.Equals(this.numeroNotaFiscal, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.numeroNotaFiscal = value;
                this.OnPropertyChanged(nameof(this.NumeroNotaFiscal));
            }
        }

        public string KeyNotaFiscal
        {
            get
            {
                return this.keyNotaFiscal;
            }

            set
            {
                if (string.Equals(this.keyNotaFiscal, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.keyNotaFiscal = value;
                this.OnPropertyChanged(nameof(this.KeyNotaFiscal));
            }
        }

        public List<CompraItemConsultoraViewModel> Itens
        {
            get
            {
                return this.itens;
            }

            set
            {
                // List<T> does not override Equals, so this is a reference check: assigning back
                // the same list instance after editing its contents raises nothing.
                if (object.Equals(this.itens, value))
                {
                    return;
                }

                this.itens = value;
                this.OnPropertyChanged(nameof(this.Itens));
            }
        }

        public int IdDistribuidor
        {
            get
            {
                return this.idDistribuidor;
            }

            set
            {
                if (this.idDistribuidor == value)
                {
                    return;
                }

                this.idDistribuidor = value;
                this.OnPropertyChanged(nameof(this.IdDistribuidor));
            }
        }

        /// <summary>
        /// MemberwiseClone copies field values, so the strings, numbers and date are independent,
        /// but Itens points at the same list, and editing an item through the copy changes it in
        /// the source too.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }
}
