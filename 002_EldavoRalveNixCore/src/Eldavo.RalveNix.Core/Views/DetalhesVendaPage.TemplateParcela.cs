/*
 * Builds in code the row template for each installment on the sale-details page, after the
 * constructor loads the markup. Each row shows the installment text and, in a shared second
 * column, either the received date or an icon. Data triggers pick between the two from whether the
 * installment belongs to a cancelled sale. A tap anywhere on the row sends that installment to a
 * command of the page's view model. Styles and sizes are looked up on the page first, then on the
 * application.
 */
using Eldavo.RalveNix.Core.ViewModels;
using System.ComponentModel;
using Xamarin.Forms;

namespace Eldavo.RalveNix.Core.Views
{
	[DesignTimeVisible(false)]
	public partial class DetalhesVendaPage : ContentPage
	{
		public DetalhesVendaPage()
		{
			InitializeComponent();
			ConfigurarTemplates();
		}

		private DataTemplate CriarTemplateParcela()
		{
			return new DataTemplate(() =>
			{
				var toque = new TapGestureRecognizer();
				// The source is the page, so the command comes from the page's view model rather
				// than the row item, while the row item itself becomes the parameter.
				toque.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.ExibirDetalhesParcelaCommand", source: this));
				toque.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));

				var grid = new Grid
				{
					ColumnDefinitions = (ColumnDefinitionCollection)ObterRecurso("TabelaColumnDefinition"),
					RowDefinitions = (RowDefinitionCollection)ObterRecurso("TabelaRowDefinition"),
					VerticalOptions = LayoutOptions.Center
				};

				var texto = new Label
				{
					TextColor = (Color)ObterRecurso("CorTextoClaro")
				};
				Grid.SetRow(texto, 0);
				Grid.SetColumn(texto, 0);
				texto.SetBinding(Label.TextProperty, new Binding(nameof(DetalhesParcelaViewModel.TextoParaExibição)));
				grid.Children.Add(texto);

				var dataRecebimento = new Label();
				Grid.SetRow(dataRecebimento, 0);
				Grid.SetColumn(dataRecebimento, 1);
				dataRecebimento.SetBinding(Label.TextProperty, new Binding(nameof(DetalhesParcelaViewModel.DataRecebimento), stringFormat: "{0:dd/MM/yyyy}"));
				// The date and the icon share column 1; their opposite triggers mean that only one
				// of them shows for a given row.
				dataRecebimento.Triggers.Add(CriarGatilhoVisibilidade("True", true));
				dataRecebimento.Triggers.Add(CriarGatilhoVisibilidade("False", false));
				grid.Children.Add(dataRecebimento);

				var icone = new Label
				{
					FontFamily = (string)ObterRecurso("EldavoFontIcon"),
					FontSize = 25d,
					Text = "\uE817"
				};
				Grid.SetRow(icone, 0);
				Grid.SetColumn(icone, 1);
				icone.Triggers.Add(CriarGatilhoVisibilidade("False", true));
				icone.Triggers.Add(CriarGatilhoVisibilidade("True", false));
				grid.Children.Add(icone);

				var layout = new StackLayout
				{
					VerticalOptions = LayoutOptions.Center,
					Spacing = 10d
				};
				layout.GestureRecognizers.Add(toque);
				layout.Children.Add(new BoxView());
				layout.Children.Add(grid);
				return layout;
			});
		}

		private static DataTrigger CriarGatilhoVisibilidade(string vendaCancelada, bool visivel)
		{
			var gatilho = new DataTrigger(typeof(Label))
			{
				Binding = new Binding(nameof(DetalhesParcelaViewModel.PertenceÀVendaCancelada)),
				Value = vendaCancelada
			};
			gatilho.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = visivel });
			return gatilho;
		}

		private object ObterRecurso(string chave)
		{
			// Page resources take priority; with no current application the result is null.
			if (Resources != null && Resources.TryGetValue(chave, out var valor))
				return valor;
			return Application.Current?.Resources[chave];
		}
	}
}
