/*
 * Builds in code the view for one product image: a full-size cached image bound to the item, with
 * a round options button pinned to the bottom-right corner. Tapping the button runs a command from
 * the binding context of an element named detalhesPage, located through parentValues. Colors and
 * the icon font come from resources searched on those same parents before the application. Both
 * helpers go through parentValues in order, and the first match wins.
 */
using System;
using FFImageLoading.Forms;
using Xamarin.Forms;
using Xamarin.Forms.PancakeView;

namespace Eldavo.RalveNix.Core.Views
{
    public partial class DetalhesProdutoPage : ContentPage
    {
        private sealed partial class ImagemDoProdutoTemplate
        {
            internal object LoadDataTemplate()
            {
                var layout = new AbsoluteLayout();

                var image = new CachedImage
                {
                    WidthRequest = 360D,
                    HeightRequest = 340D,
                    Aspect = Aspect.Fill,
                    CacheDuration = TimeSpan.FromDays(1),
                    ErrorPlaceholder = "semimagem.png",
                    VerticalOptions = LayoutOptions.Start
                };
                // Bounds (0,0,1,1) with flag All stretch the image over the whole layout, so its
                // width and height requests do not fix its final size.
                AbsoluteLayout.SetLayoutBounds(image, new Rectangle(0D, 0D, 1D, 1D));
                AbsoluteLayout.SetLayoutFlags(image, AbsoluteLayoutFlags.All);
                // Path "." binds Source to the item itself, so each item acts as the image source.
                image.SetBinding(CachedImage.SourceProperty, ".");
                layout.Children.Add(image);

                var stack = new StackLayout
                {
                    Margin = new Thickness(0D, 0D, 5D, 45D)
                };
                // With PositionProportional, (1,1) pins the stack to the bottom-right corner while
                // 55 by 95 stay absolute sizes; the margin then moves it 5 left and 45 up.
                AbsoluteLayout.SetLayoutBounds(stack, new Rectangle(1D, 1D, 55D, 95D));
                AbsoluteLayout.SetLayoutFlags(stack, AbsoluteLayoutFlags.PositionProportional);

                var tap = new TapGestureRecognizer();
                // The command comes from the page's binding context, not the item's, so the
                // binding's source is the named page element.
                tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.AbrirOpçõesFotoCommand", source: FindElement("detalhesPage")));
                stack.GestureRecognizers.Add(tap);

                var button = new PancakeView
                {
                    WidthRequest = 36D,
                    HeightRequest = 36D,
                    BackgroundColor = (Color)FindResource("CorPrincipal"),
                    CornerRadius = new CornerRadius(18),
                    AutomationId = "Mais Opções",
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };

                var icon = new Label
                {
                    FontFamily = (string)FindResource("EldavoFontIcon"),
                    FontSize = 18D,
                    HorizontalTextAlignment = TextAlignment.Center,
                    Rotation = 90D,
                    Text = "\uE813",
                    TextColor = (Color)FindResource("CorBackground"),
                    VerticalTextAlignment = TextAlignment.Center
                };

                button.Content = icon;
                stack.Children.Add(button);
                layout.Children.Add(stack);
                return layout;
            }

            /// <summary>
            /// Returns the first non-null match in parent order, or null when no Element parent
            /// knows the name.
            /// </summary>
            private object FindElement(string name)
            {
                foreach (var parent in parentValues)
                {
                    if (parent is Element element)
                    {
                        var found = element.FindByName<object>(name);
                        if (found != null)
                            return found;
                    }
                }
                return null;
            }

            /// <summary>
            /// The nearest parent whose dictionary holds the key wins, so parent-level values
            /// override application ones.
            /// </summary>
            private object FindResource(string key)
            {
                foreach (var parent in parentValues)
                {
                    if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var value))
                        return value;
                }
                return Application.Current.Resources[key];
            }
        }
    }
}
