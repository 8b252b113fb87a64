/*
 * Shows a web page, bound to the binding context's Link, inside a bordered frame, with a
 * cancel-only bar below it whose command binds to CancelCommand. The page lays out its children
 * only when its size changes. The frame's height is what is left after the bar and the toolbar.
 * Back presses go to the platform web view through IWebViewActions first, so the web history is
 * walked before the page's own back handling runs.
 */
using Xamarin.Forms;

namespace PriraLix.MobileErp
{
    public class WebLinkView : ContentPage
    {
        public WebLinkView()
        {
            ChildView = createView();

        }

        OkCancelBar button { get; set; }
        View frame { get; set; }

        View createView()
        {
            var layout = new CustomLayout()
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            var webView = new WebView()
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            // The frame is kept in a field because layoutViews resizes it and sets its bounds on
            // every size change.
            frame = new SignatureFrame()
            {
                Content = webView,
                BorderColor = Theme.SignaturePadBorderColor,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = 2
            };

            webView.SetBinding(WebView.SourceProperty, "Link");

            button = createOkCancelButtons();
            button.HorizontalOptions = LayoutOptions.FillAndExpand;

            layout.Children.Add(frame);
            layout.Children.Add(button);

            return layout;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // A null context drops the reference to the bar. A later non-null context creates a
            // fresh bar, and its label is then re-translated.
            if (this.BindingContext == null)
                button = null;
            else if (button == null)
                button = createOkCancelButtons();

            if (button != null)
            {
                button.CancelButton.Text = "back_btn".translateDictKey();
            }
        }

        OkCancelBar createOkCancelButtons()
        {
            var SystemMethods = DependencyService.Get<ISystemMethods>();
            // The bar's width request is the screen width reported by the platform's
            // ISystemMethods.
            var Button = new OkCancelBar(false)
            {
                Mode = OkCancelMode.Cancel,
                IsVisible = true,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                WidthRequest = SystemMethods.ScreenWidth
            };

            Button.CancelButton.SetBinding(Xamarin.Forms.Button.CommandProperty, "CancelCommand");
            Button.CancelButton.Text = "back_btn".translateDictKey();

            return Button;
        }

        double prevWidth { get; set; }
        double prevHeight { get; set; }

        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            // This skips layout passes at an unchanged size. For example, after a pass at 360 by
            // 640, another call at 360 by 640 returns at once, while a rotation to 640 by 360
            // rebuilds.
            if (prevWidth == width && prevHeight == height)
                return;

            prevHeight = height;
            prevWidth = width;

            // Both flags are raised only while layoutViews changes the size requests, and they are
            // lowered again before the base layout pass runs.
            RebuildingPage = true;
            CustomLayout.DoNotUpdateLayout = true;

            layoutViews(width, calculateChildViewHeight(height));

            CustomLayout.DoNotUpdateLayout = false;
            RebuildingPage = false;

            base.LayoutChildren(x, y, width, height);
        }

        void layoutViews(double width, double height)
        {
            frame.WidthRequest = width;
            // The height request subtracts both the bar and the toolbar, but the bounds below
            // subtract only the bar. For example, with height 600, bar 50 and toolbar 40, the
            // request is 510 and the bounds height is 550.
            frame.HeightRequest = height - button.HeightRequest - Toolbar.HeightRequest;

            button.WidthRequest = width;

            CustomLayout.SetLayoutBounds(frame, new Rectangle(0, 0, width, height - button.HeightRequest));
            // This pins the bar to the bottom, with its top at the height minus its own height
            // request.
            CustomLayout.SetLayoutBounds(button, new Rectangle(0, height - button.HeightRequest, width, button.HeightRequest));
        }

        public bool HasInnerNavigateBack()
        {
            // Returns true when the web view stepped back inside the page, so a caller can tell
            // that the back press was consumed.
            return OnBackButtonPressed();
        }

        protected override bool OnBackButtonPressed()
        {
            // Web history is used only while a context is set. Otherwise, or when the web view has
            // no earlier page, the base ContentPage behavior decides.
            if (this.BindingContext != null && DependencyService.Get<IWebViewActions>().CanGoBack())
            {
                DependencyService.Get<IWebViewActions>().GoBack();
                return true;
            }

            else
                return base.OnBackButtonPressed();
        }
    }
}
