/*
 * Adds a bindable IsVisible to a toolbar item, which shows or hides the item by adding it to or
 * removing it from the owning ContentPage's ToolbarItems. The same handler runs when the property
 * changes and again when the item gets a parent, so a value bound before the item was attached
 * still takes effect. The list changes are posted to the main thread.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Eldavo.RalveNix.Core.Controles
{
    public class BindableToolbarItem : ToolbarItem
    {
        public static readonly BindableProperty IsVisibleProperty =
            BindableProperty.Create("IsVisible", typeof(bool), typeof(BindableToolbarItem), true, BindingMode.OneWay, propertyChanged: OnIsVisibleChanged);

        public BindableToolbarItem()
        {
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();

            // This runs after base.OnParentSet, because the handler does nothing while Parent is
            // still null.
            InitVisibility();
        }

        public bool IsVisible
        {
            get => (bool)base.GetValue(IsVisibleProperty);
            set
            {
                // Setting the current value again returns early, so the property is not set and no
                // change is raised.
                if (IsVisible == value) return;

                this.SetValue(IsVisibleProperty, value);
                OnPropertyChanged("IsVisible");
            }
        }

        private void InitVisibility()
        {
            // The old value passed here is ignored; only the new value decides whether the item is
            // added or removed.
            OnIsVisibleChanged(this, false, IsVisible);
        }

        private static void OnIsVisibleChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            var item = bindable as BindableToolbarItem;
            if (item == null || item.Parent == null)
                return;

            // The parent is cast directly to ContentPage, so this handler only works when the
            // item's owner is one.
            var page = (ContentPage)item.Parent;
            var items = page.ToolbarItems;

            if ((bool)newvalue)
            {
                // The Contains checks keep the item from being added twice or removed when it is
                // absent. They run now, but the Add and Remove are posted to run later.
                if (!items.Contains(item))
                {
                    Device.BeginInvokeOnMainThread(() => items.Add(item));
                }
            }
            else if (items.Contains(item))
            {
                Device.BeginInvokeOnMainThread(() => items.Remove(item));
            }
        }
    }
}
