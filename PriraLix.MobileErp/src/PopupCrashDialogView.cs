/*
 * A crash report dialog built on PopupDialogView: the base message label is hidden and replaced by
 * a two-bar-high editor bound to EditorText, with the message used as its placeholder. The base
 * search and eraser buttons are repurposed as gallery and attachment buttons whose background
 * colors bind to the view model. The view's own color properties bind to the same view model
 * values, and any change to either schedules a delayed relayout of the popup.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;

using PriraLix.MobileErp.Models;
using PriraLix.MobileErp.Models.DataModel;
using System.Threading.Tasks;


namespace PriraLix.MobileErp
{
    public class PopupCrashDialogView : PopupDialogView
    {
        /// <summary>
        /// Changes raise ButtonColorChanged, which re-runs allocatePopup; the default is the
        /// default Color value.
        /// </summary>
        public static BindableProperty GalleryButtonColorProperty =
BindableProperty.Create("GalleryButtonColor",
                        typeof(Xamarin.Forms.Color),
                        typeof(PopupCrashDialogView), new Xamarin.Forms.Color(), BindingMode.OneWay, null, ButtonColorChanged);

        public Xamarin.Forms.Color GalleryButtonColor
        {
            set
            {
                SetValue(GalleryButtonColorProperty, value);
            }
            get
            {
                return (Xamarin.Forms.Color)GetValue(GalleryButtonColorProperty);
            }
        }
        public static BindableProperty AttachmentButtonColorProperty =
BindableProperty.Create("AttachmentButtonColor",
                        typeof(Xamarin.Forms.Color),
                        typeof(PopupCrashDialogView), new Xamarin.Forms.Color(), BindingMode.OneWay, null, ButtonColorChanged);

        public Xamarin.Forms.Color AttachmentButtonColor
        {
            set
            {
                SetValue(AttachmentButtonColorProperty, value);
            }
            get
            {
                return (Xamarin.Forms.Color)GetValue(AttachmentButtonColorProperty);
            }
        }
        protected PopupEditor editor { get; set; }

        /// <summary>
        /// The cast assumes the base layout is a CustomLayout. Binding this view's color properties
        /// to the view model here is what lets later color changes reach ButtonColorChanged.
        /// </summary>
        protected override View createPopupContent()
        {
            var basicLayout = (CustomLayout)base.createPopupContent();

            editor = new CrashReportPopupEditor
            {
                WidthRequest = PopupWidth
            };
            editor.SetBinding(Editor.TextProperty, "EditorText", BindingMode.TwoWay);
            editor.SetBinding(Editor.PlaceholderProperty, "Message");
            basicLayout.Children.Add(editor);
            messageLbl.IsVisible = false;

            this.SetBinding(GalleryButtonColorProperty, "GalleryButtonColor");
            this.SetBinding(AttachmentButtonColorProperty, "AttachButtonColor");
            return basicLayout;
        }

        /// <summary>
        /// The returned height is the base height plus the editor's, e.g. 120 + 2 × 48 = 216 with a
        /// 48-unit bar.
        /// </summary>
        protected override double getContentHeight(double usedHeight)
        {
            double contentHeight = base.getContentHeight(usedHeight);
            searchButton.SetBinding(VisualElement.BackgroundColorProperty, "GalleryButtonColor");
            eraserButton.SetBinding(VisualElement.BackgroundColorProperty, "AttachButtonColor");
            eraserButton.IconName = "attachment";
            editor.HeightRequest = ToolbarView.BarHeight * 2;
            return contentHeight + editor.HeightRequest;
        }

        /// <summary>
        /// Fixed at half a bar height, so the editor sits right under a short placeholder strip
        /// rather than under a measured message.
        /// </summary>
        protected override double messageLabelHeight { get { return ToolbarView.BarHeight / 2; } }

        protected override void allocatePopup()
        {
            searchButton.IconName = "gallery";
            base.allocatePopup();
            // The editor starts below the message strip and the URI label, inset 2 units on each
            // side; e.g. with a 48-unit bar and a 16-unit URI label it starts at y = 24 + 16 = 40.
            double messageHeight = messageLabelHeight + uriLabel.HeightRequest;
            CustomLayout.SetLayoutBounds(editor, new Rectangle(2, messageHeight,
            PopupWidth - 4, editor.HeightRequest));

        }
        public PopupCrashDialogView() : base()
        {
        }
        /// <summary>
        /// The relayout is posted to the main thread and runs after a 200 ms delay, not inside the
        /// property change callback; bindables of other types are ignored.
        /// </summary>
        private static void ButtonColorChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var appCrash = (bindable as PopupCrashDialogView);
            if (appCrash == null)
                return;
            Device.BeginInvokeOnMainThread(async () =>
            {
                await Task.Delay(200);
                appCrash.allocatePopup();
            });
        }

    }
    /// <summary>
    /// Editor used inside the crash dialog; it passes null as the base editor's constructor
    /// argument.
    /// </summary>
    public class CrashReportPopupEditor : PopupEditor
    {
        public const int BorderSize = 2;
        public CrashReportPopupEditor() : base(null)
        {
        }
    }
}
