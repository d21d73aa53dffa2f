/*
 * A bindable Prism view model for one product: its catalogue fields, prices, promotion state,
 * image addresses and related product collections. Setters raise change notifications for the
 * computed properties that read them, so bound views refresh derived values such as the full
 * title, the promotion flags and the image lists. Image addresses are built by the injected image
 * generator from the campaign, catalogue flag, product code, colour, sequence token and the
 * six-digit flag. ImagensDetalhe returns high-resolution online URLs when connectivity reports
 * Internet access and the regular addresses otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MvvmHelpers;
using Eldavo.RalveNix.Core.Models;
using Eldavo.RalveNix.Core.Utils;
using Xamarin.Essentials.Interfaces;

namespace Eldavo.RalveNix.Core.ViewModels
{
    public class ProdutoViewModel : Prism.Mvvm.BindableBase
    {
        #region Construtores
        /// <summary>
        /// Leaves the image service, connectivity and every collection null. Image properties then
        /// yield null addresses through the null-conditional calls, BanhosECores substitutes empty
        /// lists, EstoqueMinhaMaletaTotal is null and ObterTamanho returns "0".
        /// </summary>
        public ProdutoViewModel()
        {
        }

        /// <summary>
        /// Creates empty collections so bindings and the Sum/Concat helpers start from empty lists
        /// instead of null.
        /// </summary>
        public ProdutoViewModel(IGeradorDeImagensDoProduto geradorDeImagensDoProdutoService, IConnectivity connectivity)
        {
            _geradorDeImagensDoProdutoService = geradorDeImagensDoProdutoService;
            Subprodutos = new ObservableRangeCollection<SubprodutoViewModel>();
            Tamanhos = new ObservableRangeCollection<ProdutoTamanho>();
            Similares = new ObservableRangeCollection<ProdutoViewModel>();
            Cores = new ObservableRangeCollection<ProdutoViewModel>();
            ConjuntosRelacionados = new ObservableRangeCollection<ProdutoViewModel>();
            ItensMaletas = new ObservableRangeCollection<ItensMaletaViewModel>();
            _connectivity = connectivity;
        }
        #endregion

        #region PropertyFields
        private readonly IGeradorDeImagensDoProduto _geradorDeImagensDoProdutoService;
        private int _códigoProduto;
        private readonly IConnectivity _connectivity;

        #region ColunasEstáticasDoProduto
        private long _idProduto;

        public long IdProduto
        {
            get => _idProduto;
            // The product id feeds imagemSeisDigitos, which every image property passes to the
            // generator, so all of them are re-announced.
            set => SetProperty(ref _idProduto, value, () =>
            {
                RaisePropertyChanged(nameof(imagemSeisDigitos));
                RaisePropertyChanged(nameof(ImagemPrincipal));
                RaisePropertyChanged(nameof(Imagens));
                RaisePropertyChanged(nameof(ImagensDetalhe));
                RaisePropertyChanged(nameof(ImagensAltaResolução));
            });
        }

        private string _título;

        public string Título
        {
            get => _título;
            set => SetProperty(ref _título, value, () => RaisePropertyChanged(nameof(TítuloCompleto)));
        }

        private int _códigoProduto1;

        public int CódigoProduto
        {
            get => _códigoProduto1;
            // Re-announces the four image properties but not imagemSeisDigitos, because that flag
            // reads only IdProduto and CódigoCor.
            set => SetProperty(ref _códigoProduto1, value, () =>
            {
                RaisePropertyChanged(nameof(ImagemPrincipal));
                RaisePropertyChanged(nameof(Imagens));
                RaisePropertyChanged(nameof(ImagensDetalhe));
                RaisePropertyChanged(nameof(ImagensAltaResolução));
            });
        }

        private decimal _preço;

        public decimal Preço
        {
            get => _preço;
            set => SetProperty(ref _preço, value);
        }

        private decimal _preçoComConfiguraçãoGeral;

        public decimal PreçoComConfiguraçãoGeral
        {
            get => _preçoComConfiguraçãoGeral;
            set => SetProperty(ref _preçoComConfiguraçãoGeral, value);
        }

        private decimal _preçoOriginal;

        public decimal PreçoOriginal
        {
            get => _preçoOriginal;
            set => SetProperty(ref _preçoOriginal, value);
        }

        private decimal? _preçoPromoção;

        public decimal? PreçoPromoção
        {
            get => _preçoPromoção;
            // Both the promotional price and its end date feed ÉPromoção, so a change to either
            // re-announces both flags.
            set => SetProperty(ref _preçoPromoção, value, () =>
            {
                RaisePropertyChanged(nameof(ÉPromoção));
                RaisePropertyChanged(nameof(NãoÉPromoção));
            });
        }

        private DateTime? _dataTerminoPromoção;

        public DateTime? DataTerminoPromocao
        {
            get => _dataTerminoPromoção;
            set => SetProperty(ref _dataTerminoPromoção, value, () =>
            {
                RaisePropertyChanged(nameof(ÉPromoção));
                RaisePropertyChanged(nameof(NãoÉPromoção));
            });
        }

        private string _descrição;

        public string Descrição
        {
            get => _descrição;
            set => SetProperty(ref _descrição, value);
        }

        private int? _códigoCor;

        public int? CódigoCor
        {
            get => _códigoCor;
            set => SetProperty(ref _códigoCor, value, () =>
            {
                RaisePropertyChanged(nameof(imagemSeisDigitos));
                RaisePropertyChanged(nameof(ImagemPrincipal));
                RaisePropertyChanged(nameof(Imagens));
                RaisePropertyChanged(nameof(ImagensDetalhe));
                RaisePropertyChanged(nameof(ImagensAltaResolução));
            });
        }

        private int? _códigoCampanha;

        public int? CódigoCampanha
        {
            get => _códigoCampanha;
            // Campaign and catalogue flag are passed only to ObterEndereçoDaImagem, so
            // ImagensAltaResolução, built by ConstruirUrlOnline without them, is not re-announced.
            set => SetProperty(ref _códigoCampanha, value, () =>
            {
                RaisePropertyChanged(nameof(ImagemPrincipal));
                RaisePropertyChanged(nameof(Imagens));
                RaisePropertyChanged(nameof(ImagensDetalhe));
            });
        }

        private int? _códigoFormato;

        public int? CódigoFormato
        {
            get => _códigoFormato;
            // ÉLetra reads this code.
            set => SetProperty(ref _códigoFormato, value, () => RaisePropertyChanged(nameof(ÉLetra)));
        }

        private int? _códigoTema;

        public int? CódigoTema
        {
            get => _códigoTema;
            set => SetProperty(ref _códigoTema, value, () => RaisePropertyChanged(nameof(ÉReligioso)));
        }

        private bool _catálogo;

        public bool Catálogo
        {
            get => _catálogo;
            set => SetProperty(ref _catálogo, value, () =>
            {
                RaisePropertyChanged(nameof(ImagemPrincipal));
                RaisePropertyChanged(nameof(Imagens));
                RaisePropertyChanged(nameof(ImagensDetalhe));
            });
        }

        /// <summary>
        /// A null code compares unequal, so ÉLetra and ÉReligioso are false when their code is
        /// unset.
        /// </summary>
        public bool ÉLetra => CódigoFormato == 10;
        public bool ÉReligioso => CódigoTema == 3;

        private string _imagensSequência;

        public string ImagensSequência
        {
            get => _imagensSequência;
            set => SetProperty(ref _imagensSequência, value, () =>
            {
                RaisePropertyChanged(nameof(ImagemPrincipal));
                RaisePropertyChanged(nameof(Imagens));
                RaisePropertyChanged(nameof(ImagensDetalhe));
                RaisePropertyChanged(nameof(ImagensAltaResolução));
            });
        }

        private bool _possuiCustomizaçãoDePreçoAtiva;

        public bool PossuiCustomizaçãoDePreçoAtiva
        {
            get => _possuiCustomizaçãoDePreçoAtiva;
            set => SetProperty(ref _possuiCustomizaçãoDePreçoAtiva, value);
        }

        private string _mensagemCustomizadaDePreçoAtivo;

        public string MensagemCustomizadaDePreçoAtivo
        {
            get => _mensagemCustomizadaDePreçoAtivo;
            set => SetProperty(ref _mensagemCustomizadaDePreçoAtivo, value);
        }

        private bool _inativo;

        public bool Inativo
        {
            get => _inativo;
            set => SetProperty(ref _inativo, value);
        }

        private bool _estáSelecionado;

        public bool EstáSelecionado
        {
            get => _estáSelecionado;
            set => SetProperty(ref _estáSelecionado, value);
        }

        /// <summary>
        /// True only when the id is 0 and the colour is null or 0. For example, id 0 with colour
        /// null gives true, and id 0 with colour 4 or id 5 gives false. The result goes to the
        /// generator as its last argument.
        /// </summary>
        private bool imagemSeisDigitos => IdProduto == 0 && (CódigoCor ?? 0) == 0;

        /// <summary>
        /// Recomputed on every read, so the choice between online and regular images follows
        /// connectivity at that moment. It is re-announced together with the other image
        /// properties.
        /// </summary>
        public List<string> ImagensDetalhe => TrocarImagensDosProdutosParaAltaQualidade();

        public string ImagemPrincipal
        {
            get
            {
                // ImagensSequência is split on commas and the first token becomes the main image.
                // For example, "3,1,2" gives "3". Tokens are not trimmed, so "3, 1" yields " 1" as
                // its second token. An empty or whitespace sequence uses the token "1".
                if (!string.IsNullOrWhiteSpace(ImagensSequência))
                {
                    return _geradorDeImagensDoProdutoService?.ObterEndereçoDaImagem(CódigoCampanha,
                        Catálogo,
                        CódigoProduto,
                        CódigoCor,
                        ImagensSequência.Split(',').FirstOrDefault(),
                        imagemSeisDigitos);
                }

                return _geradorDeImagensDoProdutoService?.ObterEndereçoDaImagem(CódigoCampanha, Catálogo,
                    CódigoProduto, CódigoCor, "1", imagemSeisDigitos);
            }
        }

        public List<string> Imagens
        {
            get
            {
                // Produces one address per token in order. Repeated tokens give repeated entries,
                // and an empty token, as in "1,,2", is passed as an empty string. Without a
                // sequence the list holds the single address for token "1".
                if (!string.IsNullOrWhiteSpace(ImagensSequência))
                    return ImagensSequência.Split(',')
                        .Select(x => _geradorDeImagensDoProdutoService?.ObterEndereçoDaImagem(CódigoCampanha,
                            Catálogo,
                            CódigoProduto,
                            CódigoCor,
                            x,
                            imagemSeisDigitos)).ToList();

                return new List<string>{_geradorDeImagensDoProdutoService?.ObterEndereçoDaImagem(CódigoCampanha,
                                            Catálogo,
                                            CódigoProduto,
                                            CódigoCor,
                                            "1",
                                            imagemSeisDigitos) };
            }
        }

        public List<string> ImagensAltaResolução
        {
            get
            {
                // Uses ConstruirUrlOnline with the flag true for each token, following the same
                // token and fallback rules as Imagens. Campaign and catalogue are not part of
                // these URLs.
                if (!string.IsNullOrWhiteSpace(ImagensSequência))
                    return ImagensSequência.Split(',')
                        .Select(x => _geradorDeImagensDoProdutoService?.ConstruirUrlOnline(CódigoProduto,
                           CódigoCor,
                           x,
                           true,
                           imagemSeisDigitos))
                        .ToList(); //Converte para uma lista de strings

                return new List<string> { _geradorDeImagensDoProdutoService?.ConstruirUrlOnline(CódigoProduto,
                                            CódigoCor, "1", true,
                                            imagemSeisDigitos) };
            }
        }

        private string _corLetraSantoDescrição;

        public string CorLetraSantoDescrição
        {
            get => _corLetraSantoDescrição;
            set => SetProperty(ref _corLetraSantoDescrição, value, () => RaisePropertyChanged(nameof(TítuloCompleto)));
        }

        /// <summary>
        /// String concatenation treats a null part as empty. "Anel" with "Prata" gives "Anel
        /// Prata", and "Anel" with a null description gives "Anel " with a trailing space.
        /// </summary>
        public string TítuloCompleto => Título + " " + CorLetraSantoDescrição;
        #endregion

        #region ColecoesEstaticasDeProdutos
        private ObservableRangeCollection<ProdutoTamanho> _tamanhos;

        public ObservableRangeCollection<ProdutoTamanho> Tamanhos
        {
            get => _tamanhos;
            set => SetProperty(ref _tamanhos, value);
        }

        private ObservableRangeCollection<SubprodutoViewModel> _subprodutos;

        public ObservableRangeCollection<SubprodutoViewModel> Subprodutos
        {
            get => _subprodutos;
            set => SetProperty(ref _subprodutos, value);
        }

        private ObservableRangeCollection<ItensMaletaViewModel> _itensMaletas;

        public ObservableRangeCollection<ItensMaletaViewModel> ItensMaletas
        {
            get => _itensMaletas;
            set
            {
                // Written by hand so the derived stock total and its visibility flag are announced
                // when the collection is replaced. Adding or removing items inside the existing
                // collection raises none of these notifications.
                if (Equals(_itensMaletas, value)) return;

                _itensMaletas = value;

                RaisePropertyChanged(nameof(EstoqueMinhaMaletaTotal));
                RaisePropertyChanged(nameof(MostrarEstoqueMinhaMaletaTotal));

                RaisePropertyChanged(nameof(ItensMaletas));
            }
        }
        #endregion
        #endregion

        #region PropertyMethods

        /// <summary>
        /// Sums Quantidade across the case items. It is null when ItensMaletas is null and 0 for an
        /// empty collection.
        /// </summary>
        public int? EstoqueMinhaMaletaTotal => ItensMaletas?.Sum(x=>x.Quantidade);

        /// <summary>
        /// The lifted comparison makes a null total false, so the total is shown only for a
        /// positive sum.
        /// </summary>
        public bool MostrarEstoqueMinhaMaletaTotal => EstoqueMinhaMaletaTotal > 0;

        #region ColecoesInterdependentesDeProdutos
        private ObservableRangeCollection<ProdutoViewModel> _similares;

        public ObservableRangeCollection<ProdutoViewModel> Similares
        {
            get => _similares;
            set
            {
                // Cores and Similares are both read by BanhosECores, so replacing either
                // re-announces it.
                if (Equals(_similares, value)) return;

                _similares = value;
                RaisePropertyChanged(nameof(BanhosECores));
                RaisePropertyChanged(nameof(Similares));
            }
        }

        private ObservableRangeCollection<ProdutoViewModel> _cores;

        public ObservableRangeCollection<ProdutoViewModel> Cores
        {
            get => _cores;
            set
            {
                if (Equals(_cores, value)) return;

                _cores = value;
                RaisePropertyChanged(nameof(BanhosECores));
                RaisePropertyChanged(nameof(Cores));
            }
        }

        private ObservableRangeCollection<ProdutoViewModel> _conjuntosRelacionados;

        public ObservableRangeCollection<ProdutoViewModel> ConjuntosRelacionados
        {
            get => _conjuntosRelacionados;
            set
            {
                if (Equals(_conjuntosRelacionados, value)) return;
                _conjuntosRelacionados = value;
                RaisePropertyChanged(nameof(ConjuntosRelacionados));
            }
        }

        /// <summary>
        /// Builds a new collection on every read, colours first and then similar products, with a
        /// null source treated as empty. Items added later to Cores or Similares appear only on the
        /// next read, since no notification is raised for them.
        /// </summary>
        public ObservableRangeCollection<ProdutoViewModel> BanhosECores
        {
            get
            {
                var cores = Cores ?? new ObservableRangeCollection<ProdutoViewModel>();
                var similares = Similares ?? new ObservableRangeCollection<ProdutoViewModel>();
                return new ObservableRangeCollection<ProdutoViewModel>(cores.Concat(similares));
            }
        }
        #endregion

        /// <summary>
        /// Requires both a promotional price and an end date, and the end date must be later than
        /// the current local time. For example, a price of 80 with an end date of yesterday, or
        /// with no end date, is not a promotion. The result is evaluated at read time and is not
        /// re-announced as time passes.
        /// </summary>
        public bool ÉPromoção => PreçoPromoção.HasValue && DataTerminoPromocao.HasValue && DataTerminoPromocao > DateTime.Now;
        public bool NãoÉPromoção => !ÉPromoção;

        /// <summary>
        /// Acts only while the promotion is active: Preço takes the promotional price and
        /// PreçoComConfiguraçãoGeral takes the original price. Otherwise both prices stay
        /// unchanged.
        /// </summary>
        public void TrocarPreçoParaPromoção()
        {
            if (ÉPromoção)
            {
                Preço = PreçoPromoção ?? PreçoOriginal;
                PreçoComConfiguraçãoGeral = PreçoOriginal;

            }
        }

        #region DadosEstoque
        private DadosEstoqueViewModel _dadosEstoque;

        public DadosEstoqueViewModel DadosEstoque
        {
            get => _dadosEstoque;
            set
            {
                // Re-announces DadosDoEstoqueAtualizados because that flag is simply whether stock
                // data has been assigned.
                if (Equals(_dadosEstoque, value)) return;

                _dadosEstoque = value;

                RaisePropertyChanged(nameof(DadosDoEstoqueAtualizados));

                RaisePropertyChanged(nameof(DadosEstoque));
            }
        }

        public bool DadosDoEstoqueAtualizados => DadosEstoque != null;
        #endregion
        #endregion

        #region PropertyMethods
        /// <summary>
        /// Returns the original price unless a promotion is active. With an original price of 100
        /// and a promotion of 80 ending tomorrow it returns 80. Once that end date has passed it
        /// returns 100.
        /// </summary>
        internal decimal ObterPreçoDeCompra()
        {
            if (!ÉPromoção)
            {
                return PreçoOriginal;
            }
            return PreçoPromoção ?? PreçoOriginal;
        }

        public string ObterTamanho(string codigoProdutoCompleto)
        {
            // Takes the first size entry whose full product code matches. It returns "0" when
            // Tamanhos is null or no entry matches.
            return Tamanhos?.FirstOrDefault(x => x.CódigoCompletoProduto == codigoProdutoCompleto)?.Tamanho.ToString() ?? "0";
        }

        #region Impressão
        private string _descricaoCorComercial;

        public string DescricaoCorComercial
        {
            get => _descricaoCorComercial;
            set => SetProperty(ref _descricaoCorComercial, value);
        }
        private string _imagemPrincipalEstatica;

        public string ImagemPrincipalEstatica
        {
            get => _imagemPrincipalEstatica;
            set => SetProperty(ref _imagemPrincipalEstatica, value);
        }

        #endregion

        #endregion

        #region Metodos

        public List<string> TrocarImagensDosProdutosParaAltaQualidade()
        {
            // Only the Internet access state selects high-resolution URLs. Any other state, or a
            // null connectivity service, returns the regular addresses from Imagens.
            if (_connectivity?.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet)
                return ImagensAltaResolução;

            return Imagens;

        }
        #endregion
    }
}
