/*
 * A page that shows a bound menu list with a search bar that is added above it or removed during
 * layout, following the view model's IsSearchVisible. A change in both dimensions of the page size
 * marks the list cells for redraw. The back button first closes an open search. If nothing else
 * handles it and the view model has no back button, it asks to confirm exiting the app.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;

namespace PriraLix.MobileErp
{
    public class ConnectionsView : MenuView
    {
        /// <summary>
        /// One instance is made in the constructor and then inserted into or removed from the
        /// layout, never recreated.
        /// </summary>
        protected SearchView searchView { get; set; }

        public ConnectionsView()
        {
            searchView = new SearchView();

            var layout = new CustomLayout
            {
                BackgroundColor = Theme.DefaultBgColor
            };
            layout.Children.Add(menuList);

            // Both bindings resolve by name against the BindingContext, so the view model must
            // expose Items and ItemTappedCmd.
            menuList.SetBinding(ItemsView<Cell>.ItemsSourceProperty, "Items");
            menuList.SetBinding(ListView.ItemTappedCommandProperty, "ItemTappedCmd");

            ChildView = layout;

            this.SetBinding(ContentPage.HasToolbarProperty, "ShowToolbar");
        }

        internal override void ResetPageSize()
        {
            base.ResetPageSize();
            // With -1 stored, the next OnSizeAllocated sees a nonzero size that differs from the
            // new one, so the cells are marked for redraw.
            prevWidth = prevHeight = -1;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            // Zero values, the initial defaults, skip the first allocation. Both dimensions must
            // change, so 400x800 to 800x400 redraws but 400x800 to 500x800 does not.
            if (prevWidth != 0 && prevHeight != 0 && prevWidth != width && prevHeight != height)
            {
                menuList.RedrawCells = true;
                if (Device.RuntimePlatform == Device.UWP)
                {
                    menuList.RedrawListCells();
                }
            }
            prevWidth = width;
            prevHeight = height;
            base.OnSizeAllocated(width, height);
        }

        internal void ResetViews()
        {
            toolbarView.changeBindingContext();
        }

        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            // Changing layout.Children inside updateSearchView can start layout again, and this
            // flag makes that nested pass return at once.
            if (recursion)
                return;
            updateSearchView(width);
            var titleHeight = ToolbarView.BarHeight + ToolbarView.StatusBarHeight;
            // This is read after updateSearchView, so it reflects any insert or remove just made.
            var hasSearch = (ChildView as CustomLayout)?.Children?.Contains(searchView) ?? false;
            if (hasSearch)
            {
                CustomLayout.SetLayoutBounds(searchView, new Rectangle(0, 0, width, titleHeight));
            }
            // The list starts below the search bar when one is shown. For example, with
            // titleHeight 80 and height 800 it gets y 80 and height 720.
            CustomLayout.SetLayoutBounds(menuList, new Rectangle(0, hasSearch ? titleHeight : 0, width, height - titleHeight));
            base.LayoutChildren(x, y, width, height);
        }

        bool recursion = false;
        private double prevWidth;
        private double prevHeight;

        private void updateSearchView(double width)
        {
            var layout = ChildView as CustomLayout;
            var vm = BindingContext as BaseViewModel;
            if (layout == null || BindingContext == null)
                return;
            if (vm.IsSearchVisible == false && layout.Children.Contains(searchView))
            {
                recursion = true;
                layout.Children.Remove(searchView);
                recursion = false;
            }
            else if (vm.IsSearchVisible && !layout.Children.Contains(searchView))
            {
                recursion = true;
                // Index 0 places the search bar first among the children, and it is sized and
                // focused only when newly shown.
                layout.Children.Insert(0, searchView);
                recursion = false;
                searchView.LayoutSearchView(width);
                searchView.SearchEntryFocus();
            }
            else if (vm.IsSearchVisible && layout.Children.Contains(searchView))
            {
                // A search bar that is already shown is only re-laid out to the new width.
                searchView.LayoutSearchView(width);
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // While search is open, Back closes it and reports the press as handled.
            if ((BindingContext as ConnectionsViewModel)?.IsSearchVisible == true)
            {
                (BindingContext as ConnectionsViewModel)?.SearchHideCmd?.Execute(null);
                return true;
            }
            var retVal = base.OnBackButtonPressed();
            if (!retVal)
            {
                if ((BindingContext as ConnectionsViewModel)?.HasBackButton == false)
                {
                    // The confirmation runs asynchronously and retVal is set to true without
                    // waiting for its answer.
                    new Xamarin.Forms.Command(
                        async () =>
                        {
                            await App.INSTANCE.ConfirmExitAndCloseApp(false);
                        }
                     ).Execute(null);
                    retVal = true;
                }
            }
            return retVal;
        }
    }
}
