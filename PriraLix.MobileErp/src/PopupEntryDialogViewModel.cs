/*
 * Two variants of the basic text popup, both shown at the top. They differ only in type, and being
 * the editor type is what makes OK and Cancel answer with a PopupEditorAnswer.
 */
namespace PriraLix.MobileErp
{
    public class PopupEntryDialogViewModel : BasicPopupDialogViewModel
    {
        public PopupEntryDialogViewModel()
        {
            Position = PopupPosition.Top;
        }
    }

    public class PopupEditorDialogViewModel : BasicPopupDialogViewModel
    {
        public PopupEditorDialogViewModel()
        {
            Position = PopupPosition.Top;
        }
    }

    struct PopupEditorAnswer
    {
        public string OriginalText { get; set; }
        public string Answer { get; set; }
        public bool IsValid { get; set; }
        internal bool IsOk { get; set; }
        /// <summary>
        /// Gives the text only when the answer is valid; a cancel with changed text gives null.
        /// </summary>
        public override string ToString()
        {
            if (!IsValid) return null;
            return Answer;
        }
    }
}
