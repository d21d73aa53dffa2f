/*
 * Represents one product line in a case: its full product code, subproduct code, size and
 * quantity. From the full code it derives a numeric product id and, when an image generator was
 * supplied, an image address. Setting the full code raises notifications for the id and the image
 * as well, because both are computed from it. Quantity changes go through setters that notify only
 * on real changes.
 */
using Prism.Mvvm;
using Eldavo.RalveNix.Core.Utils;
using System;

namespace Eldavo.RalveNix.Core.ViewModels
{
    public class ItensMaletaViewModel : BindableBase
    {
        private readonly IGeradorDeImagensDoProduto _geradorDeImagensDoProdutoService;
        private long _códigoSubproduto;
        private string _códigoCompletoProduto;
        private int _quantidade;
        private string _tamanho;

        public ItensMaletaViewModel(IGeradorDeImagensDoProduto geradorDeImagensDoProdutoService)
        {
            _geradorDeImagensDoProdutoService = geradorDeImagensDoProdutoService;
        }

        /// <summary>
        /// With this constructor the image generator stays null, so ImagemPrincipal returns "".
        /// </summary>
        public ItensMaletaViewModel()
        {
        }

        /// <summary>
        /// This constructor also leaves the image generator null, so ImagemPrincipal is "" for
        /// items built this way.
        /// </summary>
        public ItensMaletaViewModel(string codigoCompletoProduto, int quantidade)
        {
            CódigoCompletoProduto = codigoCompletoProduto;
            AtualizarQuantidade(quantidade);
        }

        public long CódigoSubproduto
        {
            get => _códigoSubproduto;
            set
            {
                if (_códigoSubproduto == value)
                {
                    return;
                }
                _códigoSubproduto = value;
                OnPropertyChanged(nameof(CódigoSubproduto));
            }
        }
        public string CódigoCompletoProduto
        {
            get => _códigoCompletoProduto;
            set
            {
                if (string.Equals(_códigoCompletoProduto, value, StringComparison.Ordinal))
                {
                    return;
                }
                _códigoCompletoProduto = value;
                // ProdutoId and ImagemPrincipal have no fields of their own and are recomputed
                // from the code, so their bindings are notified here too.
                OnPropertyChanged(nameof(ProdutoId));
                OnPropertyChanged(nameof(ImagemPrincipal));
                OnPropertyChanged(nameof(CódigoCompletoProduto));
            }
        }
        /// <summary>
        /// Joins characters 0–5 with characters 8–9 of the full code. For example, "1234567890"
        /// gives "123456" + "90" = 12345690. A null or empty code gives 0. A code shorter than 10
        /// characters makes Substring throw, and non-digits in those positions make int.Parse
        /// throw.
        /// </summary>
        public long ProdutoId => string.IsNullOrEmpty(CódigoCompletoProduto) ? 0 : int.Parse(CódigoCompletoProduto?.Substring(0, 6) + CódigoCompletoProduto?.Substring(8, 2));
        public string ImagemPrincipal
        {
            // Asks for image "1" of the derived product id. It returns "" when no generator was
            // injected or when the generator returns null.
            get => _geradorDeImagensDoProdutoService?.ObterEndereçoDaImagem(ProdutoId, "1", true) ?? "";
        }

        public int Quantidade
        {
            get => _quantidade;
            set
            {
                if (_quantidade == value)
                {
                    return;
                }
                _quantidade = value;
                OnPropertyChanged(nameof(Quantidade));
            }
        }
        /// <summary>
        /// Lowers the quantity by one only while it is above the minimum. For example, with the
        /// default minimum of 0, a quantity of 1 goes to 0 and then stays there.
        /// </summary>
        public void DiminuirQuantidade(int quantidadeMinima = 0)
        {
            if (Quantidade > quantidadeMinima)
            {
                Quantidade = Quantidade - 1;
            }
        }
        public void AumentarQuantidade()
        {
            Quantidade = Quantidade + 1;
        }

        public string Tamanho
        {
            get => _tamanho;
            set
            {
                if (string.Equals(_tamanho, value, StringComparison.Ordinal))
                {
                    return;
                }
                _tamanho = value;
                OnPropertyChanged(nameof(Tamanho));
            }
        }
        /// <summary>
        /// Adds the given amount in one step. A negative argument lowers the quantity, and there is
        /// no minimum check here.
        /// </summary>
        public void AumentarQuantidadeCarrinho(int quantidade)
        {
            Quantidade = Quantidade + quantidade;
        }
        /// <summary>
        /// Follows the same rule as DiminuirQuantidade: it subtracts 1 only while the quantity is
        /// above the minimum.
        /// </summary>
        public void DiminuirQuantidadeCarrinho(int quantidadeMinima = 0)
        {
            if (Quantidade > quantidadeMinima)
            {
                Quantidade = Quantidade - 1;
            }
        }

        /// <summary>
        /// Sets the quantity directly through the property, so a notification is raised only if the
        /// value changes.
        /// </summary>
        internal void AtualizarQuantidade(int quantidade)
        {
            Quantidade = quantidade;
        }
    }
}
