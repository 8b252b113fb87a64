/*
 * Menu buttons that add a command name, a long press that asks the bound view model for a
 * long-click menu at the button's layout position, drawable text and a notification circle. The
 * other types are empty IconButton subclasses.
 */
using System;
using Xamarin.Forms;

namespace PriraLix.MobileErp
{
    public class MenuButton : IconButton, IIconWithText
    {
        /// <summary>
        /// Hides the base value with a padding of 7.
        /// </summary>
        public new const int CirclePadding = 7;

        public string CommandName { get; set; }

        public override async System.Threading.Tasks.Task OnLongClick()
        {
            // Only the X and Y of the layout bounds are passed, as the point for the long-click
            // menu.
            var bounds = CustomLayout.GetLayoutBounds(this);
            var vm = BindingContext as BaseViewModel;
            if (vm != null)
                await vm.LongClickMenu(Text, CommandName, new Point(bounds.X, bounds.Y));
        }

        public static BindableProperty TextToDrawProperty =
    BindableProperty.Create(
        "TextToDraw",
        typeof(string),
        typeof(MenuButton),
        defaultValue: null,
        defaultValueCreator: null,
        defaultBindingMode: BindingMode.OneWay,
        propertyChanged: null
        );

        public string TextToDraw
        {
            get { return (string)GetValue(TextToDrawProperty); }
            set { SetValue(TextToDrawProperty, value); }
        }

        /// <summary>
        /// The circle is 30% larger than the text: a text height of 20 gives 26.
        /// </summary>
        public double TextCircleSize { get { return NewRecordsTextHeight * 1.3; } }

        public double NewRecordsTextHeight { get; internal set; }

        public Color CircleBackgroundColor => Theme.NewRecordNotificationBackgroundColor;

        public bool CanBeFavorites { get; set; } = true;
    }

    public class SwipeButton : IconButton
    {

    }
    public class RoundedButton : MenuButton
    {

    }

    public class CircleButton : IconButton
    {

    }

    public class FloatingButton : CircleButton
    {

    }
}
