/*
 * Represents one product line of a sale for binding: its title, codes, price, quantity and image
 * sequence, plus three derived values. TítuloCompleto joins the title and the description,
 * ValorTotal multiplies price by quantity, and ImagemPrincipal asks the injected image generator
 * for the address of the first image. Each setter returns early on an equal value. Otherwise it
 * raises notifications for the derived properties that read it and then for itself, so bindings to
 * the derived values refresh.
 */
using Prism.Ioc;
using Prism.Mvvm;
using Eldavo.RalveNix.Core.Utils;
using System;
using System.Linq;

namespace Eldavo.RalveNix.Core.ViewModels
{
    public class VendaProdutoViewModel : BindableBase
    {
        /// <summary>
        /// ImagemPrincipal reads this generator on every access.
        /// </summary>
        private readonly IGeradorDeImagensDoProduto _geradorDeImagensDoProdutoService;
        private string título;
        private int códigoProduto;
        private decimal preço;
        private int? códigoCor;
        private int? códigoCampanha;
        private bool catálogo;
        private int quantidade;
        private string corLetraSantoDescrição;
        private string imagensSequência;
        private int? tamanho;

        public VendaProdutoViewModel(IGeradorDeImagensDoProduto geradorDeImagensDoProdutoService)
        {
            _geradorDeImagensDoProdutoService = geradorDeImagensDoProdutoService;
        }

        public VendaProdutoViewModel()
        {
        }

        public string Título
        {
            get => título;
            set
            {
                // The comparison is ordinal, so "abc" and "ABC" count as different and the
                // assignment notifies.
                if (string.Equals(título, value, StringComparison.Ordinal)) return;

                título = value;
                // TítuloCompleto reads Título, so it is refreshed too.
                OnPropertyChanged(nameof(TítuloCompleto));
                OnPropertyChanged(nameof(Título));
            }
        }

        public int CódigoProduto
        {
            get => códigoProduto;
            set
            {
                if (códigoProduto == value) return;

                códigoProduto = value;
                // The product code is one of the inputs to the image address.
                OnPropertyChanged(nameof(ImagemPrincipal));
                OnPropertyChanged(nameof(CódigoProduto));
            }
        }

        public decimal Preço
        {
            get => preço;
            set
            {
                if (preço == value) return;

                preço = value;
                // ValorTotal depends on Preço, so a price change refreshes it.
                OnPropertyChanged(nameof(ValorTotal));
                OnPropertyChanged(nameof(Preço));
            }
        }

        public int? CódigoCor
        {
            get => códigoCor;
            set
            {
                // This is a lifted comparison on nullable ints: null equals null, but null differs
                // from 0.
                if (códigoCor == value) return;

                códigoCor = value;
                OnPropertyChanged(nameof(ImagemPrincipal));
                OnPropertyChanged(nameof(CódigoCor));
            }
        }

        public int? CódigoCampanha
        {
            get => códigoCampanha;
            set
            {
                if (códigoCampanha == value) return;

                códigoCampanha = value;
                OnPropertyChanged(nameof(ImagemPrincipal));
                OnPropertyChanged(nameof(CódigoCampanha));
            }
        }

        public bool Catálogo
        {
            get => catálogo;
            set
            {
                if (catálogo == value) return;

                catálogo = value;
                OnPropertyChanged(nameof(ImagemPrincipal));
                OnPropertyChanged(nameof(Catálogo));
            }
        }

        public int Quantidade
        {
            get => quantidade;
            set
            {
                if (quantidade == value) return;

                quantidade = value;
                // For example, Preço 12.50 with Quantidade 3 gives a ValorTotal of 37.50.
                OnPropertyChanged(nameof(ValorTotal));
                OnPropertyChanged(nameof(Quantidade));
            }
        }

        public string CorLetraSantoDescrição
        {
            get => corLetraSantoDescrição;
            set
            {
                if (string.Equals(corLetraSantoDescrição, value, StringComparison.Ordinal)) return;

                corLetraSantoDescrição = value;
                OnPropertyChanged(nameof(TítuloCompleto));
                OnPropertyChanged(nameof(CorLetraSantoDescrição));
            }
        }

        /// <summary>
        /// This concatenates a string, a char and a string, and a null part adds nothing. For
        /// example, Título "Terço" with a null description gives "Terço " with a trailing space.
        /// </summary>
        public string TítuloCompleto => Título + ' ' + CorLetraSantoDescrição;

        public decimal ValorTotal => Preço * Quantidade;

        public string ImagensSequência
        {
            get => imagensSequência;
            set
            {
                if (string.Equals(imagensSequência, value, StringComparison.Ordinal)) return;

                imagensSequência = value;
                OnPropertyChanged(nameof(ImagemPrincipal));
                OnPropertyChanged(nameof(ImagensSequência));
            }
        }

        public string ImagemPrincipal
        {
            get
            {
                // When the sequence is null, empty or whitespace, the address is requested with
                // "1" as the sequence value.
                if (string.IsNullOrWhiteSpace(ImagensSequência))
                {
                    return _geradorDeImagensDoProdutoService.ObterEndereçoDaImagem(
                        CódigoCampanha,
                        Catálogo,
                        CódigoProduto,
                        CódigoCor,
                        "1",
                        false);
                }

                // Only the text before the first comma is used, so "3,5,7" passes "3" and ",5"
                // passes an empty string.
                var imagensSequência = ImagensSequência.Split(',').FirstOrDefault();
                return _geradorDeImagensDoProdutoService.ObterEndereçoDaImagem(
                    CódigoCampanha,
                    Catálogo,
                    CódigoProduto,
                    CódigoCor,
                    imagensSequência,
                    false);
            }
        }

        public int? Tamanho
        {
            get => tamanho;
            set
            {
                if (tamanho == value) return;

                tamanho = value;
                // No derived property reads Tamanho, so only its own notification is raised.
                OnPropertyChanged(nameof(Tamanho));
            }
        }
    }
}
