using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using PriraLix.MobileErp.Models.DataModel;

namespace PriraLix.MobileErp
{
    /// <summary>
    /// A list of commands shown as a menu: built in code (settings menus) or read from the
    /// database, where its commands are the EntityCommands links of the menu name.
    /// </summary>
    public class Menu : Entity
    {
        public Menu()
        {
            Commands = new List<CommandLink>();
        }

        /// <summary>
        /// The menu's title comes from Menus (translated), its commands run on r.
        /// </summary>
        public Menu(string name, Record r, ConcurrentDictionary<string, TableField> localvars = null)
        {
            Name = name;
            LocalVars = localvars ?? new ConcurrentDictionary<string, TableField>();
            reference = r;
            if (BaseTable.TableExists("Menus"))
                Title = Connection.ActiveConnection.ExecuteQuery(@"select coalesce(Translations.Title, Menus.MenuTitle) from Menus
                    left outer join Translations on (Translations.EntityName = Menus.MenuName and Translations.ColumnName = '' and Translations.Language = ?)
                    where Menus.MenuName = ?", Translate.LocaleShort, name, typeof(string))?.FirstOrDefault()?[0] as string;
            IsMainMenu = name != null && name.Equals(Command.GetStartCommand(true)?.TargetEntityName);
            InitCommands(r, true);
        }

        public override Type GetViewModelType()
        {
            return typeof(MenuViewModel);
        }

        /// <summary>
        /// The record the menu was opened on.
        /// </summary>
        public Record reference { get; set; }

        public bool HasFavoriteMenu { get; set; } = true;

        /// <summary>
        /// The menu has no back button.
        /// </summary>
        public bool IsMainMenu { get; set; } = true;

        /// <summary>
        /// The menu only exists to edit its commands in design mode.
        /// </summary>
        public bool DesignModeOnly { get; set; }

        /// <summary>
        /// The most commands design mode allows; negative for no limit.
        /// </summary>
        public int DesignMaxItems { get; set; } = -1;

        /// <summary>
        /// Reads the menu's commands from the database again.
        /// </summary>
        public void ResetItems()
        {
            InitCommands(reference, true);
        }

        /// <summary>
        /// A settings command running action, titled by the translation of titleKey.
        /// </summary>
        public static CommandLink createCommand(string name, string titleKey, string icon, System.Action action)
        {
            return new CommandLink
            {
                Name = name,
                Title = Translate.getTranslation(titleKey),
                TranslationKey = titleKey,
                Icon = icon,
                MenuItemCommand = new Xamarin.Forms.Command(action)
            };
        }

        public static CommandLink createMenuCommand(string name, string titleKey, string icon, System.Action action, bool addSeparator, int order)
        {
            var cmd = createCommand(name, titleKey, icon, action);
            cmd.AddSeparatorAfter = addSeparator;
            cmd.LinkOrder = order;
            return cmd;
        }

        /// <summary>
        /// The check mark for an option that is on, the cancel mark for one that is off.
        /// </summary>
        public static string GetOkCancelIconForState(bool state)
        {
            return state ? "ok_mark" : "cancel_mark";
        }

        /// <summary>
        /// The mark for the stored state of stateKey.
        /// </summary>
        public static string GetOkCancelIconForState(string stateKey)
        {
            return GetOkCancelIconForState(Preference.GetState(stateKey));
        }
    }
}
