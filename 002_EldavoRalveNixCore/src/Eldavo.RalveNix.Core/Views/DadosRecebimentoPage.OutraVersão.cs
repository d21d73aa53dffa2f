/*
 * Code-behind for a receipt-data page that copies the user's choices into its bound view model.
 * The constructor loads the XAML and then subscribes to the date picker. Each handler casts
 * BindingContext and writes only when the target object exists. OnAppearing fills the date label
 * and sets the toast text.
 */
using System;
using Prism.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Eldavo.RalveNix.Core.Controles;
using Eldavo.RalveNix.Core.ViewModels;
using Rg.Plugins.Popup.Extensions;
using Eldavo.RalveNix.Core.ViewModels.Filtros;

namespace Eldavo.RalveNix.Core.Views {
   [XamlCompilation(XamlCompilationOptions.Compile)]
   public partial class DadosRecebimentoPage : ContentPage
   {
      public DadosRecebimentoPage()
      {
         global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(DadosRecebimentoPage));
         // FindByName can only find this named picker after LoadFromXaml has built the element
         // tree, so the subscription must come after that call.
         NameScopeExtensions.FindByName<DatePickerExt>(this, "dpckDataRventos").DateSelected += OndtpkDataRventos_ValueChanged;
      }

      /// <summary>
      /// Does nothing when BindingContext is not this view model or when it has no payment
      /// controller.
      /// </summary>
      private void OnItemSelecionadoAlterado(IRadioButtonItem itemSelecionado) {
         DadosRecebimentoPageViewModel viewModel = BindingContext as DadosRecebimentoPageViewModel;

         if (viewModel?.ControladorFormaPagamento != null) viewModel.ControladorFormaPagamento.ItemSelecionado = itemSelecionado;
      }

      private void OndtpkDataRventos_ValueChanged(object sender, EventArgs e) {
         DadosRecebimentoPageViewModel viewModel = BindingContext as DadosRecebimentoPageViewModel;
         if(viewModel?.RecebívelEmEdição != null) viewModel.RecebívelEmEdição.DataRecebimento = ((DatePicker)sender).Date;
      }

      protected override void OnAppearing() {
         base.OnAppearing();
         DadosRecebimentoPageViewModel viewModel = BindingContext as DadosRecebimentoPageViewModel;

         if (viewModel != null) { 
            // The null-conditional makes valorTexto null when no receivable is being edited, so
            // the next line shows today's date instead.
            string valorTexto = viewModel.RecebívelEmEdição?.DataRecebimento.ToShortDateString();
            DataRecebimento.Text = valorTexto != null ? valorTexto : DateTime.Now.ToShortDateString() ;
            viewModel.TextoToast = "Preencha Todos os dados para salvar";
         }
      }
   }
}
