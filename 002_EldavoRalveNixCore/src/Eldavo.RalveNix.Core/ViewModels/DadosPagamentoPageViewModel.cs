/*
 * Backs the payment-detail page. InitializeAsync reloads the selected receipt by id and maps it
 * into Recebido. For installment payments it also loads every receipt of that installment to fill
 * the installment total and build an ordered, numbered RecebidosParciais list. Arriving on the
 * page publishes HabilitarGestoMenuEvent with false, and leaving publishes true. The delete
 * command asks for confirmation, then either reactivates the installment's receivable or
 * inactivates the à vista sale, saves the receipts and their parent, calls
 * TriggerSincronizadoresVenda, and navigates back, reporting any failure to the logger and the
 * user.
 */
using AutoMapper;
using MvvmHelpers;
using Prism.Events;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using Prism.Logging;
using Quartz;
using Eldavo.RalveNix.Core.Infraestrutura;
using Eldavo.RalveNix.Core.Models;
using Eldavo.RalveNix.Core.PubSubEvents;
using Eldavo.RalveNix.Core.Repositórios;
using Eldavo.RalveNix.Core.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Eldavo.RalveNix.Core.ViewModels
{
    public class DadosPagamentoPageViewModel : BindableBase, IInitializeAsync, INavigatedAware
    {
        #region --- Campos ---

        private readonly IRecebidosRepositório _recebidosRepositório;
        private readonly IRecebíveisRepositório _recebíveisRepositório;
        private readonly IVendasRepositório _vendaRepositório;
        private readonly INavigationService _navigationService;
        private readonly IMapper _mapper;
        private readonly EldavoAppCenterLogger _logger;
        private readonly IScheduler _scheduler;
        private readonly IPageDialogService _pageDialogService;
        private readonly IEventAggregator _eventAggregator;
        private DetalhesPagamentoViewModel _recebido;
        private ObservableRangeCollection<RecebidoViewModel> _recebidosParciais;

        #endregion

        public DadosPagamentoPageViewModel(IRecebidosRepositório recebidosRepositório,
                                            IRecebíveisRepositório recebíveisRepositório,
                                            IVendasRepositório vendaRepositório,
                                            INavigationService navigationService,
                                            IMapper mapper,
                                            EldavoAppCenterLogger logger,
                                            IScheduler scheduler,
                                            IPageDialogService pageDialogService,
                                            IEventAggregator eventAggregator)
        {
            _logger = logger;
            _mapper = mapper;
            _navigationService = navigationService;
            _pageDialogService = pageDialogService;
            _recebidosRepositório = recebidosRepositório;
            _recebíveisRepositório = recebíveisRepositório;
            _vendaRepositório = vendaRepositório;
            _scheduler = scheduler;
            _eventAggregator = eventAggregator;

            // Reads Recebido when the command runs, so it sends the sale id of the record loaded
            // by InitializeAsync.
            AbrirDetalhesDaVendaCommand = new Command(async () =>
            {
                await _navigationService.NavigateAsync("DetalhesVendaPage", new NavigationParameters
                                                                                {
                                                                                    { "IdVendaSelecionada",  Recebido.IdVenda}
                                                                                });
            });

            ExcluirPagamentoCommand = new Command(async () =>
            {
                await ExcluirPagamento();
            });
        }

        #region --- Commands ---

        public ICommand AbrirDetalhesDaVendaCommand { get; }
        public ICommand ExcluirPagamentoCommand { get; }

        #endregion

        public virtual DetalhesPagamentoViewModel Recebido { get => _recebido; set => SetProperty(ref _recebido, value); }
        public ObservableRangeCollection<RecebidoViewModel> RecebidosParciais { get => _recebidosParciais; private set => SetProperty(ref _recebidosParciais, value); }

        #region --- Métodos ---

        public async Task InitializeAsync(INavigationParameters parameters)
        {
            // Without the selected-record parameter nothing is loaded, and Recebido and
            // RecebidosParciais stay null.
            if (parameters.ContainsKey("RecebidoSelecionado"))
            {
                // Only the Id of the passed view model is used; the full record is reloaded from
                // the repository.
                var recebido = (await _recebidosRepositório.ObterRecebido(parameters.GetValue<RecebidoViewModel>("RecebidoSelecionado").Id))!;

                var vendaRecebido = _mapper.Map<DetalhesPagamentoViewModel>(recebido);

                Recebido = vendaRecebido;

                // For an à vista payment no installment list is built, so RecebidosParciais keeps
                // its previous value, null on a fresh page.
                if (!recebido.ÉPagamentoÀVista())
                {
                    // The list is materialized once because it feeds both the installment-total
                    // calculation and the display list.
                    var recebidosDaParcela = (await _recebidosRepositório.ObterRecebidos(recebido.Parcela)).ToList();
                    vendaRecebido.PreencherValorTotalRecebidoDaParcela(recebidosDaParcela);
                    RecebidosParciais = PrepararRecebidosParciaisParaExibição(recebidosDaParcela);
                }
            }
        }

        public void OnNavigatedFrom(INavigationParameters parameters)
        {
            // Leaving the page re-enables the menu gesture that OnNavigatedTo disabled, so the two
            // handlers must stay paired.
            _eventAggregator.GetEvent<HabilitarGestoMenuEvent>().Publish(true);
        }

        public void OnNavigatedTo(INavigationParameters parameters)
        {
            _eventAggregator.GetEvent<HabilitarGestoMenuEvent>().Publish(false);
        }

        private ObservableRangeCollection<RecebidoViewModel> PrepararRecebidosParciaisParaExibição(List<VendaRecebido> recebidos)
        {
            var recebidosParciais = new ObservableRangeCollection<RecebidoViewModel>();

            // Sorted by calendar day, ignoring the time, then by value in ascending order. For
            // example, receipts of 50 and 30 on the same day appear as 30, then 50.
            var recebidosViewModel = _mapper.Map<List<RecebidoViewModel>>(recebidos.OrderBy(x => x.DataRecebido.Date).ThenBy(x => x.ValorRecebido));
            recebidosViewModel.ForEach(recebido =>
            {
                // Positions are 1-based and follow the sorted order, so three receipts get 1, 2
                // and 3.
                recebido.PosiçãoRecebido = recebidosViewModel.IndexOf(recebido) + 1;
            });

            // The collection is filled in one batch with ReplaceRange instead of adding items one
            // at a time.
            recebidosParciais.ReplaceRange(recebidosViewModel);

            return recebidosParciais;
        }

        private async Task ExcluirPagamento()
        {
            // The result is true only when the user chooses Excluir; Voltar leaves everything
            // unchanged.
            var confirmação = await _pageDialogService.DisplayAlertAsync("Excluir pagamento?",
                                                                         "Todos os dados serão excluídos e não poderão ser recuperados.",
                                                                         "Excluir",
                                                                         "Voltar");

            if (confirmação)
            {
                try
                {
                    // A record tied to an installment reactivates that receivable. A record
                    // without IdParcela is treated as an à vista sale, and the whole sale is
                    // inactivated.
                    if (Recebido.IdParcela != null)
                    {
                        await ReativarRecebívelPagoEmParcelas();
                    }
                    else
                    {
                        await InativarVendaFeitaÀVista();
                    }

                    // The sync trigger runs only after the local updates succeed, and before
                    // leaving the page. An exception from any step lands in the catch, where it is
                    // reported and an alert is shown instead of a normal return.
                    await _scheduler.TriggerSincronizadoresVenda();
                    await _navigationService.GoBackAsync();
                }
                catch (Exception ex)
                {
                    _logger.Report(ex);
                    await _pageDialogService.DisplayAlertAsync("Erro", "Um erro ocorreu e não foi possível excluir o pagamento.", "Ok");
                }

            }
        }

        private async Task ReativarRecebívelPagoEmParcelas()
        {
            // Called only when IdParcela is set, so reading Value does not throw here.
            var recebívelOriginal = await _recebíveisRepositório.ObterRecebível(Recebido.IdParcela.Value);
            recebívelOriginal.ReativarRecebível();
            // The receivable's receipts are saved first, then the receivable itself, both as they
            // stand after ReativarRecebível.
            await _recebidosRepositório.AtualizarRecebidos(recebívelOriginal.Recebidos);
            await _recebíveisRepositório.AtualizarRecebível(recebívelOriginal);
        }

        private async Task InativarVendaFeitaÀVista()
        {
            var venda = await _vendaRepositório.ObterVenda(Recebido.IdVenda);
            venda.Inativar();
            // Follows the same order for the sale: it is inactivated in memory, then its receipts
            // are saved and finally the sale itself.
            await _recebidosRepositório.AtualizarRecebidos(venda.Recebidos);
            await _vendaRepositório.AtualizarVenda(venda);
        }

        #endregion
    }
}
