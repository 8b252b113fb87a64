/*
 * Shows a line-count title whose text, alignment, colour and visibility are bound to properties of
 * the binding context. The font size scales with the count-size display setting. Layout places the
 * label at the left or right padding and centres it vertically, and the label narrows when a
 * record list shows its filter.
 */
using Xamarin.Forms;

namespace PriraLix.MobileErp
{
    public class LinesCountBar : TitleBar
    {
        public LinesCountBar():base(false,false)
        {
            BackgroundColor = Theme.ToolbarBackgroundColor;
            titleLabel.FontSize = FontSize;
            titleLabel.SetBinding(Label.HorizontalTextAlignmentProperty, "LinesCountTitle", BindingMode.Default, new MessageAlignmentConverter(), null);
            titleLabel.SetBinding(Label.TextProperty, "LinesCountTitle", BindingMode.Default);
            titleLabel.SetBinding(Label.TextColorProperty, "LinesCountTextColor", BindingMode.Default);
            this.SetBinding(VisualElement.IsVisibleProperty, "LinesCountVisible", BindingMode.Default);
        }
        public static double FontSize
        {
            get
            {
                // Count size with integer value zero gives 0.6, Medium gives 0.8, anything else 1;
                // a toolbar font of 20 at Medium gives 16.
                return ToolbarView.FontSize * ((int)DisplaySettings.CountSize == 0 ? 0.6 : DisplaySettings.CountSize== ViewSize.Medium ? 0.8 : 1);
            }
        }

        protected override void setLayout(bool hsaIcons = true)
        {
            ISystemMethods system = DependencyService.Get<ISystemMethods>();
            // Right-aligned text with screen width 400, label width 100 and padding 10 starts at x
            // 290.
            double x = TextFromRight ? system.ScreenWidth - titleLabel.WidthRequest-padding:padding;
            // Without a requested height the label takes the bar's height, so y becomes 0.
            if(titleLabel.HeightRequest <= 0)
            {
                titleLabel.HeightRequest = HeightRequest;
            }
            // Bar 50 high with label 30 gives y 10; a taller label sits at 0.
            double y = titleLabel.HeightRequest < HeightRequest ? (HeightRequest - titleLabel.HeightRequest) / 2 : 0;
            CustomLayout.SetLayoutBounds(titleLabel, new Rectangle(x, y, titleLabel.WidthRequest, titleLabel.HeightRequest));
        }

        internal void ResetSize()
        {
            // FontSize is recomputed from the current setting on each read.
            titleLabel.FontSize = FontSize;
        }

        protected override void setTitleSize()
        {
            base.setTitleSize();
            RecordListViewModel model = BindingContext as RecordListViewModel;
            if(model != null && model.IsFilterVisible)
            {
                // Takes 1.5 floating-button sizes off the width the base class set.
                titleLabel.WidthRequest -= RecordListView.FloatingButtonSize*1.5;
            }
            
        }
    }
}
