/*
 * Text entry popup model. It holds a translated title, initial text and entry options, and expects
 * a returned result. SingleLine decides whether a one-line entry or a multi-line editor view model
 * shows it.
 */
using System;

namespace PriraLix.MobileErp
{
    public class PopupEntryDialogModel : PopupBaseModel
    {
        public PopupEntryDialogModel(string title, string message = "", bool singleLine = false, bool isBarcodeInit = false, string originalText = null)
        {
            // An empty or null title is logged and replaced with an empty string before
            // translation.
            if(string.IsNullOrEmpty(title))
            {
                Logger.AddMessageToLog("PopupEntryDialog title is empty", false, false, false);
                title = string.Empty;
            }

            HasReturnTask = true;
            Title = Translate.getTranslation(title);
            SingleLine = singleLine;
            Message = message;
            OriginalText = originalText;
            IsBarcodeInit = isBarcodeInit;
            Items = null;
        }

        public string Message { get; set; }
        public Field Field { get; set; }
        public string Hint { get; set; }
        public bool IsPassword { get; set; }

        /// <summary>
        /// With the default singleLine of false, the multi-line editor view model is used.
        /// </summary>
        public override Type GetViewModelType() => SingleLine ? typeof(PopupEntryDialogViewModel) : typeof(PopupEditorDialogViewModel);

        public bool SingleLine { get; set; }
        public bool IsBarcodeInit { get; set; }
        public string OriginalText { get; set; }
    }
}
