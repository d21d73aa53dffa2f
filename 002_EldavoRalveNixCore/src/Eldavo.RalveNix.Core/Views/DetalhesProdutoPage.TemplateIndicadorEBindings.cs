/*
 * Builds the card indicator template and the data bindings for the product details page, with each
 * binding path taken from a ProdutoViewModel property name.
 */
using FFImageLoading;
using FFImageLoading.Svg.Forms;
using FFImageLoading.Transformations;
using PanCardView.Controls;
using Rg.Plugins.Popup.Services;
using Eldavo.RalveNix.Core.Services;
using Eldavo.RalveNix.Core.ViewModels;
using Xamanimation;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Eldavo.RalveNix.Core.Views;

public partial class DetalhesProdutoPage : ContentPage
{
    private static DataTemplate CreateIndicatorTemplate()
    {
        // The lambda runs each time the template is instantiated, so every item gets its own view
        // with the size preset to 15.
        return new DataTemplate(() =>
        {
            var indicator = new IndicatorItemView();
            indicator.SetValue(CircleFrame.SizeProperty, 15d);
            return indicator;
        });
    }

    private static Binding CreateProductBinding(ProdutoViewModel product)
    {
        // Path "." with an explicit source resolves to the product object itself, whatever the
        // target's BindingContext is.
        return new Binding(".", source: product);
    }

    private static Binding CreateMainImageBinding()
    {
        // No source is given, so this binding and those below resolve against the target's
        // BindingContext, and nameof keeps each path matching the property if it is renamed.
        return new Binding(nameof(ProdutoViewModel.ImagemPrincipal));
    }

    private static Binding CreateFullTitleBinding()
    {
        return new Binding(nameof(ProdutoViewModel.TítuloCompleto));
    }

    private static Binding CreateProductCodeBinding()
    {
        return new Binding(nameof(ProdutoViewModel.CódigoProduto));
    }

    private static Binding CreateInactiveBinding()
    {
        return new Binding(nameof(ProdutoViewModel.Inativo));
    }

    private static Binding CreateIsPromotionBinding()
    {
        return new Binding(nameof(ProdutoViewModel.ÉPromoção));
    }

    private static Binding CreatePriceBinding()
    {
        return new Binding(nameof(ProdutoViewModel.Preço));
    }

    private static Binding CreatePromotionPriceBinding()
    {
        return new Binding(nameof(ProdutoViewModel.PreçoPromoção));
    }

    private static Binding CreateIsNotPromotionBinding()
    {
        return new Binding(nameof(ProdutoViewModel.NãoÉPromoção));
    }
}
