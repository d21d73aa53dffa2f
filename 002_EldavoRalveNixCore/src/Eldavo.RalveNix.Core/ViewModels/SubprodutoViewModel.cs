/*
 * Binds one subproduct for the cart. It keeps the subproduct's codes, size, stock and cart line
 * together and derives a numeric product id and an image address from the full product code. It
 * also keeps PermiteAdicionarItensCarrinho in step with the cart quantity compared against stock.
 * Setting Estoque or Carrinho, or changing the quantity through the two methods, re-evaluates that
 * flag. Setting Estoque also copies this subproduct's codes into the current cart line. The image
 * service is optional; without it ImagemPrincipal is empty.
 */
using Eldavo.RalveNix.Core.Infraestrutura;
using Xamarin.Forms;
using Prism.Mvvm;
using SkiaSharp;
using System;
using Xamarin.Essentials.Interfaces;
using Eldavo.RalveNix.Core.Utils;
using Prism.Logging;

namespace Eldavo.RalveNix.Core.ViewModels
{
    public class SubprodutoViewModel : BindableBase
    {
        private readonly IGeradorDeImagensDoProduto _geradorDeImagensDoProdutoService;

        private long _CódigoSubproduto;
        public long CódigoSubproduto
        {
            get
            {
                return _CódigoSubproduto;
            }
            set
            {
                if (_CódigoSubproduto == value)
                    return;

                _CódigoSubproduto = value;
                RaisePropertyChanged(nameof(SubprodutoViewModel.CódigoSubproduto));
            }
        }

        private string _CódigoCompletoProduto;
        public string CódigoCompletoProduto
        {
            get
            {
                return _CódigoCompletoProduto;
            }
            set
            {
                if (string.Equals(_CódigoCompletoProduto, value, StringComparison.Ordinal))
                    return;

                _CódigoCompletoProduto = value;
                // ProdutoId and ImagemPrincipal are computed from this code, so their changes are
                // raised here as well.
                RaisePropertyChanged(nameof(SubprodutoViewModel.ProdutoId));
                RaisePropertyChanged(nameof(SubprodutoViewModel.ImagemPrincipal));
                RaisePropertyChanged(nameof(SubprodutoViewModel.CódigoCompletoProduto));
            }
        }

        private string _Tamanho;
        public string Tamanho
        {
            get
            {
                return _Tamanho;
            }
            set
            {
                if (string.Equals(_Tamanho, value, StringComparison.Ordinal))
                    return;

                _Tamanho = value;
                RaisePropertyChanged(nameof(SubprodutoViewModel.Tamanho));
            }
        }

        /// <summary>
        /// Takes characters 0–5 and 8–9 of the full code and parses them as one number, skipping
        /// positions 6 and 7. Example: "1234567890" gives "123456" + "90" = 12345690. A null or
        /// empty code returns 0. A non-empty code shorter than 10 characters makes Substring throw.
        /// </summary>
        public long ProdutoId
        {
            get
            {
                if (string.IsNullOrEmpty(CódigoCompletoProduto))
                    return 0;

                return int.Parse(CódigoCompletoProduto?.Substring(0, 6) + CódigoCompletoProduto?.Substring(8, 2));
            }
        }

        public string ImagemPrincipal
        {
            get
            {
                // Asks the service for image "1" of the product id. A null service (parameterless
                // constructor) or a null address yields an empty string.
                return _geradorDeImagensDoProdutoService?.ObterEndereçoDaImagem(ProdutoId, "1", true) ?? "";
            }
        }

        private bool permiteAdicionarItensCarrinho;
        public bool PermiteAdicionarItensCarrinho
        {
            get
            {
                return permiteAdicionarItensCarrinho;
            }
            private set
            {
                if (permiteAdicionarItensCarrinho == value)
                    return;

                permiteAdicionarItensCarrinho = value;
                RaisePropertyChanged();
            }
        }

        private SubprodutoEstoqueViewModel estoque;
        public SubprodutoEstoqueViewModel Estoque
        {
            get => estoque;
            set
            {
                if (Equals(estoque, value))
                    return;

                estoque = value;
                RaisePropertyChanged();
                // Codes are copied into the cart only here, not when Carrinho is set, so a cart
                // line assigned later keeps its own codes until Estoque changes again.
                AtualizarPermiteAdicionarCarrinho();
                AtualizarCódigoSubProdutoCarrinho();
            }
        }

        private CarrinhoCompraItemViewModel carrinho;
        public CarrinhoCompraItemViewModel Carrinho
        {
            get => carrinho;
            set
            {
                if (Equals(carrinho, value))
                    return;

                carrinho = value;
                RaisePropertyChanged();
                AtualizarPermiteAdicionarCarrinho();
            }
        }

        /// <summary>
        /// Does nothing unless both objects are present, leaving the flag as it was. A null stock
        /// count makes the lifted comparison false, which disallows adding.
        /// </summary>
        private void AtualizarPermiteAdicionarCarrinho()
        {
            if(carrinho != null && estoque != null)
            {
                PermiteAdicionarItensCarrinho = Carrinho.Quantidade < Estoque.Estoque;
            }
        }

        private void AtualizarCódigoSubProdutoCarrinho()
        {
            if (carrinho != null)
            {
                Carrinho.CódigoSubproduto = CódigoSubproduto;
                Carrinho.CódigoCompletoProduto = CódigoCompletoProduto;
            }
        }

        public void AumentarQuantidadeCarrinho(decimal precoUnit, decimal? preçoPromoção, DateTime? dataTerminoPromocao)
        {
            // Carrinho and Estoque must be non-null, as both constructors make them. Quantity and
            // prices change only while the quantity is below stock; at the limit the line is left
            // untouched, and the flag is recomputed either way.
            if(Carrinho.Quantidade < Estoque.Estoque)
            {
                Carrinho.AumentarQuantidade();
                carrinho.PreçoUnitário = precoUnit;
                carrinho.PreçoPromoção = preçoPromoção;
                carrinho.DataTerminoPromocao = dataTerminoPromocao;
            }
            AtualizarPermiteAdicionarCarrinho();
        }

        /// <summary>
        /// quantidadeMinima is passed through to the cart line, and the flag is recomputed so
        /// adding can be enabled again after a decrease.
        /// </summary>
        public void DiminuirQuantidadeCarrinho(int quantidadeMinima = 0)
        {
            Carrinho.DiminuirQuantidade(quantidadeMinima);
            AtualizarPermiteAdicionarCarrinho();
        }

        public SubprodutoViewModel(IGeradorDeImagensDoProduto geradorDeImagensDoProdutoService)
        {
            // Estoque is set before Carrinho, so the code copy in its setter finds no cart yet.
            // The new stock object has a null count, so the flag is false even before it is set
            // explicitly.
            Estoque = new SubprodutoEstoqueViewModel();
            Carrinho = new CarrinhoCompraItemViewModel();
            PermiteAdicionarItensCarrinho = false;
            _geradorDeImagensDoProdutoService = geradorDeImagensDoProdutoService;
        }

        public SubprodutoViewModel()
        {
            Estoque = new SubprodutoEstoqueViewModel();
            Carrinho = new CarrinhoCompraItemViewModel();
            PermiteAdicionarItensCarrinho = false;
        }
    }
}
