/*
 * A StackLayout that builds one child per ItemsSource element from AccordionItemTemplate. It
 * rebuilds whenever the source or the template is replaced, and, for an observable source,
 * whenever the collection changes. Each child gets its element as BindingContext.
 * AccordionItemView children are hooked so that, with KeepOnlyOneItemOpen set, opening one closes
 * the rest.
 */
using System.Collections;
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Forms;

namespace Eldavo.RalveNix.Core.Controles.Accordion
{
    public class AccordionRepeaterView : StackLayout
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(AccordionRepeaterView),
            propertyChanged: (b, o, n) => ((AccordionRepeaterView)b).AoAlterarItens(o as IEnumerable, n as IEnumerable));
        public static readonly BindableProperty KeepOnlyOneItemOpenProperty = BindableProperty.Create(nameof(KeepOnlyOneItemOpen), typeof(bool), typeof(AccordionRepeaterView), false);
        public static readonly BindableProperty AccordionItemTemplateProperty = BindableProperty.Create(nameof(AccordionItemTemplate), typeof(DataTemplate), typeof(AccordionRepeaterView),
            propertyChanged: (b, o, n) => ((AccordionRepeaterView)b).CriarItens());

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public bool KeepOnlyOneItemOpen { get => (bool)GetValue(KeepOnlyOneItemOpenProperty); set => SetValue(KeepOnlyOneItemOpenProperty, value); }
        public DataTemplate AccordionItemTemplate { get => (DataTemplate)GetValue(AccordionItemTemplateProperty); set => SetValue(AccordionItemTemplateProperty, value); }

        private void AoAlterarItens(IEnumerable antigos, IEnumerable novos)
        {
            // The handler moves from the old collection to the new one, so edits to a replaced
            // collection no longer trigger rebuilds here.
            if (antigos is INotifyCollectionChanged antigaColeção) antigaColeção.CollectionChanged -= AoAlterarColeção;
            if (novos is INotifyCollectionChanged novaColeção) novaColeção.CollectionChanged += AoAlterarColeção;
            CriarItens();
        }

        /// <summary>
        /// Any change kind rebuilds the whole list, so the existing child views and their open
        /// states are discarded.
        /// </summary>
        private void AoAlterarColeção(object sender, NotifyCollectionChangedEventArgs e) => CriarItens();

        private void CriarItens()
        {
            Children.Clear();
            // Children are cleared first, so a null source or template leaves the layout empty.
            if (ItemsSource == null || AccordionItemTemplate == null) return;
            foreach (var item in ItemsSource)
            {
                // The template's content must be a View, or the cast throws.
                var vista = (View)AccordionItemTemplate.CreateContent();
                vista.BindingContext = item;
                if (vista is AccordionItemView accordion)
                    accordion.OnClick += AoClicarItem;
                Children.Add(vista);
            }
        }

        private void AoClicarItem(object sender, AccordionItemClickEventArgs e)
        {
            // This acts only when the setting is on and the clicked item is now open, so closing
            // an item leaves the others alone. With A open, tapping B opens B and closes A.
            if (!KeepOnlyOneItemOpen || !e.Item.IsOpen) return;
            foreach (var outro in Children.OfType<AccordionItemView>().Where(a => a != e.Item))
                outro.IsOpen = false;
        }
    }
}
