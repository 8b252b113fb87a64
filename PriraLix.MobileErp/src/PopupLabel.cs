/*
 * Defines a label for popup dialogs whose font size follows the toolbar bar height. Its text is
 * aligned to the end only for right-to-left layouts off Android, and it carries a padding value
 * rounded to whole device pixels.
 */
using Xamarin.Forms;

namespace PriraLix.MobileErp
{
    public class PopupLabel : Label
    {
        public static BindableProperty IsSingleLineProperty = BindableProperty.Create("IsSingleLine", typeof(bool),
            typeof(PopupLabel),
            false,
            BindingMode.OneWay);

        public double Padding { get; set; }

        public bool IsSingleLine
        {
            get { return ( bool ) GetValue(IsSingleLineProperty); }
            set { SetValue(IsSingleLineProperty, value); }
        }

        public PopupLabel(Color textColor)
        {
            var systemMethods = DependencyService.Get<ISystemMethods>();
            float density = systemMethods.Density;

            this.TextColor = textColor;
            this.FontSize = ToolbarView.BarHeight / 3;
            this.HorizontalOptions = LayoutOptions.FillAndExpand;
            this.HorizontalTextAlignment = Device.RuntimePlatform == Device.Android
                ? TextAlignment.Start
                : Translate.RTL
                    ? TextAlignment.End
                    : TextAlignment.Start;
            this.VerticalTextAlignment = TextAlignment.Center;
            // Half the font size is converted to device pixels, truncated to a whole pixel, then
            // converted back; e.g. font 15 and density 3 give 7.5*3 = 22.5, truncated to 22, so
            // padding is 22/3 ≈ 7.33.
            this.Padding = ( int ) ( ( this.FontSize / 2) * density) / density;
        }
    }
}
