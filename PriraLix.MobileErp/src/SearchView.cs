/*
 * Builds the toolbar's search bar: a back button, a horizontal row of search icon buttons, a text
 * entry and an optional dots button. Its visibility, commands and text are bound to view model
 * properties. The icon row is bound to the RecordListViewModel's SearchItems. LayoutSearchView
 * places the children left to right, gives the entry whatever width is left, and centers all of
 * them vertically in the bar. ResetHeight resizes the children to match a new bar height.
 */
using System;
using Xamarin.Forms;

namespace PriraLix.MobileErp
{
    public class SearchView : CustomLayout
    {
        public SearchView()
        {
            BackgroundColor = Theme.ToolbarBackgroundColor;
            HeightRequest = ToolbarView.barVisibleHeight;
            Padding = 0;
            
            // The whole bar shows and hides with IsSearchVisible, and the entry is bound to the
            // same flag.
            this.SetBinding(VisualElement.IsVisibleProperty, "IsSearchVisible");

            addViewsToSearchView(false);
        }

        internal IconButton backButton { get; private set; }
        internal SearchEntry searchEntry { get; private set; }
        internal ItemStack searchIcons { get; private set; }
        internal ToolbarIconButton searchDots { get; private set; }

        protected override void OnBindingContextChanged()
        {
            // A binding context other than RecordListViewModel leaves the icon row without items.
            if (searchIcons != null)
            {
                searchIcons.BindingContext = (BindingContext is RecordListViewModel ?
                    (BindingContext as RecordListViewModel).SearchItems : null);
            }
            base.OnBindingContextChanged();
        }

        public void RelayoutView()
        {
            searchIcons.ReLayoutChildren();
            searchIcons.ForceLayout();
            ForceLayout();
        }

        public void LayoutSearchView(double width)
        {
            WidthRequest = width;
            var height = ToolbarView.barVisibleHeight;
            var searchSpace = height / 2;
            // Each search item gets a square slot as wide as the bar is high, and the back button
            // also takes one slot of that width. For example, with width 400, height 56, 2 icons
            // and a visible 40-wide dots button, the entry width is 400-56-112-28-40 = 164. That
            // puts the icons at x 56, the entry at x 168 and the dots at x 360.
            var iconsCount = (BindingContext as BaseViewModel)?.SearchItems?.Count > 0 ? (BindingContext as BaseViewModel).SearchItems.Count : 0;
            searchIcons.WidthRequest = iconsCount * height;
            searchEntry.WidthRequest = width - height - searchIcons.WidthRequest - searchSpace - (searchDots.IsVisible ? searchDots.WidthRequest : 0);

            // The vertical offset uses the default toolbar button size, not the heights set by
            // ResetHeight.
            var buttonYPos = (height - ToolbarView.toolbarViewButtonSize) / 2;
            CustomLayout.SetLayoutBounds(backButton, new Rectangle(0, buttonYPos, backButton.WidthRequest, backButton.HeightRequest));

            var xPos = height;
            CustomLayout.SetLayoutBounds(searchIcons, new Rectangle(xPos, buttonYPos, searchIcons.WidthRequest, searchIcons.HeightRequest));
            xPos += searchIcons.WidthRequest;

            CustomLayout.SetLayoutBounds(searchEntry, new Rectangle(xPos, buttonYPos, searchEntry.WidthRequest, searchEntry.HeightRequest));
            xPos += searchEntry.WidthRequest + searchSpace;
            if (searchDots.IsVisible)
                CustomLayout.SetLayoutBounds(searchDots, new Rectangle(xPos, buttonYPos, searchDots.WidthRequest, searchDots.HeightRequest));
        }


        public void ResetText()
        {
            searchEntry.Text = string.Empty;
        }

        public void ResetHeight(double height)
        {
            HeightRequest = height;
            // The new child size is the bar height times the theme scale, rounded up. The dots
            // button is kept square.
            var iconsHeight = Math.Ceiling(height * Theme.ToolbarButtonScale);
            searchEntry.HeightRequest = backButton.HeightRequest = searchIcons.HeightRequest = searchDots.WidthRequest = searchDots.HeightRequest = iconsHeight;
            
        }

        internal void addViewsToSearchView(bool onlyBack = false)
        {
            backButton = createBackButton();
            Children.Add(backButton);
            // The factory also assigns the field, and children are added in the order back, entry,
            // icons, dots.
            Children.Add(searchEntry = createSearchEntry());
            Children.Add(searchIcons = createSearchIcons());
            Children.Add(searchDots = createSearchDotsButton());
        }

        public void SearchEntryFocus()
        {
            searchEntry.FocusEntry();
        }


        private ToolbarIconButton createSearchDotsButton()
        {
            var searchDots = new ToolbarIconButton(false) { TintColor = Theme.ToolbarButtonTintColorStr };
            searchDots.SetBinding(Button.CommandProperty, "SearchDotsCommand");
            searchDots.SetBinding(IconButton.IconNameProperty, "SearchDotsIconName");
            searchDots.SetBinding(VisualElement.IsVisibleProperty, "IsSearchDotsVisible");
            return searchDots;
        }

        ItemStack createSearchIcons()
        {
            var searchIcons = new ItemStack()
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HeightRequest = ToolbarView.toolbarViewButtonSize,
                Spacing = 0,
                IsRTL = false,
                ItemTemplate = new DataTemplate(() => new ToolbarIconButton(true))
            };
            return searchIcons;
        }

        IconButton createBackButton()
        {
            var backButton = new IconButton()
            {
                IconName = "back",
                IconSize = ToolbarView.toolbarviewButtonIconSize,
                WidthRequest = ToolbarView.toolbarViewButtonSize,
                HeightRequest = ToolbarView.toolbarViewButtonSize,
                TintColor = Theme.ToolbarButtonTintColorStr,
            };

            backButton.SetBinding(Button.CommandProperty, "HideSearchCommand");
            return backButton;
        }

        SearchEntry createSearchEntry()
        {
            searchEntry = new SearchEntry()
            {
                FontSize = (int)Theme.ListCellViewFontSize,
                TextColor = Theme.FieldValueTextColor,
                HeightRequest = ToolbarView.toolbarViewButtonSize,
                BackgroundColor = Color.White
            };

            // A two-way binding, so typed text updates SearchText and clearing it through
            // ResetText reaches the view model too.
            searchEntry.SetBinding(Entry.TextProperty, "SearchText", BindingMode.TwoWay);
            searchEntry.SetBinding(VisualElement.IsVisibleProperty, "IsSearchVisible");
            return searchEntry;
        }

        /// <summary>
        /// Child references are set to null here, so RelayoutView, LayoutSearchView and ResetHeight
        /// must not run after this.
        /// </summary>
        public void Dispose()
        {
            backButton = null;
            searchIcons?.DisposeItemStack();
            searchEntry = null;
            searchIcons.BindingContext = null;
            searchIcons = null;
            searchDots.BindingContext = null;
            searchDots = null;
            Children?.Clear();
        }
    }
}
