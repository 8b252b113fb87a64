/*
 * Crash-report dialog. The user types a description into EditorText and may attach files through
 * the title and search-slot buttons. OK refuses an empty description with a toast; otherwise it
 * records the description with Logger and answers true. Cancel removes log attachments and answers
 * false. Both attach buttons start in the dialog title colour and switch to the pending-update
 * colour once their command has added a file.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace PriraLix.MobileErp
{
    class PopupCrashDialogViewModel : PopupDialogViewModel
    {
        private string _editorText;
        private ICommand _titleButtonCommand;
        private ICommand _secondaryButtonCommand;
        private Color galleryButtonColor;
        private Color attachButtonColor;

        public override void Init(object args = null)
        {
            base.Init(args);
            GalleryButtonColor = Theme.PopupDialogTitleBackgroundColor;
            AttachButtonColor = Theme.PopupDialogTitleBackgroundColor;
        }

        public string EditorText { get => _editorText; set => SetProperty(ref _editorText, value); }

        public override ICommand CancelButtonCommand => new Xamarin.Forms.Command(async () => {
            // Attachments gathered so far are discarded before the false answer.
            DependencyService.Get<IFileManagement>().RemoveAttachmentsFromLogs();
            await MyModel.ReturnResult(false);
        });

        public override ICommand OkButtonCommand => new Xamarin.Forms.Command(async () => {
            // On empty text the dialog stays open and no result is returned.
            if (string.IsNullOrEmpty(EditorText))
            {
                DependencyService.Get<IToastManager>().ShowToast("text_is_empty_error_message".translateDictKey());
                return;
            }
            Logger.AddCrashDescription(EditorText);
            await MyModel.ReturnResult(true);
        });

        public override ICommand TitleButtonCommand
        {
            get
            {
                // Created once and cached, so every read of the property returns the same command
                // instance.
                if (_titleButtonCommand == null)
                {
                    _titleButtonCommand = new Xamarin.Forms.Command(async () => {
                        // Passes false; the search-slot button passes true and recolours the
                        // gallery button instead of this one.
                        await Peripherals.AddFileToLogs(false);
                        AttachButtonColor = Theme.CardColorUpdatePending;
                    });
                }
                return _titleButtonCommand;
            }
        }
        public override ICommand SearchButtonCommand
        {
            get
            {
                if (_secondaryButtonCommand == null)
                {
                    _secondaryButtonCommand = new Xamarin.Forms.Command(async () => {
                        await Peripherals.AddFileToLogs(true);
                        GalleryButtonColor = Theme.CardColorUpdatePending;
                    });
                }
                return _secondaryButtonCommand;
            }
        }
        public override PopupPosition Position => PopupPosition.Top;
        /// <summary>
        /// The title attach button is hidden on iOS, while the search-slot button is shown on every
        /// platform.
        /// </summary>
        public override bool TitleButtonVisible => Device.RuntimePlatform != Device.iOS;
        public override bool SearchButtonIsVisible => true;

        protected override void InitToolbarItems()
        {
            base.InitToolbarItems();
        }

        public Color GalleryButtonColor { get => galleryButtonColor; set => SetProperty(ref galleryButtonColor, value); }
        public Color AttachButtonColor { get => attachButtonColor; set => SetProperty(ref attachButtonColor, value); }

        public override bool CanConcatMessage => false;
    }
}
