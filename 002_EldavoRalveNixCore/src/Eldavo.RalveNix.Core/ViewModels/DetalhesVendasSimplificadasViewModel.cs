using AutoMapper;
using MvvmHelpers;
using Prism.Events;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using Quartz;
using Eldavo.RalveNix.Core.Factories.Opções;
using Eldavo.RalveNix.Core.Models;
using Eldavo.RalveNix.Core.Models.Enums;
using Eldavo.RalveNix.Core.PubSubEvents;
using Eldavo.RalveNix.Core.RecursosAparelho;
using Eldavo.RalveNix.Core.Repositórios;
using Eldavo.RalveNix.Core.Resources;
using Eldavo.RalveNix.Core.Services;
using Eldavo.RalveNix.Core.Utils;
using Eldavo.RalveNix.Core.ViewModels.Filtros;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Essentials.Interfaces;
using Xamarin.Forms;

namespace Eldavo.RalveNix.Core.ViewModels
{
    public class DetalhesVendasSimplificadasViewModel : BindableBase, IInitializeAsync, INavigatedAware
    {
        private readonly IVendasRepositório _vendasRepositório;
        private readonly IPageDialogService _pageDialogService;
        private readonly INavigationService _navigationService;
        private readonly IScheduler _scheduler;
        private readonly IRecebidosRepositório _recebidosRepositório;
        private readonly IRecebíveisRepositório _recebíveisRepositório;
        private readonly IMapper _mapper;
        private readonly IShare _share;
        private readonly ILinkDePagamentoService _linkDePagamentoService;
        private readonly IVendaComLinkPagamentoMuxiRepositório _vendaLinkDePagamentoRepositório;
        private readonly IEventAggregator _eventAggregator;
        private readonly IConnectivity _connectivity;
        private readonly ICarrinhoRepositório _carrinhoRepositório;
        private readonly IControladorSeleçãoÚnicaFactory _controladorSeleçãoÚnicaFactory;
        private readonly CompartilhadorVenda _compartilhadorVenda;
        private string _textoToast;
        private Venda _venda;
        private ObservableRangeCollection<DetalhesParcelaViewModel> _detalhesParcelas;
        private bool _exibirCompartilhamentoDeLinkPagamento;
        private CarrinhoViewModel _carrinho;
        private ControladorSeleçãoÚnica _controladorFormaPagamento;
        private ControladorSeleçãoÚnica _controladorCondiçãoPagamento;
        private ControladorSeleçãoÚnica _controladorParcelasPagamento;
        private bool _habilitarEdicaoVenda;

        public Command CancelarVendaCommand { get; }
        public Command<byte[]> ExportarVendaCommand { get; }
        public ICommand ExibirDetalhesParcelaCommand { get; }
        public ICommand CompartilharLinkDePagamentoCommand { get; }
        public ICommand NavegarParaPrecoFinalPageCommand { get; }

        public string TextoToast
        {
            get { return _textoToast; }
            private set
            {
                if (string.Equals(_textoToast, value, StringComparison.Ordinal))
                {
                    return;
                }

                _textoToast = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(TextoToast)));
            }
        }

        public Venda Venda
        {
            get { return _venda; }
            set
            {
                if (Equals(_venda, value))
                {
                    return;
                }

                _venda = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Venda)));
            }
        }

        public ObservableRangeCollection<DetalhesParcelaViewModel> DetalhesParcelas
        {
            get { return _detalhesParcelas; }
            private set
            {
                if (Equals(_detalhesParcelas, value))
                {
                    return;
                }

                _detalhesParcelas = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(DetalhesParcelas)));
            }
        }

        public bool ExibirCompartilhamentoDeLinkPagamento
        {
            get { return _exibirCompartilhamentoDeLinkPagamento; }
            set
            {
                if (_exibirCompartilhamentoDeLinkPagamento == value)
                {
                    return;
                }

                _exibirCompartilhamentoDeLinkPagamento = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ExibirCompartilhamentoDeLinkPagamento)));
            }
        }


        public CarrinhoViewModel Carrinho
        {
            get { return _carrinho; }
            set
            {
                if (Equals(_carrinho, value))
                {
                    return;
                }

                _carrinho = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Carrinho)));
            }
        }

        public ControladorSeleçãoÚnica ControladorFormaPagamento
        {
            get { return _controladorFormaPagamento; }
            set
            {
                if (Equals(_controladorFormaPagamento, value))
                {
                    return;
                }

                _controladorFormaPagamento = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ControladorFormaPagamento)));
            }
        }

        public ControladorSeleçãoÚnica ControladorCondiçãoPagamento
        {
            get { return _controladorCondiçãoPagamento; }
            set
            {
                if (Equals(_controladorCondiçãoPagamento, value))
                {
                    return;
                }

                _controladorCondiçãoPagamento = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ControladorCondiçãoPagamento)));
            }
        }

        public ControladorSeleçãoÚnica ControladorParcelasPagamento
        {
            get { return _controladorParcelasPagamento; }
            set
            {
                if (Equals(_controladorParcelasPagamento, value))
                {
                    return;
                }

                _controladorParcelasPagamento = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ControladorParcelasPagamento)));
            }
        }

        public bool HabilitarEdicaoVenda
        {
            get { return _habilitarEdicaoVenda; }
            set
            {
                if (_habilitarEdicaoVenda == value)
                {
                    return;
                }

                _habilitarEdicaoVenda = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(HabilitarEdicaoVenda)));
            }
        }

        public DetalhesVendasSimplificadasViewModel(
            IVendasRepositório vendasRepositório,
            IPageDialogService pageDialogService,
            INavigationService navigationService,
            IScheduler scheduler,
            IRecebidosRepositório recebidosRepositório,
            IRecebíveisRepositório recebíveisRepositório,
            IMapper mapper,
            IShare share,
            ILinkDePagamentoService linkDePagamentoService,
            IVendaComLinkPagamentoMuxiRepositório vendaLinkDePagamentoRepositório,
            IEventAggregator eventAggregator,
            IConnectivity connectivity,
            CompartilhadorVenda compartilhadorVenda,
            IControladorSeleçãoÚnicaFactory controladorSeleçãoÚnicaFactory, 
            ICarrinhoRepositório carrinhoRepositório)
        {
            _vendasRepositório = vendasRepositório;
            _pageDialogService = pageDialogService;
            _navigationService = navigationService;
            _scheduler = scheduler;
            _compartilhadorVenda = compartilhadorVenda;
            _recebidosRepositório = recebidosRepositório;
            _recebíveisRepositório = recebíveisRepositório;
            _mapper = mapper;
            _share = share;
            _vendaLinkDePagamentoRepositório = vendaLinkDePagamentoRepositório;
            _linkDePagamentoService = linkDePagamentoService;
            _eventAggregator = eventAggregator;
            _connectivity = connectivity;
            _carrinhoRepositório = carrinhoRepositório;
            _controladorSeleçãoÚnicaFactory = controladorSeleçãoÚnicaFactory;
            NavegarParaPrecoFinalPageCommand = new Command(async () => await NavegarParaDescontoAcrescimoPage());
            CancelarVendaCommand = new Command(async () => await CancelarVenda());
            ExibirDetalhesParcelaCommand = new Command<DetalhesParcelaViewModel>(async selecionado =>
                await ExibirDetalhesParcela(selecionado));
            ExportarVendaCommand = new Command<byte[]>(async img => await ExportarVenda(img));
            CompartilharLinkDePagamentoCommand = new Command(async () => await CompartilharLinkDePagamento());
            DetalhesParcelas = new ObservableRangeCollection<DetalhesParcelaViewModel>();
        }

        public async Task InitializeAsync(INavigationParameters parameters)
        {
            if (parameters.ContainsKey("IdVendaSelecionada"))
            {
                Venda = await _vendasRepositório.ObterVenda(parameters.GetValue<Guid>("IdVendaSelecionada"));
            }
            else if (parameters.ContainsKey("CodigoVendaSelecionada"))
            {
                Venda = await _vendasRepositório.ObterVendaPeloCodigoVenda(parameters.GetValue<string>("CodigoVendaSelecionada"));
            }
            
            List<DetalhesParcelaViewModel> listaDetalhesDasParcelas = new List<DetalhesParcelaViewModel>();

            Venda.Parcelas.ForEach(parcela =>
            {
                listaDetalhesDasParcelas.Add(new DetalhesParcelaViewModel(parcela, Venda.DataCancelamento.HasValue));
            });

            DetalhesParcelas.AddRange(listaDetalhesDasParcelas.OrderBy(x => x.NúmeroParcela), System.Collections.Specialized.NotifyCollectionChangedAction.Add);

            HabilitarEdicaoVenda = Venda.DataVenda > DateTime.Now.AddYears(-1);
        }

        public void OnNavigatedFrom(INavigationParameters parameters)
        {
            _eventAggregator.GetEvent<HabilitarGestoMenuEvent>().Publish(true);
        }

        public async void OnNavigatedTo(INavigationParameters parameters)
        {
            _eventAggregator.GetEvent<HabilitarGestoMenuEvent>().Publish(false);
            Venda = await _vendasRepositório.ObterVenda(Venda.Id);

            List<DetalhesParcelaViewModel> listaDetalhesDasParcelas = new List<DetalhesParcelaViewModel>();

            Venda.Parcelas.ForEach(parcela =>
            {
                listaDetalhesDasParcelas.Add(new DetalhesParcelaViewModel(parcela, Venda.DataCancelamento.HasValue));
            });
            DetalhesParcelas.ReplaceRange(listaDetalhesDasParcelas.OrderBy(x => x.NúmeroParcela));

            ExibirCompartilhamentoDeLinkPagamento = await _linkDePagamentoService.UsuárioPodeVisualizarLinkDePagamentoDaVenda(Venda.Id);
        }

        private async Task ExportarVenda(byte[] imgBytes)
        {
            await _compartilhadorVenda.CompartilharDetalhesDaVenda(Venda, imgBytes);
        }

        private async Task CancelarVenda()
        {
            if (Venda.PossuiRecebíveisAtivosComValorParcial())
            {
                await ConfirmarCancelamento("Valores recebidos vão ser salvos e o resto excluído, e não poderão ser recuperados.");
                return;
            }

            if (Venda.PossuiRecebíveisAtivosComValorTotalOuMaior())
            {
                await ConfirmarCancelamento("Valores em aberto vão ser excluídos e não poderão ser recuperados.");
                return;
            }
            
            await ConfirmarCancelamento("Valores recebidos vão ser salvos. O cancelamento não poderá ser desfeito.");
        }

        private async Task ConfirmarCancelamento(string mensagem)
        {
            var confirmar = await _pageDialogService.DisplayAlertAsync("Confirmar cancelamento?", mensagem ?? "",
                "Confirmar", "Voltar");

            if (confirmar)
            {
                await _vendasRepositório.CancelarVenda(Venda.Id);
                await _scheduler.TriggerSincronizadoresVenda();
                await _navigationService.NavigateAsync("/RootPage/NavigationPage/ListaVendasPage");
            }
        }

        private async Task ExibirDetalhesParcela(DetalhesParcelaViewModel parcelaSelecionada)
        {
            if (parcelaSelecionada.PertenceÀVendaCancelada)
            {
                return;
            }

            var parcela = Venda.Parcelas.FirstOrDefault(x => x.NúmeroParcela == parcelaSelecionada.NúmeroParcela);

            if (parcela.EstáPaga)
            {
                await NavegarParaPagamentoPage(parcela);
                return;
            }

            await NavegarParaDadosRecebimentoPage(parcela.Id);
        }

        private async Task NavegarParaPagamentoPage(VendaParcela parcela)
        {
            var recebidos = await _recebidosRepositório.ObterRecebidos(parcela, null);
            var recebido = recebidos.FirstOrDefault();

            var recebidoVm = _mapper.Map<RecebidoViewModel>(recebido);

            await _navigationService.NavigateAsync("DadosPagamentoPage", new NavigationParameters
            {
                {"RecebidoSelecionado", recebidoVm}
            });
        }

        private async Task NavegarParaDadosRecebimentoPage(Guid idRecebível)
        {
            await _navigationService.NavigateAsync("DadosRecebimentoPage", new NavigationParameters
            {
                {"RecebívelSelecionado", idRecebível}
            });
        }

        private async Task CompartilharLinkDePagamento()
        {
            var retorno = await _vendaLinkDePagamentoRepositório.Obter(Venda);

            if (retorno != null && !retorno.LinkDePagamentoExpirado())
            {
                await AbrirJanelaDeCompartilhamento(retorno.LinkDePagamento);
                return;
            }

            if (_connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                TextoToast = AppResources.VocePrecisaDeInternetLinkPagamento;
                _eventAggregator.GetEvent<ExibirToastEvent>().Publish();

                return;
            }

            await TentarObterLinkDePagamentoNoParceiro();
        }

        private async Task TentarObterLinkDePagamentoNoParceiro()
        {
            var retorno = await _linkDePagamentoService.ObterLinkDePagamentoNoParceiroExterno(Venda);

            var linkDePagamento = retorno?.LinkDePagamento;

            if (string.IsNullOrEmpty(linkDePagamento))
            {
                TextoToast = AppResources.OcorreuUmErroTenteNovamente;
                _eventAggregator.GetEvent<ExibirToastEvent>().Publish();
                return;
            }

            await AbrirJanelaDeCompartilhamento(linkDePagamento);
        }

        private async Task AbrirJanelaDeCompartilhamento(string urlDePagamento)
        {
            await _share.RequestAsync(new ShareTextRequest
            {
                Text = $"{AppResources.SegueOLinkDePagamentoDaSuaCompra}: \n{urlDePagamento}",
                Title = AppResources.CompartilharLinkDePagamento
            });
        }

        private async Task NavegarParaDescontoAcrescimoPage()
        {
            ControladorFormaPagamento = _controladorSeleçãoÚnicaFactory.CriarControlador(TipoControladorSeleçãoÚnicaEnum.FormaPagamento);
            ControladorCondiçãoPagamento = _controladorSeleçãoÚnicaFactory.CriarControlador(TipoControladorSeleçãoÚnicaEnum.CondiçãoPagamento);
            ControladorParcelasPagamento = _controladorSeleçãoÚnicaFactory.CriarControladorDeParcelamento(Venda.ValorTotal);

            var produtos = _mapper.Map<List<VendaProdutoViewModel>>(Venda.Produtos);
            Carrinho = new CarrinhoViewModel();
            Carrinho.Produtos = new ObservableRangeCollection<VendaProdutoViewModel>();
            Carrinho.Produtos.AddRange(produtos.ToList(), System.Collections.Specialized.NotifyCollectionChangedAction.Add);
            Carrinho.IdCliente = Venda.IdCliente;
            Carrinho.NomeCliente = Venda.NomeCliente;
            Carrinho.Parcelas = _mapper.Map<List<ParcelamentoViewModel>>(Venda.Parcelas);
            Carrinho.ValorAcréscimo = Venda.ValorAcréscimo;
            Carrinho.ValorDescontoEmPorcentagem = Venda.PercentualDesconto;
            Carrinho.ValorDescontoEmReais = Venda.ValorDesconto ;

            if (Venda.CondiçãoDePagamento != CondiçãoDePagamentoEnum.Inválida)
            {
                ControladorCondiçãoPagamento.SelecionarOpção(Venda.CondiçãoDePagamento);
                Carrinho.CondiçãoDePagamentoSelecionada = ControladorCondiçãoPagamento.ItemSelecionado as OpçãoSeleçãoÚnica<CondiçãoDePagamentoEnum>;
            }

            if (Venda.FormaDePagamento != FormaDePagamentoEnum.Inválida)
            {
                ControladorFormaPagamento.SelecionarOpção(Venda.FormaDePagamento);
                Carrinho.FormaDePagamentoSelecionada = ControladorFormaPagamento.ItemSelecionado as OpçãoSeleçãoÚnica<FormaDePagamentoEnum>;
            }

            ControladorParcelasPagamento.SelecionarOpção(Venda.Parcelas.Count);
            Carrinho.QuantidadeDeParcelasSelecionada = ControladorParcelasPagamento.ItemSelecionado as OpçãoSeleçãoÚnica<int>;

            _carrinhoRepositório.SalvarCarrinho(Carrinho);
            
            await _navigationService.NavigateAsync("PrecoFinalPage", new NavigationParameters
            {
                {"Carrinho", Carrinho},
                {"VendaEdicao", Venda}
            });
        }
    }
}
