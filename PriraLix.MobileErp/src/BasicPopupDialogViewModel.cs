/*
 * Backs a text-entry popup. Init copies the prompt, original text, hint, password flag and barcode
 * flag from a PopupEntryDialogModel argument, and derives the keyboard type and maximum length
 * from the model's field. OK and Cancel both hand a result back through MyModel.ReturnResult. For
 * the editor subclass that result is a PopupEditorAnswer; for other subclasses it is the typed
 * Message on OK and null on Cancel. OnDisappearing drops the binding context and the model's field
 * reference.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace PriraLix.MobileErp
{
    public class BasicPopupDialogViewModel : PopupBaseViewModel
    {
        public Keyboard KeyboardType { get; set; }
        /// <summary>
        /// -1 stands for no length limit; Init overwrites it from the field.
        /// </summary>
        public int TextLength { get; set; } = -1;
        public object ModelContext { get; set; }
        public bool IsPassword { get; set; }
        public bool IsBarcodeInit { get; set; }
        public string Hint { get; set; }
        public string Message { get; set; }
        private string OriginalText { get; set; }

        public BasicPopupDialogViewModel()
        {

        }

        public override void Init(object args = null)
        {
            base.Init(args);
            // Init needs args to be a PopupEntryDialogModel; any other value leaves model null,
            // and reading model.Message on the next lines throws.
            var model = args as PopupEntryDialogModel;
            IsModal = true;
            HasBackButton = false;
            HasFavoriteMenu = false;
            Message = model.Message;
            OriginalText = model.OriginalText;
            IsBarcodeInit = model.IsBarcodeInit;
            Hint = IsBarcodeInit? Translate.getTranslation("barcode_init_hint") : model.Hint;
            IsPassword = model.IsPassword;
            ModelContext = MyModel.BindingContext;
            // Comparing with true treats a missing field as non-numeric, so it gets the default
            // keyboard.
            KeyboardType = model.Field?.IsNumeric == true? Keyboard.Numeric : Keyboard.Default;
            var pageField = model?.Field as PageField;
            // A non-PageField field, or one whose DeviceCmd is "calculator", gets -1 (no limit);
            // any other page field caps the entry at its MaxWidth.
            this.TextLength = pageField != null && !("calculator".Equals(pageField.DeviceCmd)) ? pageField.MaxWidth : -1;
        }

        public override ICommand OkButtonCommand => new Xamarin.Forms.Command(async () => {
            // The runtime type picks the result's shape: editor dialogs answer with an object
            // carrying IsOk true, entry dialogs answer with the text itself.
            if (this is PopupEditorDialogViewModel) await MyModel.ReturnResult(createAnswer(true));
            else  await MyModel.ReturnResult(Message);
        });
        public override ICommand CancelButtonCommand => new Xamarin.Forms.Command(async () => {
            await cancelCommand();
        });
        
        private async System.Threading.Tasks.Task cancelCommand()
        {
            if (this is PopupEditorDialogViewModel) await MyModel.ReturnResult(createAnswer(false));
            else await MyModel.ReturnResult(null);
        }

        private PopupEditorAnswer createAnswer(bool isOk)
        {
            // IsValid is true on OK; on cancel it is true only when the text equals OriginalText.
            // For example, original "abc" cancelled as "abc" is valid, but cancelled as "abd" it
            // is not.
            return new PopupEditorAnswer { Answer = Message, OriginalText = OriginalText, IsOk = isOk, IsValid = isOk || OriginalText?.Equals(Message) == true };
        }

        public override OkCancelMode ButtonsMode => OkCancelMode.OkCancel;
        public override void OnDisappearing()
        {
            base.OnDisappearing();
            ModelContext = null;
            // Clears the field so the model no longer holds it after the popup closes.
            if (MyModel != null && MyModel is PopupEntryDialogModel) (MyModel as PopupEntryDialogModel).Field = null;
        }
    }
}
