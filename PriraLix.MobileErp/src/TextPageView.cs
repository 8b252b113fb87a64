/*
 * Shows an HTML source bound to HtmlSource in a WebView that fills the page's optional view area,
 * and lays out the attach-shared-file button whenever that area is sized. On UWP, each time the
 * page appears it injects a stylesheet that adds 24-pixel horizontal padding to the body.
 */
using System;
using Xamarin.Forms;
using System.Threading.Tasks;

namespace PriraLix.MobileErp
{
    /// <summary>
    /// A PageView that shows HTML text in a web view.
    /// </summary>
    internal class TextPageView : PageView
    {
        private const string paddingScript = "var style = document.createElement('style'); style.type = 'text/css'; style.innerHTML = \"body{ padding-left: 24px; padding-right: 24px; }\"; document.getElementsByTagName('Head').item(0).appendChild(style);";
        private WebView webview { get; set; }

        public TextPageView()
        {
            webview = new WebView { VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand };
            webview.SetBinding(WebView.SourceProperty, "HtmlSource");
            optionalView = webview;
        }

        protected override void layoutOptionalView(double availableWidth, double availableHeight)
        {
            // The web view takes the whole available area before the button and base layout run.
            optionalView.WidthRequest = availableWidth;
            optionalView.HeightRequest = availableHeight;
            layoutAttachSharedFileButton();
            base.layoutOptionalView(availableWidth, availableHeight);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (Device.RuntimePlatform == Device.UWP)
            {
                addPadding();
            }
        }

        private void addPadding()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    //HACK: This is a copy-paste of a text page padding but with a delay since it's executed when the page first appears
                    await Task.Delay(50);
                    // Any exception from the delay or the script is swallowed, so a failed
                    // injection only leaves the text unpadded.
                    await webview.EvaluateJavaScriptAsync(paddingScript);
                }
                catch (Exception) { }
            });
        }

        /// <summary>
        /// Tells PageView that this page has no items list.
        /// </summary>
        protected override bool hasItemsList { get { return false; } }
    }
}
