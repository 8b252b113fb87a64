using System;
namespace PriraLix.MobileErp
{
    /// <summary>
    /// Dialog showing web content; URL text in the message is not stripped.
    /// </summary>
    public class PopupWebviewDialogModel : PopupDialogModel
    {
        public PopupWebviewDialogModel(string message, bool isWarning = false, string title = "message_title", OkCancelMode buttonsMode = OkCancelMode.None) : base(message, isWarning, title, buttonsMode, false)
        { }

        public override Type GetViewModelType() => typeof(PopupWebviewDialogViewModel);
    }
}
