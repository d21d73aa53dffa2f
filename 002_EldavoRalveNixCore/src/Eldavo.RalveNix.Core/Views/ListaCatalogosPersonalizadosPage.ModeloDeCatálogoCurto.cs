/*
 * Builds the list's item view: a vertical stack of two labels bound to a catalog's title and
 * creation date, plus a tap recognizer that carries the item.
 */
using Eldavo.RalveNix.Core.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Eldavo.RalveNix.Core.Views
{
    [XamlFilePath("Views/ListaCatalogosPersonalizadosPage.xaml")]
    public partial class ListaCatálogosPersonalizadosPage : ContentPage
    {
        private DataTemplate CriarModeloDeCatálogo()
        {
            // The factory runs for each view the template creates, so every item gets its own
            // labels and recognizer.
            return new DataTemplate(() =>
            {
                var título = new Label();
                título.SetBinding(Label.TextProperty, nameof(CatálogoPersonalizado.Título));

                var dataDeCriação = new Label();
                dataDeCriação.SetBinding(Label.TextProperty, nameof(CatálogoPersonalizado.DataDeCriação));

                var toque = new TapGestureRecognizer();
                // The "." path binds to the item itself, so the whole catalog object becomes the
                // tap's parameter.
                toque.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");

                var item = new StackLayout { Children = { título, dataDeCriação } };
                item.GestureRecognizers.Add(toque);
                return item;
            });
        }
    }
}
