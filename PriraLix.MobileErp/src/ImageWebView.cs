/*
 * WebView subclass that adds a two-way bindable string, ManualSource, which defaults to null.
 * PopupImageView binds it to the image address on Android instead of the regular Source.
 */
using Xamarin.Forms;
namespace PriraLix.MobileErp
{
    public class ImageWebView : WebView
    {
        public static BindableProperty ManualSourceProperty
                     = BindableProperty.Create(nameof(ManualSource), typeof(string), typeof(ImageWebView), defaultValue: null, defaultBindingMode: BindingMode.TwoWay);

        public string ManualSource
        {

            get { return (string)GetValue(ManualSourceProperty); }
            set { SetValue(ManualSourceProperty, value); }
        }

    }

}
