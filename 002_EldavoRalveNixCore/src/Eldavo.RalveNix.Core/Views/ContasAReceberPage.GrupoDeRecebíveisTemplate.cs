/*
 * Builds in code the view for one group of receivables, bound to an item that exposes "Recebíveis"
 * and "TotalRecebíveis". It stacks three parts: a hint label shown only when the list is empty, a
 * scrolling list with one row per receivable, and a footer with a separator and the total shown as
 * currency. Each row is built by the owning page's LoadDataTemplate, so root must be set before
 * this template is loaded.
 */
using System;
using Xamarin.Forms;

namespace Eldavo.RalveNix.Core.Views
{
    public partial class ContasAReceberPage : ContentPage
    {
        private sealed partial class GrupoDeRecebíveisTemplate
        {
            internal object[] parentValues;
            internal ContasAReceberPage root;

            internal object LoadDataTemplate()
            {
                var layout = new StackLayout();

                var emptyMessage = new Label
                {
                    Margin = new Thickness(16, 0),
                    FontFamily = (string)GetResource("OpenSansItalic"),
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    IsVisible = false,
                    Text = "Ao realizar uma venda a prazo a parcela irá aparecer aqui."
                };
                AbsoluteLayout.SetLayoutBounds(emptyMessage, new Rectangle(0, 0, 1, 1));
                AbsoluteLayout.SetLayoutFlags(emptyMessage, AbsoluteLayoutFlags.All);
                // The converter turns the list into a boolean, and the trigger matches it against
                // "False". So an empty list sets IsVisible to true, and a filled list leaves the
                // label at its default of hidden.
                var emptyTrigger = new DataTrigger(typeof(Label))
                {
                    Binding = new Binding("Recebíveis", converter: (IValueConverter)GetResource("listaPreenchidaParaBooleanoConverter")),
                    Value = "False"
                };
                emptyTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = true });
                emptyMessage.Triggers.Add(emptyTrigger);
                layout.Children.Add(emptyMessage);

                // StartAndExpand lets the scroll take the leftover height, so the footer with End
                // options sits below it.
                var scroll = new ScrollView { VerticalOptions = LayoutOptions.StartAndExpand };
                var receivablesList = new StackLayout { Spacing = 0 };
                AbsoluteLayout.SetLayoutBounds(receivablesList, new Rectangle(0, 0, 1, 1));
                AbsoluteLayout.SetLayoutFlags(receivablesList, AbsoluteLayoutFlags.All);
                receivablesList.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("Recebíveis"));

                // BindableLayout calls root.LoadDataTemplate once for each element of Recebíveis
                // to build its row.
                var itemTemplate = new DataTemplate(root.LoadDataTemplate);
                BindableLayout.SetItemTemplate(receivablesList, itemTemplate);

                scroll.Content = receivablesList;
                layout.Children.Add(scroll);

                var footer = new StackLayout
                {
                    Spacing = 0,
                    VerticalOptions = LayoutOptions.End
                };
                // Uses the same binding and match as the empty-message trigger but sets the
                // opposite value. An empty list shows the hint and hides the total, and a filled
                // list does the reverse.
                var footerTrigger = new DataTrigger(typeof(StackLayout))
                {
                    Binding = new Binding("Recebíveis", converter: (IValueConverter)GetResource("listaPreenchidaParaBooleanoConverter")),
                    Value = "False"
                };
                footerTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = false });
                footer.Triggers.Add(footerTrigger);

                var separator = new BoxView
                {
                    HeightRequest = 1,
                    BackgroundColor = (Color)GetResource("CorSeparador")
                };
                footer.Children.Add(separator);

                var totalRow = new StackLayout
                {
                    Margin = new Thickness(16, 16),
                    Orientation = StackOrientation.Horizontal
                };
                var totalCaption = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Body, typeof(Label)),
                    Text = "Valor a receber",
                    HorizontalOptions = LayoutOptions.StartAndExpand
                };
                totalRow.Children.Add(totalCaption);

                var totalValue = new Label
                {
                    FontFamily = (string)GetResource("OpenSansBold"),
                    FontSize = Device.GetNamedSize(NamedSize.Body, typeof(Label))
                };
                // TotalRecebíveis is a separate bound property; it is not summed here from the
                // list.
                totalValue.SetBinding(Label.TextProperty, new Binding("TotalRecebíveis", converter: (IValueConverter)GetResource("decimalParaMoedaConverter")));
                totalRow.Children.Add(totalValue);

                footer.Children.Add(totalRow);
                layout.Children.Add(footer);
                return layout;
            }

            private object GetResource(string key)
            {
                // Page resources take priority, so the page can override a key; otherwise the
                // application-wide dictionary is used.
                if (root != null && root.Resources != null && root.Resources.TryGetValue(key, out object value))
                    return value;
                return Application.Current.Resources[key];
            }
        }
    }
}
