/*
 * Exposes a titled menu as a read-only sequence of command items.
 */
using System.Collections.Generic;

namespace PriraLix.MobileErp
{

    public interface ICommandMenu
    {
		IEnumerable<ICommandMenuItem> MenuItems { get; }

		string MenuTitle { get; }
	}
}
