/*
 * Hosts a card-payment web page whose address comes from the binding context's NavigateToURL. It
 * stops any navigation to ok.html or fail.html. It then stores the transaction id from that URL on
 * the view model's record. Success returns to the previous page, and any failure passes the URL to
 * ReturnCommand instead.
 */
using System;
using System.Linq;
using Xamarin.Forms;

namespace PriraLix.MobileErp
{
    public class CCPaymentView : ContentPage
    {

        public CCPaymentView() : base()
        {
            webView = new WebView() { VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand, IsCCPayment = true};
            webView.SetBinding(WebView.SourceProperty, "NavigateToURL");
            webView.Navigating += WebView_Navigating;
            frame = new SignatureFrame()
            {
                Content = webView,
                BorderColor = Theme.SignaturePadBorderColor,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = 5
            };
            ChildView = webView;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            var vm = BindingContext as CCPaymentViewModel;
        }

        double prevWidth { get; set; }
        double prevHeight { get; set; }

        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            // Both sizes start at 0, so the first pass with any non-zero size runs, while a
            // repeated identical size returns without laying out again.
            if (prevWidth == width && prevHeight == height)
                return;
            prevWidth = width;
            prevHeight = height;
            // DoNotUpdateLayout is forced off only around the base call and its earlier value is
            // put back afterwards, so other code sees the flag unchanged.
            var oldVal = CustomLayout.DoNotUpdateLayout;
            CustomLayout.DoNotUpdateLayout = false;

            base.LayoutChildren(x, y, width, height);

            CustomLayout.DoNotUpdateLayout = oldVal;
        }

        private const float padding = 3;

        private SignatureFrame frame { get; set; }
        private WebView webView { get; set; }

        private void WebView_Navigating(object sender, WebNavigatingEventArgs e)
        {
            if (e.Url.Contains("ok.html") || e.Url.Contains("fail.html"))
            {
                // Cancelling keeps the result page from loading in the web view; the URL is
                // handled here instead.
                e.Cancel = true;
                var vm = BindingContext as CCPaymentViewModel;
                if (vm != null)
                {
                    // If the record cannot take a transaction id, or the URL has none, the URL
                    // goes to ReturnCommand and the page stays open; otherwise the page is left.
                    if (!SaveTransactionID(vm, e.Url))
                    {
                        vm.ReturnCommand(e.Url);
                        return;
                    }
                    App.INSTANCE.NavigateBack().ContinueWith((r) =>
                    {
                        ////вернулись назад
                    });
                }
            }
        }

        private bool SaveTransactionID(CCPaymentViewModel vm, string url)
        {

            try
            {
                App.INSTANCE.AddDebugMessage("CCPaymentView: SaveTransactionID");
                var rec = vm?.myModel?.rec as ListRecord;
                if (rec == null)
                {
                    Logger.AddMessageToLog("SaveTransactionID: list record is null. Model name: " + vm?.myModel?.Name, false, false, false);
                    return false;
                }
                var field = rec.FindField("TransactionId");
                if (field == null)
                {
                    Logger.AddMessageToLog("CCPaymentView: SaveTransactionID: field with TransactionId not found: PageName: " + rec.PageName, false, false, false);
                    return false;
                }

                // For example, …/ok.html?PelecardTransactionId=123&s=1 splits into …/ok.html? and
                // 123&s=1, and the next split on & keeps 123; with no & after the id the whole
                // remainder is kept.
                var moreInfo = url.Split(new[] { "PelecardTransactionId=" }, StringSplitOptions.None);
                if (moreInfo == null || moreInfo.Length < 2)
                {
                    Logger.AddMessageToLog("CCPaymentView: SaveTransactionID: url answer is not correct: url: " + url, false, false, false);
                    return false;
                }
                moreInfo = moreInfo[1].Split(new[] { '&' });

                field.PendingValue = moreInfo[0];

                rec.SaveChanges(true);
                return true;
            }
            catch(Exception ex)
            {
                // Any exception, including one from SaveChanges, is logged and reported as false,
                // which sends the caller to ReturnCommand.
                Logger.AddErrorToLog(ex);
            }
            return false;

        }

    }
}
