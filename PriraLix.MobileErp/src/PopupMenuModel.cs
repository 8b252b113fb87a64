/*
 * Builds the data for a menu pop-up: the constructor binds every given item to the record and
 * stores where the pop-up sits, and GetViewModelType names the view model that shows it. The
 * subclass reuses that setup but names a custom-buttons view model and carries a CustomButtonsMode
 * that only this assembly can set.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PriraLix.MobileErp
{
    /// <summary>
    /// Menu pop-up; each item gets the record as its command parameter, and commands are made
    /// expandable.
    /// </summary>
    public class PopupMenuModel : PopupBaseModel
    {
        public PopupMenuModel(IEnumerable<ICommandMenuItem> items, string title, Record rec = null, PopupPosition pos = PopupPosition.Center, bool executeAfterClose = false)
        {
            Title = title;
            HasReturnTask = true;
            // With no items, an error is shown and Items, Record and Position stay unset.
            if (items != null && items.Count() > 0)
            {
                Record = rec;
                Items = items;
                foreach (var item in Items)
                {
                    // When rec is left at its default, each item gets null as its parameter.
                    item.MenuItemCommandParameter = Record;
                    if (item is Command)
                    {
                        (item as Command).IsExpandable = true;
                    }
                }
                Position = pos;
            }
            else
            {
                ReturnValue = null;

                App.INSTANCE.ShowError(Translate.getTranslation("no_content_label"), true);
            }

            // Set in both branches, so it holds even when no items were given.
            ExecuteAfterClose = executeAfterClose;
        }

        public Record Record { get; private set; }

        public PopupPosition Position { get; private set; }

        public override Type GetViewModelType() => typeof(PopupMenuViewModel);
    }

    public class PopupMenuCustomButtonsModel : PopupMenuModel
    {
        public OkCancelBarCustomInfo CustomButtonsMode { get; internal set; }

        /// <summary>
        /// No executeAfterClose is passed on, so this model always gets false.
        /// </summary>
        public PopupMenuCustomButtonsModel(IEnumerable<ICommandMenuItem> items, string title, Record rec, PopupPosition pos = PopupPosition.Center) :
            base(items, title, rec, pos)
        { }

        public override Type GetViewModelType() => typeof(PopupMenuCustomButtonsViewModel);
    }
}
