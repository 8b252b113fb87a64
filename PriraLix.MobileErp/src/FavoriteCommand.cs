/*
 * A command link kept as a favorite, remembering its connection and command names. Its display
 * title is stored as both MenuItemTitle and Name, and its position as LinkOrder.
 */
using PriraLix.MobileErp.Models;
using PriraLix.MobileErp.Models.DataModel;

namespace PriraLix.MobileErp
{
    public class FavoriteCommand : CommandLink
    {
        public string ConnectionName { get; private set; }
        public string CommandName { get; private set; }


        public FavoriteCommand() { }
        public FavoriteCommand(string conName, string cmdName, string title, int order)
        {
            ConnectionName = conName;
            CommandName = cmdName;
            ChangeName(title);
            this.LinkOrder = order;
        }

        /// <summary>
        /// Sets both title fields together so the menu text and Name stay the same.
        /// </summary>
        public void ChangeName(string name)
        {
            this.MenuItemTitle = name;
            this.Name = name;
        }
    }
}
