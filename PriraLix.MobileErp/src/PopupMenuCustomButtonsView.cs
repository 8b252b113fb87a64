/*
 * Menu popup whose buttons get custom info from PopupMenuCustomButtonsViewModel. Its menu items
 * stay open when tapped and bind TextToDraw to ButtonTextWithIcon, and it sets widthScale to 0.9.
 */
using Xamarin.Forms;
namespace PriraLix.MobileErp
{
    public class PopupMenuCustomButtonsView : PopupMenuView
    {
        public PopupMenuCustomButtonsView()
        {

        }

        protected override void OnBindingContextChanged()
        {

            base.OnBindingContextChanged();
            var vm = BindingContext as PopupMenuCustomButtonsViewModel;
            if (vm != null)
            {
                popupButtons.SetCustomInfo(vm.CustomButtonsInfo);
            }

            // Runs after base.OnBindingContextChanged has passed the menu items to the list, so
            // the templates present at that point are adjusted.
            disableCloseOnTap();
        }

        protected override double widthScale => 0.9;

        private void disableCloseOnTap()
        {
            var templates = (itemsList as ItemStack);
            if (templates != null)
            {
                foreach (var view in templates.Children)
                {
                    var child = view as MenuTemplate;
                    if (child != null)
                    {
                        child.SetButtonCloseOnTap(false);
                        child.SetButtonAdditionalBinding(PopupIconButton.TextToDrawProperty, "ButtonTextWithIcon");
                    }
                }
            }
        }
    }
}
