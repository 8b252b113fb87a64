/*
 * Shows a popup list of menu entries taken from the binding context's MenuItems, with taps routed
 * to ItemTappedCmd. Items and IsSearchVisible are both bound to the context, and a change to
 * either one rebuilds the popup through allocatePopup. createPopupContent builds the list and
 * keeps it in itemsList. OnBindingContextChanged later reads itemsList to scroll to the view
 * model's ListStartPosition.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace PriraLix.MobileErp
{
    public class ChooseListView : PopupMenuViewBasic
    {
        /// <summary>
        /// Items is bound to the same MenuItems path as the list's ItemsSource; its value is not
        /// read here, and only its change is used, to rebuild the popup.
        /// </summary>
        public static BindableProperty ItemsProperty = BindableProperty.Create("Items", typeof(IEnumerable<object>), typeof(ChooseListView), null, BindingMode.OneWay, null, ItemsPropertyChanged);
        public IEnumerable<object> Items { get { return (IEnumerable<object>)GetValue(ItemsProperty); } set { SetValue(ItemsProperty, value); } }
        private static void ItemsPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var pop = bindable as ChooseListView;
            if (pop != null)
                pop.allocatePopup();
        }

        public static BindableProperty IsSearchVisibleProperty = BindableProperty.Create("IsSearchVisible", typeof(bool), typeof(ChooseListView), false, BindingMode.OneWay, null, IsSearchVisiblePropertyChanged);
        public bool IsSearchVisible { get { return (bool)GetValue(IsSearchVisibleProperty); } set { SetValue(IsSearchVisibleProperty, value); } }
        private static void IsSearchVisiblePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var pop = bindable as ChooseListView;
            if (pop != null)
                pop.allocatePopup();
        }

        public ChooseListView() : base()
        {
            this.SetBinding(IsSearchVisibleProperty, "IsSearchVisible");
            this.SetBinding(ItemsProperty, "MenuItems");
        }
        protected override View createPopupContent()
        {
            itemsList = createItemList();
            return itemsList;
        }
        protected override View createItemList()
        {
            // Rows are recycled, and each row is one unit taller than a toolbar button after
            // truncation: for example, a ButtonSize of 44.5 gives 44 + 1 = 45. ChooseListTemplate
            // can still raise this height later.
            var list = new Xamarin.Forms.ListView(ListViewCachingStrategy.RecycleElement)
            {
                WidthRequest = PopupWidth,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                ItemTemplate = new DataTemplate(() =>
                {
                    return new CellTemplate(this);
                }),
                RowHeight = (int)ToolbarView.ButtonSize + 1
            };
            list.SetBinding(ListView.ItemTappedCommandProperty, "ItemTappedCmd");
            list.SetBinding(Xamarin.Forms.ListView.ItemsSourceProperty, "MenuItems");

            list.BackgroundColor = Theme.PopupContentBackgroundColor;
            return list;
        }


        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            var vm = BindingContext as ChooseListViewModel;
            var rel = itemsList as Xamarin.Forms.ListView;

            // Scrolls only when the list has items and ListStartPosition is greater than zero and
            // less than the item count. A start position of 0 leaves the list where it is.
            if (vm != null && rel != null && rel.ItemsSource != null && rel.ItemsSource.Cast<object>().Count() > 0 && vm.ListStartPosition > 0 && vm.ListStartPosition < rel.ItemsSource.Cast<object>().Count())
            {
                ContentPage.IsScrolling = true;
                // With 10 items and ListStartPosition 4, the fifth item is centred without
                // animation; a position of 10 or more skips the scroll entirely.
                rel.ScrollTo(rel.ItemsSource.Cast<object>().ElementAt(vm.ListStartPosition), ScrollToPosition.Center, false);
                ContentPage.DisableScrollingDelayed(500);
            }
        }

        public override void DisposeResources()
        {
            base.DisposeResources();
        }

        protected override bool dontRecalculateHeight { get { return true; } }

    }
}
