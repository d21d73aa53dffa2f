/*
 * Builds the group header template for the receivables list: a centered white label bound to each
 * group's Título through a converter, inside a 48-unit-tall stack. Font and converter come from a
 * resource lookup that checks the page first, then the application.
 */
using System.Collections.Generic;

using Eldavo.RalveNix.Core.ViewModels;

using Xamarin.Forms;

namespace Eldavo.RalveNix.Core.Views {
    public partial class ContasAReceberPage : ContentPage {
        private DataTemplate CriarTemplateTítuloDoGrupo() {
            // The lambda runs each time the template creates content, so every header gets its own
            // label and stack, and resource lookups happen then, not here.
            return new DataTemplate(() => {
                var título = new Label {
                    FontFamily = (string)BuscarRecurso("OpenSansSemiBold"),
                    HorizontalTextAlignment = TextAlignment.Center,
                    TextColor = Color.White,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                título.SetBinding(Label.TextProperty, new Binding(
                    nameof(GrupoRecebíveisViewModel.Título),
                    converter: (IValueConverter)BuscarRecurso("stringParaFormatoPorPlataformaConverter")));

                var conteúdo = new StackLayout {
                    HeightRequest = 48.0,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                conteúdo.Children.Add(título);

                return conteúdo;
            });
        }

        private object BuscarRecurso(string chave) {
            // Page resources win, so a key defined at both levels resolves to the page's value.
            if (Resources != null && Resources.TryGetValue(chave, out var valor))
                return valor;
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(chave, out valor))
                return valor;
            // A missing font or converter key surfaces only when a header is created.
            throw new KeyNotFoundException($"Recurso '{chave}' não encontrado.");
        }
    }
}
