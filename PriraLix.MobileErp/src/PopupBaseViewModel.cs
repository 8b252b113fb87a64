/*
 * Common base for popup view models. Init stores the PopupBaseModel passed as args, takes its
 * title and hides the keyboard. Subclasses override the virtual button mode, commands, icons and
 * visibility flags. By default there is no OK/Cancel bar, removing the popup runs the Cancel
 * command, and the menu lists the model's items. Most members read MyModel, so they fail if used
 * before Init has set it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace PriraLix.MobileErp
{
    public class PopupBaseViewModel : BaseViewModel, IPopupViewModel
    {
        public PopupBaseModel MyModel { get; private set; }

        public virtual IEnumerable<ICommandMenuItem> ItemsMenuItemCommand { get => MyModel.Items; }
        public virtual List<object> MenuItems 
        {
            get
            {
                // An empty or missing item set gives null rather than an empty list.
                return ItemsMenuItemCommand == null || ItemsMenuItemCommand.Count() <= 0 ? null : ItemsMenuItemCommand
                .Cast<object>().ToList();
            }
        }

        public virtual PopupPosition Position { get; set; }

        public virtual OkCancelMode ButtonsMode => OkCancelMode.None;

        public virtual ICommand OkButtonCommand => null;

        public virtual ICommand CancelButtonCommand => null;

        /// <summary>
        /// Dismissing the popup falls back to whatever Cancel command a subclass defines, which is
        /// null here.
        /// </summary>
        public virtual ICommand RemovePopupCommand => CancelButtonCommand;

        public virtual bool TaskCompleted => MyModel.IsTaskCompleted;
        public virtual ICommand TitleButtonCommand => null;
        public virtual string TitleButtonIcon => "eraser";
        public virtual bool TitleButtonVisible => false;
        public virtual ICommand SearchButtonCommand => new Xamarin.Forms.Command(() => { });
        public virtual bool SearchButtonIsVisible => false;
        public virtual string SearchButtonIcon => "search";

        public override void Init(object args = null)
        {
            base.Init(args);
            // A non-PopupBaseModel argument leaves MyModel null, and the next line then throws.
            MyModel = args as PopupBaseModel;
            Title = MyModel.Title;
            DependencyService.Get<ISystemMethods>().HideKeyboard();
        }

        public virtual bool CanConcatMessage => false;
        public virtual void AddTextToMessage(string text)
        {

        }

        public Point StartCoordinates => MyModel.StartCoordinates;
    }
}
