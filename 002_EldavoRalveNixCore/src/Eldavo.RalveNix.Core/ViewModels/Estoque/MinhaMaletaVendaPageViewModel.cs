/*
 * Drives the simplified-sale screen for items picked from the user's case ("maleta"): it receives
 * the chosen items on navigation, lets the user change quantities or remove items, and keeps the
 * piece, reference and value totals in step. Each edit mutates an item in MaletaProdutos,
 * re-inserts the whole list so the view redraws, then recomputes the totals. Confirming the sale
 * builds a sale code from the installation number, fills and inserts VendaResumida, records one
 * case movement per item, lowers or removes case stock, and navigates back. These steps run in
 * that order, and each later step reads the same MaletaProdutos and totals.
 */
using MvvmHelpers;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using Eldavo.RalveNix.Core.Models;
using Eldavo.RalveNix.Core.Models.Enums;
using Eldavo.RalveNix.Core.Repositórios;
using Eldavo.RalveNix.Core.Resources;
using Eldavo.RalveNix.Core.Seguranca;
using Eldavo.RalveNix.Core.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Essentials.Interfaces;
using Xamarin.Forms;

namespace Eldavo.RalveNix.Core.ViewModels
{
    public class MinhaMaletaVendaPageViewModel : BindableBase, INavigatedAware, IInitialize
    {
        private readonly INavigationService _navigationService;
        private readonly IPreferences _preferências;
        private readonly IMinhaMaletaMovimentoRepositório _minhaMaletaMovimentoRepositório;
        /// <summary>
        /// Backing list of the items in the sale; its items are plain objects with no change
        /// notification, so quantity edits only show after the list is re-inserted.
        /// </summary>
        ObservableRangeCollection<MinhaMaletaViewModel> maletaProdutos;
        public ObservableRangeCollection<MinhaMaletaViewModel> MaletaProdutos
        {
            get => maletaProdutos;
            set
            {
                if (Equals(maletaProdutos, value))
                    return;

                maletaProdutos = value;
                OnPropertyChanged();
            }
        }
        int totalPeças;
        public int TotalPeças
        {
            get => totalPeças;
            set
            {
                if (totalPeças == value)
                    return;

                totalPeças = value;
                OnPropertyChanged();
            }
        }

        int totalReferencias;
        public int TotalReferencias
        {
            get => totalReferencias;
            set
            {
                if (totalReferencias == value)
                    return;

                totalReferencias = value;
                OnPropertyChanged();
            }
        }

        decimal valorTotalMaleta;
        public decimal ValorTotalMaleta
        {
            get => valorTotalMaleta;
            set
            {
                if (valorTotalMaleta == value)
                    return;

                valorTotalMaleta = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// A single Venda instance is created in the constructor and filled in place by
        /// PreencherVendaAsync before insertion.
        /// </summary>
        Venda vendaResumida;
        public Venda VendaResumida
        {
            get => vendaResumida;
            set
            {
                if (Equals(vendaResumida, value))
                    return;

                vendaResumida = value;
                OnPropertyChanged();
            }
        }

        private readonly IUserSession _userSession;
        private readonly IVendasRepositório _vendasRepositório;
        private readonly IInstalacaoService _instalacaoService;
        private readonly IMinhaMaletaRepositório _minhaMaletaRepositório;
        private readonly IPageDialogService _pageDialogService;

        public System.Windows.Input.ICommand DiminuirProdutoMaMaletaCommand { get; }
        public System.Windows.Input.ICommand AumentarProdutoNaMaletaCommand { get; }
        public System.Windows.Input.ICommand CancelarCommand { get; }
        ICommand salvarItensVendidosCommand;
        public ICommand SalvarItensVendidosCommand
        {
            get => salvarItensVendidosCommand;
            set
            {
                if (Equals(salvarItensVendidosCommand, value))
                    return;

                salvarItensVendidosCommand = value;
                OnPropertyChanged();
            }
        }
        ICommand excluirProdutoCommand;
        public ICommand ExcluirProdutoCommand
        {
            get => excluirProdutoCommand;
            set
            {
                if (Equals(excluirProdutoCommand, value))
                    return;

                excluirProdutoCommand = value;
                OnPropertyChanged();
            }
        }

        public MinhaMaletaVendaPageViewModel(
            INavigationService navigationService,
            IPreferences preferências,
            IMinhaMaletaMovimentoRepositório minhaMaletaMovimentoRepositório,
            IUserSession userSession,
            IVendasRepositório vendasRepositório,
            IInstalacaoService instalacaoService,
            IMinhaMaletaRepositório minhaMaletaRepositório,
            IPageDialogService pageDialogService)
        {
            _navigationService = navigationService;
            _preferências = preferências;
            _minhaMaletaMovimentoRepositório = minhaMaletaMovimentoRepositório;
            MaletaProdutos = new ObservableRangeCollection<MinhaMaletaViewModel>();

            // Each item command looks its target up again in MaletaProdutos by
            // CódigoCompletoProduto, so the argument only has to carry the matching code.
            DiminuirProdutoMaMaletaCommand = new Command<MinhaMaletaViewModel>(async (sub) => await DiminuirProduto(sub));
            AumentarProdutoNaMaletaCommand = new Command<MinhaMaletaViewModel>(async (sub) => await AumentarProduto(sub));
            CancelarCommand = new Command(async () => await NavegarParaTelaAnterior());
            SalvarItensVendidosCommand = new Command(async () => await CriarVendaSimplificada());
            ExcluirProdutoCommand = new Command<MinhaMaletaViewModel>(async (sub) => await ExcluirProduto(sub));
            _userSession = userSession;
            _vendasRepositório = vendasRepositório;
            VendaResumida = new Venda();
            _instalacaoService = instalacaoService;
            _minhaMaletaRepositório = minhaMaletaRepositório;
            _pageDialogService = pageDialogService;
        }
        /// <summary>
        /// Expects a List&lt;MinhaMaletaViewModel&gt; under "ItemMaletaSelecionado"; every item's
        /// Quantidade is reset to 1, so a sale starts at one piece per selected item whatever
        /// quantity it carried in.
        /// </summary>
        public async void Initialize(INavigationParameters parameters)
        {
            MaletaProdutos.Clear();
            var repositorio = parameters.GetValue<List<MinhaMaletaViewModel>>("ItemMaletaSelecionado");
            repositorio.ForEach(x => x.Quantidade = 1);
            // The list is published first and then the totals are computed from the same items.
            AtualizarMaletaEDisparaPropertyChanged(repositorio);
            AtualizarTotaisDaMinhaMaleta(repositorio);
        }

        public void OnNavigatedFrom(INavigationParameters parameters)
        {

        }

        public void OnNavigatedTo(INavigationParameters parameters)
        {

        }

        /// <summary>
        /// MinhaMaletaViewModel raises no change events, so replacing the whole range is how new
        /// quantities reach the view. Callers pass a ToList copy of MaletaProdutos so the items
        /// being re-added are not read from the collection being replaced. An empty input clears
        /// the list.
        /// </summary>
        public void AtualizarMaletaEDisparaPropertyChanged(IEnumerable<MinhaMaletaViewModel> repositorio)
        {
            if (repositorio.Any())
                MaletaProdutos.ReplaceRange(repositorio.ToList());
            else
                MaletaProdutos.Clear();

            RaisePropertyChanged(nameof(MaletaProdutos));
        }
        /// <summary>
        /// Totals are recomputed from scratch. For example, two items with the same ProdutoId but
        /// different complete codes, at quantities 1 and 2, give TotalPeças 3 and TotalReferencias
        /// 1. ValorTotalMaleta sums each item's ValorTotal, which is its quantity times its
        /// purchase price.
        /// </summary>
        public void AtualizarTotaisDaMinhaMaleta(IEnumerable<MinhaMaletaViewModel> repositorio)
        {
            TotalPeças = repositorio.Sum(x => x.Quantidade);
            ValorTotalMaleta = repositorio.Sum(x => x.ValorTotal);
            TotalReferencias = repositorio.GroupBy(x => x.ProdutoId).Count();
        }

        private async Task DiminuirProduto(MinhaMaletaViewModel sub)
        {
            // Does nothing at zero; DiminuirQuantidade also stops at zero, so a quantity never
            // goes negative and an item at zero stays in the list.
            if (sub.Quantidade > 0)
            {
                var produtoAtualizado = MaletaProdutos.FirstOrDefault(x => x.CódigoCompletoProduto == sub.CódigoCompletoProduto);
                produtoAtualizado.DiminuirQuantidade();
                produtoAtualizado.Selecionar(true);

                AtualizarMaletaEDisparaPropertyChanged(MaletaProdutos.ToList());
                AtualizarTotaisDaMinhaMaleta(MaletaProdutos);
            }
        }
        private async Task AumentarProduto(MinhaMaletaViewModel sub)
        {
            var produtoAtualizado = MaletaProdutos.FirstOrDefault(x => x.CódigoCompletoProduto == sub.CódigoCompletoProduto);
            produtoAtualizado.AumentarQuantidade();
            // Marks the item as selected on every increase or decrease.
            produtoAtualizado.Selecionar(true);

            // Increases have no upper bound here; QuantidadeLimite is only compared at save time,
            // in AtualizarEstoqueDaMinhaMaleta.
            AtualizarMaletaEDisparaPropertyChanged(MaletaProdutos.ToList());
            AtualizarTotaisDaMinhaMaleta(MaletaProdutos);
        }

        private async Task NavegarParaTelaAnterior()
        {
            await _navigationService.GoBackAsync();
        }

        private async Task ExcluirProduto(MinhaMaletaViewModel produto)
        {
            // Removes the first item whose complete code matches; the totals then drop that item's
            // pieces and value.
            var subProduto = MaletaProdutos.FirstOrDefault(x => x.CódigoCompletoProduto == produto.CódigoCompletoProduto);
            MaletaProdutos.Remove(subProduto);

            AtualizarMaletaEDisparaPropertyChanged(MaletaProdutos.ToList());
            AtualizarTotaisDaMinhaMaleta(MaletaProdutos);
        }

        private async Task CriarVendaSimplificada()
        {
            try
            {
                // With an empty list no sale is recorded; the user is told to pick products again
                // and is sent back.
                if (MaletaProdutos.Count > 0)
                {
                    int numeroInstalacao;

                    numeroInstalacao = await _instalacaoService.BuscarNumerodeInstalacao();
                    // An installation number of 0 stops the sale before anything is written.
                    if (numeroInstalacao == 0)
                    {
                        await _pageDialogService.DisplayAlertAsync(AppResources.Atenção, AppResources.AvisoCodigoVendaZerado ?? "", AppResources.Ok);
                        return;
                    }
                    var codigoVenda = await MontarNumeroDeVendaCompleto(numeroInstalacao);

                    // Order matters: the sale is filled and inserted first, then movements are
                    // saved, and only then is case stock lowered. The movement entries read each
                    // item's QuantidadeLimite, and that value reflects stock before this sale.
                    await PreencherVendaAsync(codigoVenda);
                    await _vendasRepositório.InserirVenda(VendaResumida);
                    await SalvarMovimentoMaleta(codigoVenda);
                    await AtualizarEstoqueDaMinhaMaleta();
                    // The same codigoVenda built from the installation number is shown to the
                    // user, stored on the sale and used as IdOrigem of the movements.
                    await _pageDialogService.DisplayAlertAsync(AppResources.Atenção, "Venda " + codigoVenda + ", " + AppResources.VendaSimplificadaRegitrada, AppResources.Ok);
                    await NavegarParaTelaAnterior();
                    return;
                }
                await _pageDialogService.DisplayAlertAsync(AppResources.Atenção, "Todos os produtos foram removidos da lista, selecione novos produtos para confirmar sua venda.", AppResources.Ok);
                await NavegarParaTelaAnterior();
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Compares each item's sale quantity with its QuantidadeLimite. If the sale uses up the
        /// stock, the product is deleted from the case; otherwise its stock is lowered by the
        /// quantity sold. For example, with a limit of 3, selling 3 deletes the product and selling
        /// 1 lowers it by 1.
        /// </summary>
        private async Task AtualizarEstoqueDaMinhaMaleta()
        {
            foreach (var produto in MaletaProdutos)
            {
                if (produto.QuantidadeDaVendaEsgotaOEstoque())
                {
                    await _minhaMaletaRepositório.ExcluirProdutoDaMinhaMaleta(produto.CódigoCompletoProduto);
                    continue;
                }
                await _minhaMaletaRepositório.DiminuirQuantidadeDoProdutoNoEstoqueDaMaleta(produto.CódigoCompletoProduto, produto.Quantidade);
            }
        }

        /// <summary>
        /// Loads the full stored movement list, treats null as empty, appends one "venda" entry per
        /// item and saves the whole list back. QuantidadeAnterior records the case stock and
        /// QuantidadeNova records the quantity sold; the date is local time as yyyy-MM-dd.
        /// </summary>
        private async Task SalvarMovimentoMaleta(string codigoVenda)
        {
            var movimentos = await _minhaMaletaMovimentoRepositório.ObterMovimentos();
            movimentos ??= new List<MinhaMaletaMovimento>();
            foreach (var produto in MaletaProdutos)
            {
                movimentos.Add(new MinhaMaletaMovimento
                {
                    CodigoProdutoCompleto = produto.CódigoCompletoProduto,
                    QuantidadeAnterior = produto.QuantidadeLimite,
                    QuantidadeNova = produto.Quantidade,
                    TipoMovimento = MinhaMaletaTipoMovimentoEnum.venda,
                    DataMovimento = DateTime.Now.ToString("yyyy-MM-dd"),
                    IdOrigem = codigoVenda
                });
            }
            await _minhaMaletaMovimentoRepositório.SalvarMovimento(movimentos);
        }

        /// <summary>
        /// Copies the page totals into the sale. QuantidadeProdutos is the number of list items,
        /// not the number of pieces, which is TotalPeças.
        /// </summary>
        private async Task PreencherVendaAsync(string codigoVenda)
        {
            VendaResumida.NomeCliente = "Venda Simplificada";
            VendaResumida.IdVenda = codigoVenda;
            VendaResumida.TipoVenda = TipoVendaEnum.VendaSimplificada;
            VendaResumida.ValorTotal = ValorTotalMaleta;
            VendaResumida.QuantidadeProdutos = MaletaProdutos.Count;
            List<VendaProduto> vendaProduto = new List<VendaProduto>();
            foreach (var produto in MaletaProdutos)
            {
                // The complete code is read by position: characters 0–5 are the product code, 6–7
                // the size and 8–9 the colour. For example, "1234560705" gives CódigoProduto
                // 123456, Tamanho 7 and CódigoCor 5. codigoAsInt here would be 12345605, but it
                // only feeds the next line, where it is used only for an empty code, as 0.
                int codigoAsInt = string.IsNullOrEmpty(produto.CódigoCompletoProduto) ? 0 : int.Parse(produto.CódigoCompletoProduto.Substring(0, 6) + produto.CódigoCompletoProduto.Substring(8, 2));
                int codigoProdutoSemSfx = string.IsNullOrEmpty(produto.CódigoCompletoProduto) ? codigoAsInt : int.Parse(produto.CódigoCompletoProduto.Substring(0, 6));
                vendaProduto.Add(new VendaProduto
                {
                    Quantidade = produto.Quantidade,
                    CódigoProduto = codigoProdutoSemSfx,
                    Tamanho = int.Parse(produto.CódigoCompletoProduto.Substring(6, 2)),
                    CódigoCor = int.Parse(produto.CódigoCompletoProduto.Substring(8, 2)),
                    TítuloProduto = produto.Produto.Título,
                    ValorProduto = produto.Produto.Preço
                });
            }
            VendaResumida.AdicionarProdutos(vendaProduto);
        }

        /// <summary>
        /// Pads the installation number to four digits and appends the repository's current sale
        /// number as text. For example, installation 42 and sale number 17 give "004217".
        /// </summary>
        private async Task<string> MontarNumeroDeVendaCompleto(int numeroInstalacao)
        {
            var numeroDeVendaAtual = await _vendasRepositório.ObterNumeroDeVenda();
            var numeroInstalacaoString = string.Format("{0:0000}", numeroInstalacao);

            var codigoVenda = numeroInstalacaoString + numeroDeVendaAtual;
            return codigoVenda;
        }
    }
}
