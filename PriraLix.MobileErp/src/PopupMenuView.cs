/*
 * Menu popup that shows its view model's MenuItems as a vertical stack of MenuTemplate buttons
 * inside a scroll view, with a separator below whose visibility follows ButtonsMode. allocatePopup
 * sizes the children to the popup width and gives the scroll all the height above the separator.
 * On the first animated allocation it plays a quick scroll to the last item and back. On Android
 * it blocks removal and flags navigation as in progress until that scroll finishes.
 */
using System;
using System.Linq;
using XamSvg;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace PriraLix.MobileErp
{
    public class PopupMenuView : PopupMenuViewBasic
    {
        protected override View createPopupContent()
        {
            // scrollView and separator are both created here; allocatePopup logs and stops if
            // either is still missing.
            scrollView = new ScrollView
            {
                WidthRequest = PopupWidth,
                Orientation = ScrollOrientation.Vertical
            };
            scrollView.Content = itemsList = createItemList();
            var content = getBasicLayout();
            content.Children.Add(scrollView);

            separator = CreateSeparator(true);
            separator.SetBinding(IsVisibleProperty, "ButtonsMode", converter: SeparatorVisible);
            content.Children.Add(separator);
            return content;
        }



        protected override View createItemList()
        {
            var itemStack = new ItemStack
            {
                WidthRequest = PopupWidth,
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                BackgroundColor = Theme.PopupContentBackgroundColor,
                Padding = 0,
                Spacing = 0,
                IsRTL = false,
                ItemTemplate = new DataTemplate(() =>
                {
                    return new MenuTemplate(this);
                })

            };

            return itemStack;
        }

        protected override void OnBindingContextChanged()
        {
            // The item list gets only MenuItems as its context, set before the base handles the
            // change.
            itemsList.BindingContext = (BindingContext as IPopupViewModel)?.MenuItems;
            base.OnBindingContextChanged();
        }

        public override void DisposeResources()
        {
            base.DisposeResources();
            (itemsList as ItemStack)?.DisposeItemStack();
        }

        private ScrollView scrollView { get; set; } 
        private View separator { get; set; }

        protected override void allocatePopup()
        {
            if (scrollView == null || separator == null)
            {
                Logger.AddMessageToLog($"PopupMenu: allocatePopup views are null");
                return;
            }
            if (scrollView.Content is ItemStack stack)
            {
                foreach (var c in stack.Children)
                {
                    c.WidthRequest = PopupWidth;
                }
            }

            base.allocatePopup();
            // The scroll takes the content height minus the separator, and the separator fills the
            // remaining strip at the bottom.
            CustomLayout.SetLayoutBounds(scrollView, new Rectangle(0, 0, PopupWidth, popupContent.HeightRequest - separator.HeightRequest));

            CustomLayout.SetLayoutBounds(separator, new Rectangle(0, popupContent.HeightRequest - separator.HeightRequest, PopupWidth, separator.HeightRequest));

            // scrollItems is cleared before scrolling, so the hint plays once rather than on every
            // reallocation.
            if (IsAnimated && scrollItems)
            {
                scrollItems = false;
                scrollItemStack();
            }
        }

        public override bool RemovePopupFromView(View view)
        {
            var res =  base.RemovePopupFromView(view);
            // Navigation is marked finished only when the popup was actually removed.
            if (res)
            {
                App.INSTANCE.NavigationInProgress = false;
            }
            return res;
        }

        /// <summary>
        /// While the Android scroll animation runs, the popup cannot be removed.
        /// </summary>
        protected override bool canRemove => !animating && base.canRemove;

        private bool animating { get; set; }
        private void scrollItemStack()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    if (scrollView != null && scrollView.Content != null && scrollView.Content is ItemStack)
                    {
                        // animating is set only on Android, so only there does the scroll block
                        // removal.
                        animating = Device.RuntimePlatform == Device.Android;
                        setNavigationInProgress(true);
                        var last = (scrollView.Content as ItemStack).Children.Last();
                        var first = (scrollView.Content as ItemStack).Children.First();
                        setNavigationInProgress(true);
                        await System.Threading.Tasks.Task.Delay(10);
                        setNavigationInProgress(true);
                        // Jumping to the last item without animation and then animating back to
                        // the first shows that the list scrolls. NavigationInProgress is set again
                        // around each await.
                        await scrollView.ScrollToAsync(last, ScrollToPosition.End, false);
                        setNavigationInProgress(true);
                        await scrollView.ScrollToAsync(first, ScrollToPosition.Start, true);
                        setNavigationInProgress(false);
                        animating = false;
                    }
                }
                catch (Exception ex)
                {
                    Logger.AddErrorToLog(ex);
                }
                finally
                {

                    // animating is reset even when scrolling throws, so removal does not stay
                    // blocked.
                    animating = false;
                }
            });
        }

        private void setNavigationInProgress(bool value)
        {
            if (Device.RuntimePlatform == Device.Android)
            {
                App.INSTANCE.NavigationInProgress = value;
            }
        }

        /// <summary>
        /// False unless the context is a PopupMenuViewModel whose ExecuteAfterClose is set.
        /// </summary>
        public bool ExecuteAfterClose
        {
            get
            {
                var menu = this.BindingContext as PopupMenuViewModel;
                return menu != null && menu.ExecuteAfterClose;
            }
        }
    }
}
