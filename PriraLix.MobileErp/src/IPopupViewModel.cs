/*
 * Read-only state a popup view binds to: the button mode and position, the OK, cancel and remove
 * commands, a completion flag, menu items, and optional title and search buttons with their icons
 * and visibility.
 */
using System.Collections.Generic;
using System.Windows.Input;

namespace PriraLix.MobileErp {
    public interface IPopupViewModel {
        OkCancelMode ButtonsMode { get; }
        PopupPosition Position { get; }
        ICommand OkButtonCommand { get; }
        ICommand CancelButtonCommand { get; }
        ICommand RemovePopupCommand { get; }
        bool TaskCompleted { get; }
        IEnumerable<ICommandMenuItem> ItemsMenuItemCommand { get; }
        /// <summary>
        /// An untyped List&lt;object&gt;, unlike ItemsMenuItemCommand, which is a typed sequence of
        /// ICommandMenuItem.
        /// </summary>
        List<object> MenuItems { get; }
        ICommand TitleButtonCommand { get; }
        string TitleButtonIcon { get; }
        ICommand SearchButtonCommand { get; }
        bool TitleButtonVisible { get; }
        bool SearchButtonIsVisible { get; }
        string SearchButtonIcon { get; }
    }
}
