/*
 * Shows receivable groups as a tab strip above a swipeable card carousel and dims every tab label
 * except the one matching the current card. The constructor assigns both item templates.
 * OnAppearing subscribes to property changes on both controls, and OnDisappearing removes the same
 * handlers. A new tab item source or a carousel index change triggers AtualizarCoresTabs to
 * recolor the labels.
 */
using PanCardView;
using PanCardView.Controls;
using Eldavo.RalveNix.Core.ViewModels;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Eldavo.RalveNix.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContasAReceberPage : ContentPage
    {
        public ContasAReceberPage()
        {
            InitializeComponent();
            tabs.ItemTemplate = CriarTemplateTítuloDoGrupo();
            // Each carousel card comes from GrupoDeRecebíveisTemplate, which receives the carousel
            // and this page as parent values.
            carousel.ItemTemplate = new DataTemplate(new GrupoDeRecebíveisTemplate { parentValues = new object[] { carousel, this }, root = this }.LoadDataTemplate);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            tabs.PropertyChanged += TabsOnPropertyChanged;
            carousel.PropertyChanged += Carousel_PropertyChanged;
            // Syncs once on appearing, since the items or index may already be set before the
            // handlers exist.
            AtualizarCoresTabs();
        }

        private async void TabsOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == TabsControl.ItemsSourceProperty.PropertyName)
            {
                // Yields once so the recoloring runs after this change notification rather than
                // inside it.
                await Task.Delay(1);
                AtualizarCoresTabs();
            }
        }

        private void Carousel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == CardsView.SelectedIndexProperty.PropertyName)
            {
                AtualizarCoresTabs();
            }
        }

        private void AtualizarCoresTabs()
        {
            if (tabs.ItemsSource is null)
                return;
            if (carousel.SelectedIndex >= 0)
            {
                var itensTab = (tabs.ItemsSource as System.Collections.Generic.IEnumerable<GrupoRecebíveisViewModel>)?.ToList()!;
                for (var i = 0; i < itensTab.Count; i++)
                {
                    var itemTab = itensTab[i];
                    var itemGrupo = itensTab.ElementAtOrDefault(carousel.SelectedIndex);
                    // Labels are reached by layout path: first StackLayout, its i-th StackLayout
                    // child, then that child's first Label; any other shape skips the item.
                    if (tabs.Children.FirstOrDefault() is StackLayout layoutTabs &&
                        layoutTabs.Children.ElementAtOrDefault(i) is StackLayout layoutTab &&
                        layoutTab.Children.FirstOrDefault() is Label tabLabel &&
                        itemGrupo is not null)
                    {
                        // Matches by Título, so with titles A, B, C and index 1, B gets 1 while A
                        // and C get 0.7.
                        if (itemTab.Título == itemGrupo.Título)
                            tabLabel.Opacity = 1;
                        else
                            tabLabel.Opacity = 0.7;
                    }
                }
                    
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            carousel.PropertyChanged -= Carousel_PropertyChanged;
            tabs.PropertyChanged -= TabsOnPropertyChanged;
        }
    }
}
