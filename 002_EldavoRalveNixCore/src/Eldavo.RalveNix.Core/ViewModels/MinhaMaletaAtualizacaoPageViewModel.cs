/*
 * A Prism view model for an edit screen over a list of MinhaMaletaViewModel items. Initialize
 * takes the list passed under "ItemMaletaSelecionado", sorts it into MaletaProdutos and computes
 * piece, value and reference totals from it. The save command goes through the bound items,
 * removing zero-quantity products and writing new quantities through IMinhaMaletaRepositório. It
 * then appends one movement per item to the stored movement list and navigates back. Cancel only
 * navigates back.
 */
using Xamarin.Forms;
using MvvmHelpers;
using Prism.Navigation;
using Eldavo.RalveNix.Core.Repositórios;
using Eldavo.RalveNix.Core.Seguranca;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Eldavo.RalveNix.Core.Models;
using Eldavo.RalveNix.Core.Models.Enums;
using Xamarin.Essentials;
using Xamarin.Essentials.Interfaces;

namespace Eldavo.RalveNix.Core.ViewModels
{
    public class MinhaMaletaAtualizacaoPageViewModel : Prism.Mvvm.BindableBase, INavigatedAware, IInitialize
    {
        private readonly INavigationService _navigationService;

        private readonly IMinhaMaletaRepositório _minhaMaletaRepositório;

        private readonly IMinhaMaletaMovimentoRepositório _minhaMaletaMovimentoRepositório;

        private readonly IUserSession _userSession;

        private readonly IPreferences _preferências;

        /// <summary>
        /// Created once in the constructor and refilled in place, so views bound to it stay
        /// attached to the same instance.
        /// </summary>
        private ObservableRangeCollection<MinhaMaletaViewModel> _maletaProdutos;

        public ObservableRangeCollection<MinhaMaletaViewModel> MaletaProdutos
        {
            get => _maletaProdutos;

            set
            {
                if (Equals(_maletaProdutos, value)) return;

                _maletaProdutos = value;
                OnPropertyChanged(nameof(MaletaProdutos));
            }
        }


        private int _totalPeças;

        public int TotalPeças
        {
            get => _totalPeças;

            set
            {
                if (_totalPeças == value) return;
                _totalPeças = value;
                OnPropertyChanged(nameof(TotalPeças));
            }
        }


        private int _totalReferencias;

        public int TotalReferencias
        {
            get => _totalReferencias;

            set
            {
                if (_totalReferencias == value) return;
                _totalReferencias = value;
                OnPropertyChanged(nameof(TotalReferencias));
            }
        }


        private decimal _valorTotalMaleta;
        public decimal ValorTotalMaleta
        {
            get => _valorTotalMaleta;

            set
            {
                if (decimal.Equals(_valorTotalMaleta, value)) return;

                _valorTotalMaleta = value;
                OnPropertyChanged(nameof(ValorTotalMaleta));
            }
        }

        private ICommand _salvarAlteracoesCommand;

        public ICommand SalvarAlteracoesCommand
        {
            get => _salvarAlteracoesCommand;

            set
            {
                if (Equals(_salvarAlteracoesCommand, value)) return;

                _salvarAlteracoesCommand = value;
                OnPropertyChanged(nameof(SalvarAlteracoesCommand));
            }
        }

        public ICommand CancelarCommand { get; }

        public MinhaMaletaAtualizacaoPageViewModel(INavigationService navigationService, IMinhaMaletaRepositório minhaMaletaRepositório,
            IMinhaMaletaMovimentoRepositório minhaMaletaMovimentoRepositório, IUserSession userSession, IPreferences preferências)
        {
            _minhaMaletaRepositório = minhaMaletaRepositório;
            _navigationService = navigationService;

            MaletaProdutos = new ObservableRangeCollection<MinhaMaletaViewModel>();

            // Both commands wrap async tasks in a Command, so a command's work continues after
            // Execute returns.
            CancelarCommand = new Command(async () => { await NavegarParaTelaAnterior(); });

            SalvarAlteracoesCommand = new Command(async () => { await SalvarAlteracoesMaleta(); });

            _minhaMaletaMovimentoRepositório = minhaMaletaMovimentoRepositório;

            _userSession = userSession;

            _preferências = preferências;
        }

        /// <summary>
        /// The method awaits nothing and so runs synchronously despite async void. It clears first
        /// so a reused instance does not keep earlier items. The same received list feeds both the
        /// displayed items and the totals.
        /// </summary>
        public async void Initialize(INavigationParameters parameters)
        {
            MaletaProdutos.Clear();

            var itemMaletaSelecionado = parameters.GetValue<List<MinhaMaletaViewModel>>("ItemMaletaSelecionado");

            AtualizarMaletaEDisparaPropertyChanged(itemMaletaSelecionado);

            AtualizarTotaisDaMinhaMaleta(itemMaletaSelecionado);
        }


        public void OnNavigatedFrom(INavigationParameters parameters)
        {

        }

        public void OnNavigatedTo(INavigationParameters parameters)
        {

        }

        /// <summary>
        /// ReplaceRange swaps in a copy sorted by CódigoCompletoProduto. An empty input clears the
        /// collection instead.
        /// </summary>
        public void AtualizarMaletaEDisparaPropertyChanged(IEnumerable<MinhaMaletaViewModel> repositorio)
        {

            if (repositorio.Any())
            {
                MaletaProdutos.ReplaceRange(repositorio.OrderBy(x => x.CódigoCompletoProduto));
            }
            else
            {
                MaletaProdutos.Clear();
            }

            // The collection instance does not change here, so the MaletaProdutos setter would not
            // notify. This explicit notification makes bindings re-read the property.
            RaisePropertyChanged(nameof(MaletaProdutos));
        }

        /// <summary>
        /// Within this class it is called only from Initialize, so the totals reflect the
        /// quantities received, not later edits. Example: items with ProdutoId 1 (quantity 2,
        /// ValorTotal 10), ProdutoId 1 (1, 5) and ProdutoId 2 (3, 9) give TotalPeças 6,
        /// ValorTotalMaleta 24 and TotalReferencias 2, because grouping counts distinct ProdutoId
        /// values.
        /// </summary>
        public void AtualizarTotaisDaMinhaMaleta(IEnumerable<MinhaMaletaViewModel> repositorio)
        {
            TotalPeças = repositorio.Sum(x => x.Quantidade);

            ValorTotalMaleta = repositorio.Sum(x => x.ValorTotal);

            TotalReferencias = repositorio.GroupBy(x => x.ProdutoId).Count();

        }

        private async Task NavegarParaTelaAnterior()
        {
            await _navigationService.GoBackAsync();
        }

        /// <summary>
        /// With no items, nothing is written, no movement is recorded and the screen stays open.
        /// Stock updates run first, then the movement log, then navigation back.
        /// </summary>
        private async Task SalvarAlteracoesMaleta()
        {
            if (MaletaProdutos != null && MaletaProdutos.Count > 0)
            {
                foreach (var item in MaletaProdutos)
                {
                    // A quantity of zero removes the product by its full code. Any other value
                    // overwrites the stock with the edited quantity.
                    if (item.Quantidade == 0)
                    {
                        await _minhaMaletaRepositório.ExcluirProdutoDaMinhaMaleta(item.CódigoCompletoProduto);
                    }
                    else
                    {
                        await _minhaMaletaRepositório.AtualizarEstoqueNoProdutoDaMaleta(item.CódigoCompletoProduto,
                            item.Quantidade);
                    }
                }
                await SalvarMovimentoMaleta();
                await NavegarParaTelaAnterior();
            }
        }


        public async Task SalvarMovimentoMaleta()
        {
            // A null result from the repository starts a fresh list. The whole accumulated list,
            // old entries plus new, is passed back to SalvarMovimento.
            var lst = await _minhaMaletaMovimentoRepositório.ObterMovimentos() ?? new List<MinhaMaletaMovimento>();

            foreach (var item in MaletaProdutos)
            {
                // One entry is added per item, including items just removed for a zero quantity.
                // QuantidadeAnterior comes from QuantidadeLimite. The date is the local day
                // formatted as year-month-day, with no time part.
                lst.Add(new MinhaMaletaMovimento()
                {
                    CodigoProdutoCompleto = item.CódigoCompletoProduto,
                    QuantidadeAnterior = item.QuantidadeLimite,
                    QuantidadeNova = item.Quantidade,
                    TipoMovimento = MinhaMaletaTipoMovimentoEnum.AlterarEstoque,
                    DataMovimento = DateTime.Now.ToString("yyyy-MM-dd")
                });
            }

            await _minhaMaletaMovimentoRepositório.SalvarMovimento(lst);
        }
    }
}
