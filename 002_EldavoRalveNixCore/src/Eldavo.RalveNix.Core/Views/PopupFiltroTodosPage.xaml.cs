/*
 * Code-behind for a filter popup. Closing it clears a stored visibility flag and forces garbage
 * collection. Clicking an accordion item has the view model highlight titles with filters, then
 * may scroll the view.
 */
using System;
using Eldavo.RalveNix.Core.Controles.Accordion;
using Eldavo.RalveNix.Core.ViewModels;
using Rg.Plugins.Popup.Pages;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Eldavo.RalveNix.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopupFiltroTodosPage : PopupPage
    {
        public PopupFiltroTodosPage()
        {
            InitializeComponent();
        }

        protected override void OnDisappearing()
        {
           // The preference flag records that the filter modal is no longer shown.
           Preferences.Set("ModalDeFiltrosEstaVisivel", false);
            GC.Collect();
        }
        private  async void AccordionItemView_OnClick(object sender, AccordionItemClickEventArgs e)
        {

            var b = BindingContext as PopupFiltroTodosViewModel;

            b.DestacaOsTitulosQueTemFiltro();


            Device.BeginInvokeOnMainThread(async () =>
            {
                // Matches on the exact displayed item titles, so renaming a section stops it from
                // scrolling.
                if (e.Item.Text == "Gênero" || e.Item.Text == "Faixa Etária" || e.Item.Text == "Faixa de Preço" || e.Item.Text == "Tamanhos")
                {
                    await
                    scroll.ScrollToAsync(accordionFiltros, ScrollToPosition.End, true);
                }
            });
        }

    }
}
