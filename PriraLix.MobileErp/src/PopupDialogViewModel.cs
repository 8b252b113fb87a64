/*
 * Standard message dialog. Init copies the message and optional web link details from a
 * PopupDialogModel. Position, button mode, warning flag, custom button info and share text are
 * read live from that model, with defaults when the model is another type: base position, OK only,
 * no warning, no share button. OK answers true and Cancel false. Later messages can be appended
 * through AddTextToMessage until the text passes 500 characters. The title button shares the title
 * and share text, and appears only when share text exists.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using PriraLix.MobileErp.Models;
using Xamarin.Forms;

namespace PriraLix.MobileErp
{
    class PopupDialogViewModel : PopupBaseViewModel
    {
        public PopupDialogViewModel()
        {

        }
        private const int maxMessageLength = 500;

        public override void Init(object args = null)
        {
            base.Init(args);
            var model = args as PopupDialogModel;
            IsModal = true;
            HasBackButton = false;
            HasFavoriteMenu = false;
            if (model != null)
            {
                ContainsWebAddress = model.ContainsWebAddress;
                WebAddressText = model.WebAddressText;
                WebAddressURL = model.WebAddressURL;
                Message = model.Message;
            }
        }
        public bool ContainsWebAddress { get; set; }
        public string WebAddressText { get; set; }
        public string WebAddressURL { get; set; }

        public override PopupPosition Position => MyModel is PopupDialogModel ? (MyModel as PopupDialogModel).Position :
            base.Position;

        public string Message { get; set; }
        public override bool CanConcatMessage => true;
        public override void AddTextToMessage(string text)
        {
            // The length check runs before appending, so one append can overshoot. For example, a
            // 480-character message plus 100 characters of text ends at 582, and every later text
            // is then ignored.
            if (Message != null && Message.Length > maxMessageLength) return;
            Message += "\n\n" + text;
            // Message is a plain property, so the change notification has to be raised by hand.
            OnPropertyChanged(nameof(Message));
        }

        public override bool TitleButtonVisible
        {
            get
            {
                if (!(MyModel is PopupDialogModel model)) return false;
                return !string.IsNullOrEmpty(model.ShareText);
            }
        }
        ICommand titleCommand;
        public override ICommand TitleButtonCommand
        {
            get
            {
                // Cached, so bindings keep receiving the same command instance.
                if (titleCommand == null)
                {
                    titleCommand = new Xamarin.Forms.Command(() => {
                        DependencyService.Get<IFileManagement>().ShareText(Title, TextToShare);
                    });
                }
                return titleCommand;
            }
        }

        public string TextToShare
        {
            get
            {
                if (!(MyModel is PopupDialogModel model)) return null;
                return model.ShareText;
            }
        }

        public override string TitleButtonIcon { get => "share"; }

        public override ICommand OkButtonCommand => new Xamarin.Forms.Command(async () => {
            await MyModel.ReturnResult(true); });
        public override ICommand CancelButtonCommand => new Xamarin.Forms.Command(async () => {
            await MyModel.ReturnResult(false); });
        public override OkCancelMode ButtonsMode => MyModel is PopupDialogModel ? (MyModel as PopupDialogModel).ButtonsMode : OkCancelMode.Ok;

        /// <summary>
        /// This dialog never shows a menu, even when the model has items.
        /// </summary>
        public override List<object> MenuItems => null;

        public bool IsWarning
        {
            get
            {
                if (!(MyModel is PopupDialogModel)) return false;
                return (MyModel as PopupDialogModel).IsWarning;
            }
        }

        public OkCancelBarCustomInfo ButtonsInfo => (MyModel as PopupDialogModel)?.ButtonsInfo;
    }
}
