/*
 * Shows the receivables in groups, rebuilding the groups each time the page is navigated to. Data
 * flows from the receivables repository to the sales for those receivables, then to
 * GeradorDeGruposRecebíveisViewModel, which builds the groups. The first load creates the bound
 * collection; later loads ask each existing group to refresh itself from the new grouping. After
 * loading, the user may be asked once to enable due-date notifications. Commands open a
 * receivable's payment details or the filter page.
 */
using MvvmHelpers;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using Eldavo.RalveNix.Core.Models;
using Eldavo.RalveNix.Core.Repositórios;
using Eldavo.RalveNix.Core.Services;
using Eldavo.RalveNix.Core.Utils;
using Eldavo.RalveNix.Core.Views;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Eldavo.RalveNix.Core.ViewModels
{
    public class ContasAReceberPageViewModel : BindableBase, INavigatedAware
    {
        private readonly IVendasRepositório _vendasRepositório;
        private readonly IRecebíveisRepositório _recebíveisRepositório;
        private readonly GeradorDeGruposRecebíveisViewModel _geradorDeGruposRecebíveisViewModel;
        private readonly INavigationService _navigationService;
        private readonly IPageDialogService _pageDialogService;
        private readonly NotificadorRecebíveis _notificadorRecebíveis;
        private ObservableRangeCollection<GrupoRecebíveisViewModel> _recebíveisAgrupados;
        public ObservableRangeCollection<GrupoRecebíveisViewModel> RecebíveisAgrupados
        {
            get => _recebíveisAgrupados;
            set
            {
                if (Equals(_recebíveisAgrupados, value))
                {
                    return;
                }

                _recebíveisAgrupados = value;
                RaisePropertyChanged(nameof(RecebíveisAgrupados));
            }
        }

        public Command<RecebívelViewModel> NavegarParaDadosRecebimentoCommand { get; }

        /// <summary>
        /// Starts at 1 and can be overridden by an AbaSelecionada navigation parameter.
        /// </summary>
        private int _abaSelecionada = 1;

        public int AbaSelecionada
        {
            get => _abaSelecionada;
            set
            {
                if (_abaSelecionada == value)
                {
                    return;
                }

                _abaSelecionada = value;
                RaisePropertyChanged(nameof(AbaSelecionada));
            }
        }

        public Command AbrirFiltroCommand { get; }

        public ContasAReceberPageViewModel(IVendasRepositório vendasRepositório, IRecebíveisRepositório recebíveisRepositório, GeradorDeGruposRecebíveisViewModel geradorDeGruposRecebíveisViewModel, INavigationService navigationService, IPageDialogService pageDialogService, NotificadorRecebíveis notificadorRecebíveis)
        {
            _vendasRepositório = vendasRepositório;
            _recebíveisRepositório = recebíveisRepositório;
            _geradorDeGruposRecebíveisViewModel = geradorDeGruposRecebíveisViewModel;
            _navigationService = navigationService;
            _pageDialogService = pageDialogService;
            _notificadorRecebíveis = notificadorRecebíveis;

            NavegarParaDadosRecebimentoCommand = new Command<RecebívelViewModel>(async (RecebívelViewModel recebível) => await NavegarParaDadosRecebimento(recebível));

            AbrirFiltroCommand = new Command(async () =>
            {
                await _navigationService.NavigateAsync(nameof(FiltroContasAReceberPage));
            });
        }

        private async Task NavegarParaDadosRecebimento(RecebívelViewModel recebível)
        {
            // A null selection does nothing; otherwise only the receivable's installment id is
            // passed to the details page.
            if (recebível != null)
            {
                await _navigationService.NavigateAsync("DadosRecebimentoPage", new NavigationParameters
                {
                    { "RecebívelSelecionado", recebível.IdParcela }
                });
            }
        }

        public void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        public async void OnNavigatedTo(INavigationParameters parameters)
        {
            // The tab changes only when the parameter is present; otherwise the current tab is
            // kept.
            if (parameters.ContainsKey("AbaSelecionada"))
            {
                AbaSelecionada = parameters.GetValue<int>("AbaSelecionada");
            }

            var recebíveis = await _recebíveisRepositório.ObterRecebíveis(true);

            var vendas = await _vendasRepositório.ObterVendasDosRecebíveis(recebíveis);

            var grupos = new ObservableRangeCollection<GrupoRecebíveisViewModel>(_geradorDeGruposRecebíveisViewModel.GerarGruposDeRecebíveis(vendas, recebíveis));

            // On later visits the existing group objects are kept and each refreshes itself from
            // the new grouping, so the collection's membership is not changed here. The explicit
            // notification makes bindings re-read the property.
            if (RecebíveisAgrupados == null)
            {
                RecebíveisAgrupados = new ObservableRangeCollection<GrupoRecebíveisViewModel>(grupos);
            }
            else
            {
                foreach (var recebível in RecebíveisAgrupados)
                {
                    recebível.AtualizarRecebíveis(grupos);
                }

                RaisePropertyChanged(nameof(RecebíveisAgrupados));
            }

            // Runs after loading because it checks whether any group holds a receivable.
            await TentarGerarNotificaçõesDeRecebíveis();
        }

        private async Task TentarGerarNotificaçõesDeRecebíveis()
        {
            // The prompt is skipped once it has been shown, and also while no group holds any
            // receivable. In that second case nothing is recorded, so the prompt can still appear
            // on a later visit.
            if (_notificadorRecebíveis.ConfirmaçãoJáFoiExibida)
            {
                return;
            }

            var exibirNotificações = RecebíveisAgrupados.SelectMany(x => x.Recebíveis).Any();

            if (!exibirNotificações)
            {
                return;
            }

            var operacaoConfirmada = await _pageDialogService.DisplayAlertAsync("Lembrete de recebimento", "Você pode receber notificações de contas próximas do vencimento para organizar seu dia.", "Sim", "Agora não");

            if (operacaoConfirmada)
            {
                await _notificadorRecebíveis.GerarNotificaçõesParaTodosRecebíveisPendentes();
            }
            
            // Recorded whether the user accepted or declined, so the question is not asked again.
            _notificadorRecebíveis.GravarExibiçãoDeConfirmação();
        }
    }
}
