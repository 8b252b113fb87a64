/*
 * Dialog variant that renders its Message as HTML in a web view. Appended text is joined with two
 * HTML line breaks, and the whole source is rebuilt on each change.
 */
using PriraLix.MobileErp.Models;
using Xamarin.Forms;

namespace PriraLix.MobileErp
{
    class PopupWebviewDialogViewModel : PopupDialogViewModel
    {
        public PopupWebviewDialogViewModel()
        {
        }

        private const string headCode = "<head>";
        private const string headCloseCode = "</head>";
        private const string metaCode = "<meta charset='utf-8' name='viewport' content='initial-scale=1'>";

        public override void Init(object args = null)
        {
            base.Init(args);
            updateWebviewSource();
        }

        public override bool CanConcatMessage => true;
        public override void AddTextToMessage(string text)
        {
            updateWebviewSource(text);
        }

        /// <summary>
        /// Rebuilds the source. If "&lt;head&gt;" occurs after the first character, a UTF-8
        /// viewport meta tag is inserted right after it. A message without "&lt;head&gt;" that
        /// IsRTLString reports as right-to-left is converted with HtmlToText and prefixed with a
        /// head holding that tag.
        /// </summary>
        private void updateWebviewSource(string text = null)
        {
            if (!string.IsNullOrEmpty(text)) Message += "</br></br>" + text;
            OnPropertyChanged(nameof(Message));
            string html = Message;
            int idx = html.IndexOf(headCode, 0);
            if (idx > 0) html = html.Insert(idx + headCode.Length, metaCode);
            else if (idx == -1 && html.IsRTLString())
            {
                html = "<head>" + metaCode + headCloseCode + HtmlToText.ConvertToHtml(html, false, 16);
            }
            WebviewSource = new HtmlWebViewSource { Html = html };
        }

        HtmlWebViewSource _webviewSource;
        public HtmlWebViewSource WebviewSource { get => _webviewSource; set => SetProperty(ref _webviewSource, value); }
    }
}
