/*
 * Drives a modal, centred popup that lists records to choose from. Whenever Items changes, each
 * record is wrapped as a menu Command whose parameter is the record, and MenuItems is rebuilt for
 * the view. Cancel, OK and popup dismissal all resolve the list's task with a null result. The
 * title button erases, the search button shows search, and only cancel buttons are offered.
 */
using PriraLix.MobileErp.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace PriraLix.MobileErp
{
    public class ChooseListViewModel : RecordListViewModel, IPopupViewModel
    {
        private ICommand searchCmd;

        public ChooseListViewModel()
        {
            IsSearchVisible = false;
            IsModal = true;
        }

        public override void Init(object args)
        {
            base.Init(args);
            // The search view is shown only when the arguments are a RecordList.
            if (args is RecordList)
                displaySearchView(true);
            Message = string.Empty;
            // Items are reset only when no search text survives from a previous visit.
            rebuildItems(string.IsNullOrEmpty(SearchText));         //on back button from page we reset the items, but if search text item still in the SearchText
            // Executes the tapped Command's own command with its parameter. This is replaced by
            // LookupCmd whenever updateMenuItems runs.
            ItemTappedCmd = new Command<Command>(c =>
            {
                c.MenuItemCommand.Execute(c.MenuItemCommandParameter);
            });
        }

        protected override void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName.Equals("Items"))
            {
                // Raising MenuItems re-enters this method, but the name check stops any further
                // rebuild.
                MenuItems = updateMenuItems();
                OnPropertyChanged("MenuItems");
            }
        }

        private List<object> updateMenuItems()
        {
            ItemTappedCmd = LookupCmd;
            if (Items == null || Items.Count == 0) return new List<object>();
            // Each record becomes a menu entry titled with its FirstLineText that passes the
            // record to ItemTappedCmd.
            ItemsMenuItemCommand = Items.Select(r => new Command
            {
                MenuItemTitle = r.FirstLineText,
                MenuItemCommand = ItemTappedCmd,
                MenuItemCommandParameter = r,
                IsExpandable = true
            }).ToList();
            return ItemsMenuItemCommand.Cast<object>().ToList();
        }

        public IEnumerable<ICommandMenuItem> ItemsMenuItemCommand { get; private set; }

        public List<object> MenuItems { get; private set; }

        public bool TitleButtonVisible
        {
            get
            {
                return RecList?.DeleteIsVisible ?? false;
            }
        }

        /// <summary>
        /// OK behaves exactly like cancel.
        /// </summary>
        public ICommand OkButtonCommand
        {
            get { return CancelButtonCommand; }
        }

        public ICommand CancelButtonCommand
        {
            get
            {
                // A new command is built on every read, and it completes the list's task with
                // null.
                return new Xamarin.Forms.Command(async () =>
                {
                    await RecList.ReturnResult(null);
                });
            }
        }

        public virtual string SearchButtonIcon
        {
            get => "search";
        }
        public virtual string TitleButtonIcon
        {
            get => "eraser";
        }

        public ICommand RemovePopupCommand { get => CancelButtonCommand; }

        public ICommand TitleButtonCommand { get => EraseCommand; }

        public bool DeleteCommandVisible
        {
            get { return true; }
        }

        public PopupPosition Position
        {
            get => PopupPosition.Center;
        }

        public string Message { get; set; }

        public bool TaskCompleted => RecList.IsTaskCompleted;
        public OkCancelMode ButtonsMode { get => OkCancelMode.Cancel; }
        /// <summary>
        /// Created from ShowSearchCommand on first read and reused afterwards.
        /// </summary>
        public ICommand SearchButtonCommand { get { if (searchCmd == null) searchCmd = ShowSearchCommand; return searchCmd; } }
        public bool SearchButtonIsVisible => true;
    }
}
