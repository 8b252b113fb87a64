/*
 * Wraps a PageCellView in a list cell and forwards cell-level settings to it. The edit mode and
 * font size bindable properties push each new value onto the view in their change callbacks, and
 * ResizeCell passes a size to the view's layout method. The view is created once in the
 * constructor with null arguments.
 */
using Xamarin.Forms;

namespace PriraLix.MobileErp
{
    public class PageCell : ViewCell, IResizableCell
    {
        public PageCell() : base()
        {
            View = new PageCellView(null, null);
        }

        /// <summary>
        /// Two-way binding with a default of false; changes reach the view only through
        /// IsEditModeChanged.
        /// </summary>
        public static BindableProperty IsEditModeProperty = BindableProperty.Create(nameof(IsEditMode), typeof(bool), typeof(PageCell), false,
                                                              BindingMode.TwoWay, propertyChanged: IsEditModeChanged);

        public bool IsEditMode
        {
            get { return (bool)GetValue(IsEditModeProperty); }
            set { SetValue(IsEditModeProperty, value); }
        }

        static void IsEditModeChanged(BindableObject obj, object o, object n)
        {
            var control = (obj as PageCell).View as PageCellView;
            var gnew = n as bool?;
            if (gnew == null)
                Logger.AddMessageToLog($"PageCellView IsEditModeChanged received not boolean value");
            // A value that is not a bool is logged and treated as false, so the view still gets a
            // definite state.
            control.IsEditMode = (gnew == null) ? false : gnew.Value;
        }

        /// <summary>
        /// Default size is 12; FontSizeChanged forwards each change to the view.
        /// </summary>
        public static BindableProperty FontSizeProperty = BindableProperty.Create(nameof(FontSize), typeof(int), typeof(PageCell), 12,
                                                              BindingMode.TwoWay, propertyChanged: FontSizeChanged);

        public int FontSize
        {
            get { return (int)GetValue(FontSizeProperty); }
            set { SetValue(FontSizeProperty, value); }
        }

        static void FontSizeChanged(BindableObject obj, object o, object n)
        {
            var control = (obj as PageCell).View as PageCellView;
            var gnew = n as int?;
            if (gnew == null)
                Logger.AddMessageToLog($"PageCellView FontSizeChanged received not integer value");
            // A non-integer value is logged and the view gets 0, not the property default of 12.
            control.FontSize = (gnew == null) ? 0 : gnew.Value;
        }

        /// <summary>
        /// Does nothing when View holds something other than a PageCellView.
        /// </summary>
        public void ResizeCell(double width, double height)
        {
            var control = View as PageCellView;
            if (control != null)
            {
                control.LayoutPageCell(width, height);
            }
        }
    }
}
