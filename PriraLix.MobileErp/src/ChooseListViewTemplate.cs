/*
 * Builds the rows of the choose-list popup: CellTemplate wraps one ChooseListTemplate in a
 * ViewCell. That template shows each entry as an icon button bound to the entry's title, command
 * and command parameter. The command parameter also sets the font: bold for a ListRecord marked
 * IsBold or for a plain true. When a row's height is set, the RowHeight of the nearest enclosing
 * ListView is raised to fit it.
 */
using Xamarin.Forms;

namespace PriraLix.MobileErp
{
    public class CellTemplate : ViewCell
    {
        public CellTemplate(PopupView pop): base()
        {
            View = new ChooseListTemplate(pop);
        }
    }
    public class ChooseListTemplate : PopupTemplate, IExpandableList
    {
        public ChooseListTemplate(PopupView pop) : base(pop)
        {
        }

        protected override View createMainView()
        {
            var button = new IconButton()
            {
                WidthRequest = popupView.PopupWidth, HeightRequest = ToolbarView.ButtonSize,
                BackgroundColor = Theme.PopupContentBackgroundColor,
                PressedBackgroundColor = Theme.IconButtonDefaultPressedBackgroundColor,
                TintColor = Theme.IconButtonDefaultTintColor, TextColor = Color.Black,
                CornerRadius = 0, BorderWidth = 0,
                FontFamily = Theme.DefaultFontFamily,
                FontSize = Theme.ListCellViewFontSize
            };
            // The icon sits on the reading-start side: right for right-to-left text, left
            // otherwise.
            button.IconPosition = Translate.RTL ? IconPosition.Right : IconPosition.Left;
            button.SetBinding(Button.TextProperty, "MenuItemTitle");
            button.SetBinding(Button.CommandProperty, "MenuItemCommand");
            button.SetBinding(Button.CommandParameterProperty, "MenuItemCommandParameter");
            button.SetBinding(Button.FontAttributesProperty, "MenuItemCommandParameter", converter: fontAttributeConverter);
            return button;
        }

        private static IValueConverter _fontAttributeConverter;
        internal static IValueConverter fontAttributeConverter
        {
            get
            {
                // One converter instance is created on first access and shared by every row.
                return _fontAttributeConverter ?? (_fontAttributeConverter = new FontAttributeConverterConverter());
            }
        }

        public class FontAttributeConverterConverter : IValueConverter
        {
            public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                FontAttributes fontAttributes = FontAttributes.None;
                // Any other value, including null or false, leaves the font at None.
                if ((value as ListRecord)?.IsBold == true || (value is bool && (bool)value == true))
                {
                    fontAttributes = FontAttributes.Bold;
                }
                return fontAttributes;
            }
            public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                throw new System.NotImplementedException();
            }
        }

        public void ChangeListRowHeight(double height)
        {
            Element tt = Parent;
            // Walks up the parents until a ListView is found; if there is none, nothing changes.
            while (tt != null && !(tt is Xamarin.Forms.ListView))
            {
                tt = tt.Parent;
            }
            var list = tt as Xamarin.Forms.ListView;
            // The row height only grows and is rounded up: RowHeight 45 with a height of 47.2
            // becomes 48, while a height of 44 leaves 45 in place.
            if (list != null && list.RowHeight < height)
            {
                list.RowHeight = (int)System.Math.Ceiling(height);
            }
        }

        protected override void setViewHeight()
        {
            base.setViewHeight();
            // Uses HeightRequest as it stands after base.setViewHeight returns.
            ChangeListRowHeight(HeightRequest);
        }
    }
}
