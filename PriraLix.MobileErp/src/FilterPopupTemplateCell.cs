/*
 * Builds the list cells for the filter popup, where each cell wraps a view that is given the
 * FilterPopupView so it can take the popup width. HeaderGroupTemplate is a header row holding one
 * bold IconButton that fills the popup width and the fixed cell height. Its button is bound not to
 * the cell's context but to that context's TitleCommand, which supplies the Title, MenuItemIcon
 * and MenuItemCommand it binds to.
 */
using Xamarin.Forms;

namespace PriraLix.MobileErp
{
    public class FilterPopupMenuTemplateCell : ViewCell
    {
        public FilterPopupMenuTemplateCell(FilterPopupView v)
        {
            View = new FilterPopupMenuTemplate(v);
        }
    }

    public class HeaderViewCell : ViewCell
    {
        public HeaderViewCell(FilterPopupView v)
        {
            View = new HeaderGroupTemplate(v);
        }
    }

    public class HeaderGroupTemplate : CustomLayout
    {
        FilterPopupView parentView { get; set; }
        IconButton titleBtn { get; set; }
        /// <summary>
        /// Read once from FilterPopupView.CellButtonHeight at construction, so later changes to
        /// that value do not resize an existing header.
        /// </summary>
        readonly double viewHeight;

        public HeaderGroupTemplate(FilterPopupView v)
        {
            viewHeight = FilterPopupView.CellButtonHeight;
            HeightRequest = viewHeight;
            parentView = v;

            titleBtn = createButton();
            Children.Add(titleBtn);

            SetLayoutBounds(titleBtn, new Rectangle(0, 0, parentView.PopupWidth, viewHeight));
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // A context that is not FilterExpandableValues leaves the button with a null context,
            // so its text, icon and command bindings have no source.
            titleBtn.BindingContext = (BindingContext as FilterExpandableValues)?.TitleCommand;
        }
        
        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            // PopupWidth is read again on every layout pass, so the button follows the popup's
            // current width.
            SetLayoutBounds(titleBtn, new Rectangle(0, 0, parentView.PopupWidth, viewHeight));
            base.LayoutChildren(x, y, width, height);
        }

        /// <summary>
        /// The icon sits after the text, and the text is 0.65 of the popup's button font size.
        /// </summary>
        IconButton createButton() => new IconButton
        {
            IconPosition = IconPosition.End,
            BackgroundColor = Theme.FilterTitleBackground,
            TintColor = Theme.ToolbarBackgroundColorStr,
            WidthRequest = parentView.PopupWidth,
            HeightRequest = viewHeight,
            FontSize = FilterPopupView.ButtonFontSize * 0.65,
            IconSize = FilterPopupView.ButtonIconSize,
            TextColor = Theme.MenuViewTextColor,
            FontAttributes = FontAttributes.Bold,
            ClickAnimationEnabled = false,
            BindingContext = null,
        }.Apply(x => x.SetBinding(Button.TextProperty, "Title"))
        .Apply(x => x.SetBinding(IconButton.IconNameProperty, "MenuItemIcon"))
        .Apply(x => x.SetBinding(Button.CommandProperty, "MenuItemCommand"));
    }
}
