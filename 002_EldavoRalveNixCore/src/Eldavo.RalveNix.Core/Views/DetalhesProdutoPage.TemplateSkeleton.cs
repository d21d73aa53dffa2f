/*
 * Supplies the product details page with a loading placeholder template: a black, rounded 200 by
 * 20 SkeletonView bar aligned to the start.
 */
using FFImageLoading;
using Eldavo.RalveNix.Core.Helpers;
using Eldavo.RalveNix.Core.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.StateSquid;

namespace Eldavo.RalveNix.Core.Views
{
    public partial class DetalhesProdutoPage : ContentPage
    {
        private static DataTemplate CreateSkeletonTemplate()
        {
            // The lambda runs on each template instantiation, so every consumer gets its own new
            // bar.
            return new DataTemplate(() => new SkeletonView
            {
                CornerRadius = 2,
                HeightRequest = 20,
                BackgroundColor = Color.Black,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                WidthRequest = 200
            });
        }
    }
}
