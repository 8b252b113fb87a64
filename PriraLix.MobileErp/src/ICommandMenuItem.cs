/*
 * Describes one bindable menu entry: a command with its parameter, icon and title. Flags control
 * primary placement, a trailing separator, expansion and debug-only display, and a string carries
 * a reason for not displaying it.
 */
using System.Windows.Input;

namespace PriraLix.MobileErp
{
	public interface ICommandMenuItem
	{
		bool IsPrimary { get; set; }
		bool HidePrimary { get; set; }
		ICommand MenuItemCommand { get; set; }
		string MenuItemIcon { get; set; }
		string MenuItemTitle { get; set; }
        object MenuItemCommandParameter { get; set; }
        bool AddSeparatorAfter { get; set; }
        bool IsExpandable { get; set; }

        bool ValidForDebugModeOnly { get; set; }
        string ReasonForNotDisplaying { get; set; }
    }
}
