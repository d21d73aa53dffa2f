/*
 * Builds the installments page in code: a bound cart total, a templated installment list, and a
 * hidden payment dropdown and date picker, inside a scroll view.
 */
using Eldavo.RalveNix.Core.Controles;
using Eldavo.RalveNix.Core.Converters;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
namespace Eldavo.RalveNix.Core.Views {
    [XamlFilePath("Views/ParcelamentoPage.xaml")]
    public partial class ParcelamentoPage : global::Xamarin.Forms.ContentPage {
        private ParcelamentoPage parcelamentoPage;
        private DatePicker datePickerDataVencimento;

        /// <summary>
        /// The Application.Current resource keys OpenSansBold, CorTextoEscuro and CorSeparador must
        /// exist, or the indexer lookup throws.
        /// </summary>
        private void InitializeComponent() {
            var resourceDictionary = new ResourceDictionary();
            var totalLabel = new Label();
            var valorTotalLabel = new Label();
            var totalLayout = new StackLayout();
            var separador = new BoxView();
            var parcelasLayout = new StackLayout();
            var formaPagamentoDropdown = new DropdownControle();
            var dataVencimentoPicker = new DatePicker();
            var conteudoLayout = new StackLayout();
            var scrollView = new ScrollView();

            INameScope nameScope = NameScope.GetNameScope(this) ?? new NameScope();
            NameScope.SetNameScope(this, nameScope);
            nameScope.RegisterName("parcelamentoPage", this);
            if (this.StyleId == null) {
                this.StyleId = "parcelamentoPage";
            }
            nameScope.RegisterName("datePickerDataVencimento", dataVencimentoPicker);
            if (dataVencimentoPicker.StyleId == null) {
                dataVencimentoPicker.StyleId = "datePickerDataVencimento";
            }
            parcelamentoPage = this;
            datePickerDataVencimento = dataVencimentoPicker;

            this.Resources = resourceDictionary;
            resourceDictionary.Add("decimalParaMoedaConverter", new DecimalParaMoedaConverter());
            resourceDictionary.Add("booleanInvertidoConverter", new BooleanInvertidoConverter());
            resourceDictionary.Add("decimalParaStringConverter", new DecimalParaStringConverter());
            resourceDictionary.Add("enumParaStringConverter", new EnumParaStringConverter());
            this.Title = "Parcelamentos";

            var appResources = Application.Current.Resources;

            totalLayout.Margin = new Thickness(16.0);
            totalLayout.Orientation = StackOrientation.Horizontal;

            totalLabel.FontAttributes = FontAttributes.Bold;
            totalLabel.FontFamily = (string)appResources["OpenSansBold"];
            totalLabel.FontSize = Device.GetNamedSize(NamedSize.Body, typeof(Label));
            totalLabel.Text = "Total";
            totalLabel.TextColor = (Color)appResources["CorTextoEscuro"];
            totalLabel.HorizontalOptions = LayoutOptions.StartAndExpand;
            totalLayout.Children.Add(totalLabel);

            valorTotalLabel.FontAttributes = FontAttributes.Bold;
            valorTotalLabel.FontFamily = (string)appResources["OpenSansBold"];
            valorTotalLabel.FontSize = Device.GetNamedSize(NamedSize.Body, typeof(Label));
            valorTotalLabel.SetBinding(Label.TextProperty, new Binding("Carrinho.ValorFinalVenda", converter: (IValueConverter)resourceDictionary["decimalParaMoedaConverter"]));
            valorTotalLabel.TextColor = (Color)appResources["CorTextoEscuro"];
            valorTotalLabel.HorizontalOptions = LayoutOptions.EndAndExpand;
            totalLayout.Children.Add(valorTotalLabel);
            conteudoLayout.Children.Add(totalLayout);

            separador.HeightRequest = 1.0;
            separador.BackgroundColor = (Color)appResources["CorSeparador"];
            separador.HorizontalOptions = LayoutOptions.FillAndExpand;
            conteudoLayout.Children.Add(separador);

            parcelasLayout.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("Carrinho.Parcelas"));
            var parcelaTemplate = new DataTemplate();
            var templateLoader = new ParcelaTemplate {
                parentValues = new object[] { parcelaTemplate, parcelasLayout, conteudoLayout, scrollView, this },
                root = this,
            };
            ((IDataTemplate)parcelaTemplate).LoadTemplate = templateLoader.LoadDataTemplate;
            parcelasLayout.SetValue(BindableLayout.ItemTemplateProperty, parcelaTemplate);
            conteudoLayout.Children.Add(parcelasLayout);

            formaPagamentoDropdown.SetBinding(DropdownControle.CommandProperty, new Binding("SelecionarFormaPagamentoCommand"));
            formaPagamentoDropdown.IsVisible = false;
            formaPagamentoDropdown.SetValue(DropdownControle.ItemDisplayNameProperty, "Título");
            formaPagamentoDropdown.SetBinding(DropdownControle.SelectedItemProperty, new Binding("ControladorFormaPagamento.ItemSelecionado"));
            conteudoLayout.Children.Add(formaPagamentoDropdown);

            dataVencimentoPicker.SetBinding(DatePicker.DateProperty, new Binding("ÚltimaParcelaSelecionada.DataRecebimento"));
            dataVencimentoPicker.IsVisible = false;
            conteudoLayout.Children.Add(dataVencimentoPicker);

            scrollView.Content = conteudoLayout;
            this.Content = scrollView;
        }
    }
}
