/*
 * When the page appears, runs the view model's product check once, showing a loading dialog while
 * awaiting it.
 */
using Eldavo.RalveNix.Core.Resources;
using Eldavo.RalveNix.Core.ViewModels;
using Eldavo.RalveNix.Core.ViewModels.Impressão.Venda;
using Eldavo.RalveNix.Core.Views.Rest;
using Eldavo.RalveNix.Core.Views.Rest.Vendas;
using Eldavo.RalveNix.Export.XamarinForms;
using System;
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Eldavo.RalveNix.Core.Views
{
    public partial class DetalhesVendaPage : ContentPage
    {
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // The flag is set only after the check completes, so later appearances skip it.
            if (!verificouPossuiProdutos)
            {
                dialogs.Load("Verificando...");
                // BindingContext must be a DetalhesVendaPageViewModel, or the cast yields null and
                // this call throws.
                await (BindingContext as DetalhesVendaPageViewModel).VerificarSePossuiProdutos();
                dialogs.Hide();
                verificouPossuiProdutos = true;
            }
        }
    }
}
