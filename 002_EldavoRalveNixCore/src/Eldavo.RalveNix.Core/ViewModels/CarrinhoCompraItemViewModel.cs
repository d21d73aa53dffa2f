/*
 * One shopping-cart line that raises change notifications. Each stored value goes through Prism's
 * SetProperty, whose callback runs only when the value actually changes. That callback also raises
 * the derived properties that depend on it: ProdutoId for the product code, PrecoTotal for the
 * quantity, and the promotion flags plus total for the prices and the end date.
 */
using Prism.Mvvm;
using System;

namespace Eldavo.RalveNix.Core.ViewModels
{
    public class CarrinhoCompraItemViewModel : BindableBase
    {
        private long _códigoSubproduto;
        private string _códigoCompletoProduto;
        private int _quantidade;
        private decimal _preçoUnitário;
        private decimal? _preçoPromoção;
        private DateTime? _dataTerminoPromocao;

        public long CódigoSubproduto { get => _códigoSubproduto; set => SetProperty(ref _códigoSubproduto, value); }

        public string CódigoCompletoProduto
        {
            get => _códigoCompletoProduto;
            set => SetProperty(ref _códigoCompletoProduto, value, () => RaisePropertyChanged(nameof(ProdutoId)));
        }

        public int Quantidade
        {
            get => _quantidade;
            set => SetProperty(ref _quantidade, value, () => RaisePropertyChanged(nameof(PrecoTotal)));
        }

        public decimal PreçoUnitário
        {
            get => _preçoUnitário;
            set => SetProperty(ref _preçoUnitário, value, AtualizarPreços);
        }

        public decimal? PreçoPromoção
        {
            get => _preçoPromoção;
            set => SetProperty(ref _preçoPromoção, value, AtualizarPreços);
        }

        public DateTime? DataTerminoPromocao
        {
            get => _dataTerminoPromocao;
            set => SetProperty(ref _dataTerminoPromocao, value, AtualizarPreços);
        }

        public long ProdutoId
        {
            get
            {
                if (string.IsNullOrEmpty(CódigoCompletoProduto))
                    return 0;

                // Takes characters 0–5 and 8–9 of the full code and parses them as an int.
                // "123456XX78" gives "12345678", that is 12345678. A code shorter than 10
                // characters throws ArgumentOutOfRangeException, and non-digits throw
                // FormatException.
                return int.Parse(CódigoCompletoProduto.Substring(0, 6) + CódigoCompletoProduto.Substring(8, 2));
            }
        }

        /// <summary>
        /// A promotion needs both a promotional price and an end date later than the current local
        /// time, checked at each read.
        /// </summary>
        public bool ÉPromoção => PreçoPromoção.HasValue && DataTerminoPromocao.HasValue && DataTerminoPromocao > DateTime.Now;

        public bool NãoÉPromoção => !ÉPromoção;

        /// <summary>
        /// With Quantidade 3, PreçoUnitário 10 and PreçoPromoção 8, the total is 24 while the
        /// promotion is running and 30 once its end date has passed.
        /// </summary>
        public decimal PrecoTotal => Quantidade * (ÉPromoção ? PreçoPromoção.Value : PreçoUnitário);

        public void AumentarQuantidade()
        {
            Quantidade = Quantidade + 1;
        }

        public void DiminuirQuantidade(int quantidadeMinima = 0)
        {
            // The quantity never drops below quantidadeMinima. With minimum 1 and quantity 1 the
            // call leaves it at 1.
            if (Quantidade > quantidadeMinima)
            {
                Quantidade = Quantidade - 1;
            }
        }

        /// <summary>
        /// Formats as subproduct code, a hyphen and the quantity, so 4567 with quantity 2 gives
        /// "4567-2".
        /// </summary>
        public string ItemVtex()
            => $"{CódigoSubproduto}-{Quantidade}";

        private void AtualizarPreços()
        {
            RaisePropertyChanged(nameof(ÉPromoção));
            RaisePropertyChanged(nameof(NãoÉPromoção));
            RaisePropertyChanged(nameof(PrecoTotal));
        }
    }
}
