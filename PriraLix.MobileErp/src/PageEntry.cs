/*
 * An Entry bound to a PageField and tied to the PageCellView that holds it. Whether it can be
 * edited, and whether the keyboard is hidden, are worked out from the field, the page's view
 * model, the platform and the barcode settings. ExecuteCommand waits for any pending page-field
 * task and then runs the page's ItemTappedCmd with the field as its parameter. Setting
 * FieldForceFocus to true focuses the entry through FocusEntry. Dispose clears the parent
 * reference.
 */
using System;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace PriraLix.MobileErp
{
    public class PageEntry : Entry, IDisposable
    {
        public View ParentCell { get; set; }
        public static BindableProperty HasUndoProperty = BindableProperty.Create(nameof(HasUndo), typeof(bool),
            typeof(PageEntry), true, BindingMode.TwoWay);

        public static BindableProperty KeyboardTypeChangedProperty = BindableProperty.Create(nameof(KeyboardTypeChanged), typeof(bool),
            typeof(PageEntry), false, BindingMode.TwoWay);

        public static BindableProperty BorderSizeProperty = BindableProperty.Create(nameof(BorderSize), typeof(double),
            typeof(PageEntry), 0d, BindingMode.TwoWay);

        /// <summary>
        /// Each change runs fieldForceFocusChanged, which acts only when the new value is true.
        /// </summary>
        public static BindableProperty FieldForceFocusProperty = BindableProperty.Create(nameof(FieldForceFocus), typeof(bool),
            typeof(PageEntry), false, BindingMode.TwoWay, null, fieldForceFocusChanged);

        /// <summary>
        /// This property has no change handler. On Android, FocusEntry sets it instead of calling
        /// Focus.
        /// </summary>
        public static BindableProperty ForceFocusProperty = BindableProperty.Create(nameof(ForceFocus), typeof(bool),
            typeof(PageEntry), false, BindingMode.TwoWay, propertyChanged: null);


        public bool HasUndo {
            get { return (bool)GetValue(HasUndoProperty); }
            set { SetValue(HasUndoProperty, value); }
        }

        public bool KeyboardTypeChanged {
            get { return (bool)GetValue(KeyboardTypeChangedProperty); }
            set { SetValue(KeyboardTypeChangedProperty, value); }
        }

        public double BorderSize {
            get { return (double)GetValue(BorderSizeProperty); }
            set { SetValue(BorderSizeProperty, value); }
        }
                
        public virtual bool IsEditable {
            get {
                // All three checks must pass: the parent is a PageCellView in edit mode, the
                // binding context is a PageField, and that field is editable. With a null parent
                // the result is false.
                bool editMode = ParentCell is PageCellView && (ParentCell as PageCellView).IsEditMode;
                PageField pf = BindingContext as PageField;
                return editMode && pf != null && pf.IsEditable;
            }
        }

        /// Tri state:
        /// Old mode, with scroll the entry get focus and you can input. set to false
        /// Barcode scanner with no chooser - open with the field value (don't clear it) and run then won't allow input. set to false
        /// Barcode scanner with chooser - open empty and run then will choose one (according to the mode). set to true.
        /// 
        /// So artificially we need an intermidate mode, the "Wait" mode where the chooser opens first,
        /// and the value is entered from the scanner. This mode is the NoAutoChoose mode.
        public bool NoAutoChoose {
            get {
                // Missing links in the parent, page or view-model chain give false. The result is
                // true only when the view model's NoAutoChoose is set and the field has a
                // non-empty LookupCmd.
                PageViewModel pvm = ((ParentCell as PageCellView)?.ParentPage?.BindingContext as PageViewModel);
                return (pvm?.NoAutoChoose ?? false) && !string.IsNullOrEmpty((BindingContext as PageField)?.LookupCmd);
            }
        }

        public bool HideKeyboard {
            get {
                // Any one of the three conditions is enough to hide the keyboard.
                return ((BindingContext as PageField)?.IsBarcodeOnlyCommand ?? false) ||
                        HideKeyboardForBarcodeDevice || NoAutoChoose;
            }
        }

        private bool HideKeyboardForBarcodeDevice {
            get {
                if (Device.RuntimePlatform != Device.Android) return false;
                PageField pf = BindingContext as PageField;
                // The device command is lowercased before the check. With no field or no command,
                // null is passed.
                return PageField.HideKeyboardIfBarcodeCommand(pf?.DeviceCmd?.ToLower()) && AdvancedSettings.IsBarcodeScannerOrDevice;
            }
        }

        public PageEntry(View parent) {
            OriginalValue = null;
            ParentCell = parent;
        }

        public object OriginalValue { get; set; }

        protected override void OnBindingContextChanged() {
            base.OnBindingContextChanged();
            PageField pf = BindingContext as PageField;
            if (pf != null)
            {
                // Snapshots the field value at bind time. A context that is not a PageField leaves
                // the previous snapshot in place.
                OriginalValue = pf.FieldValue;
            }
            // This is set on every binding change, including when the new context is not a
            // PageField.
            KeyboardTypeChanged = true;
        }

        private const int maxWaitTime = 10;

        public async void ExecuteCommand() {

            ICommand cmd;

            BaseViewModel vm = (ParentCell as PageCellView)?.ParentPage?.BindingContext as BaseViewModel;

            // Other view-model types, or a missing parent chain, make this method do nothing.
            if (vm is PageViewModel || vm is CatalogListViewModel)
            {
                cmd = vm.ItemTappedCmd;
                if (cmd != null && cmd.CanExecute(BindingContext)) 
                {
                    // Pending page-field work finishes first. If a popup is open afterwards, the
                    // tap command is skipped.
                    await (vm?.ContinueAfterPageFieldTaskAsync());

                    if (App.INSTANCE.popupPage == null)
                        cmd.Execute(BindingContext);
                }
            }
        }

        private static void fieldForceFocusChanged(BindableObject obj, object oldValue, object newValue)
        {
            PageEntry entry = obj as PageEntry;
            // A non-bool value is logged and then treated as false.
            if (!(newValue is bool)) Logger.AddMessageToLog("PageEntry fieldForceFocusChanged received not bool value");
            bool force = newValue is bool ? (bool)newValue : false;
            if (entry != null && force)
            {
                // Resets the bound PageField's ForceFocus flag to false before moving focus to the
                // entry.
                if (entry.BindingContext is PageField) (entry.BindingContext as PageField).ForceFocus = false;
                entry.FocusEntry();
            }
        }

        public bool FieldForceFocus {
            get { return (bool)GetValue(FieldForceFocusProperty); }
            set { SetValue(FieldForceFocusProperty, value); }
        }

        public bool ForceFocus
        {
            get { return (bool)GetValue(ForceFocusProperty); }
            set { SetValue(ForceFocusProperty, value); }
        }
        
        public void FocusEntry()
        {
            // On Android, focus goes through the ForceFocus property rather than a direct Focus
            // call.
            if (Device.RuntimePlatform == Device.Android)
            {
                ForceFocus = true;
            }
            else
            {
                Focus();
            }
        }

        public void Dispose() {
            // After this, IsEditable and NoAutoChoose return false and ExecuteCommand does
            // nothing, because the parent chain is gone.
            ParentCell = null;
        }

        public bool IncrementInProgress { get; set; } = false;
    }
}
