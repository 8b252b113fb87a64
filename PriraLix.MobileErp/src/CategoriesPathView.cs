/*
 * Shows a horizontal, scrollable strip of path buttons in the toolbar, one for each item the bound
 * stack holds, and navigates back to the entry whose button is tapped. The constructor builds an
 * ItemStack whose template creates each button, then wraps it in a horizontal scroll view. On each
 * layout pass UpdateWidth sums the measured button widths. Under right-to-left text the strip is
 * shifted right when it is narrower than the view, and when it is wider it is scrolled to its last
 * button (first under right-to-left). A button's command counts how many path entries follow the
 * one matching its title and navigates back that many steps.
 */
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Essentials;

namespace PriraLix.MobileErp
{
	///////////////////////////////////////////////////////////////////////////////////////
	public class CategoriesPathView : CustomLayout
	{	private ItemStack iconItems { get; set; }
		private ItemstackScrollView itemsScroll { get; set; }
		////
		public CategoriesPathView()
		{	// Height should be given to provide the correct height for the iconItems require some heights.
			HeightRequest			= ToolbarView.ButtonSize;
			HorizontalOptions		= LayoutOptions.Fill;
			VerticalOptions			= LayoutOptions.Fill;
			BackgroundColor			= Theme.ToolbarBackgroundColor;
			Padding					= 0;

			// The stack must exist before the scroll view, because it becomes the scroll view's
			// Content.
			iconItems		= createItems();
			itemsScroll		= new ItemstackScrollView { HorizontalOptions = LayoutOptions.FillAndExpand,
														VerticalOptions		= LayoutOptions.FillAndExpand,
														Orientation			= ScrollOrientation.Horizontal,
														HeightRequest		= ToolbarView.ButtonSize,
														Padding				= 0,
														Content				= iconItems };

			Children.Add(itemsScroll);
		}
		///////////////////////////////////////////////////////////////////////////////////
		protected override void OnBindingContextChanged()
		{	base.OnBindingContextChanged();
			////
			foreach (var cv in iconItems.Children.Cast<IconButton>())
				if (string.IsNullOrEmpty(cv.IconName))
					cv.IconSize = 1;
		}
		///////////////////////////////////////////////////////////////////////////////////
		internal new void Dispose()
		{	if (iconItems != null)
				iconItems.DisposeItemStack();
			iconItems		= null;
			////
			if (itemsScroll != null)
				itemsScroll.Content = null;
			// Content is detached before the reference is dropped, so the scroll view no longer
			// holds the disposed stack.
			itemsScroll		= null;
		}
		///////////////////////////////////////////////////////////////////////////////////
		protected override void LayoutChildren(double x, double y, double width, double height)
		{	if (BindingContext == null) return;
			////
			var dlUL = DoNotUpdateLayout;
			// Width changes made in this pass are flagged so they do not start another layout. The
			// earlier flag value is restored afterwards rather than reset to false.
			DoNotUpdateLayout	= true;
			////
			UpdateWidth();
			// For example, under right-to-left with a view 400 wide and a strip 300 wide, the
			// shift is 100, so the buttons sit against the right edge. Otherwise the shift is 0.
			var shift			= Translate.RTL && width > iconItems.WidthRequest ? width - iconItems.WidthRequest : 0;
			SetLayoutBounds(itemsScroll, new Rectangle(shift, 0, width, height));
			////
			iconItems.ReLayoutChildren();
			////
			DoNotUpdateLayout	= dlUL;

			// The base layout runs only after the scroll view's bounds have been set above.
			base.LayoutChildren(x, y, width, height);
			////
			if (iconItems.WidthRequest > width)
				Device.BeginInvokeOnMainThread(async () =>
				{	ContentPage.IsScrolling = true;
					// The scroll is posted to the main thread, so it runs after this layout pass.
					// IsScrolling is set around it.
					await itemsScroll.ScrollToAsync(Translate.RTL ?
													iconItems.Children.First() as Element :
													iconItems.Children.Last() as Element,
													Translate.RTL ? ScrollToPosition.End : ScrollToPosition.Start, true);
					ContentPage.IsScrolling = false;
					ContentPage.DisableScrollingDelayed(500);
				});
		}
		///////////////////////////////////////////////////////////////////////////////////
		public void UpdateWidth()
		{	if (iconItems == null) return;
			var iw		= 0.0;
			// Each button's width is its measured text width plus its icon size plus 5. For
			// example, text 60 and icon 28 give 93.
			foreach (var c in iconItems.Children.Cast<PaddedIconButton>())
			{	c.WidthRequest
					= DependencyService.Get<ISystemMethods>(DependencyFetchTarget.GlobalInstance).MeasureString(c.Text, c.FontFamily, c.FontSize) + c.IconSize + 5;
				iw+= c.WidthRequest;
			}
			// The scroll view and the stack both get the summed width, which LayoutChildren
			// compares with the view width.
			itemsScroll.WidthRequest= iw;
			iconItems.WidthRequest	= iw;
		}
		///////////////////////////////////////////////////////////////////////////////////
		private ItemStack createItems()
		{	var iconItems		= new ItemStack { HeightRequest		= ToolbarView.ButtonSize,
												  Orientation		= StackOrientation.Horizontal,
												  HorizontalOptions	= LayoutOptions.Fill,
												  VerticalOptions	= LayoutOptions.Fill,
												  BackgroundColor	= Theme.ToolbarBackgroundColor,
												  Padding			= 0.0,
												  Spacing			= 0.0,
												  IsRTL				= Translate.RTL,
												  ItemTemplate		= new DataTemplate(() => createPathTemplate()) };
			return iconItems;
		}
		///////////////////////////////////////////////////////////////////////////////////
		private PaddedIconButton createPathTemplate()
		{	var paThumb			= new PaddedIconButton { IconPosition	= IconPosition.Start,
														 BorderWidth	= 0,
														 TintColor		= Theme.IconButtonDefaultTintColor,
														 TextColor		= Theme.ToolbarTitleColor,
														 IconSize		= (int)(ToolbarView.ButtonSize * 0.7),
														 HeightRequest	= ToolbarView.ButtonSize,
														 FontFamily		= Theme.DefaultFontFamily,
														 FontSize		= Theme.ListCellViewFontSize,
														 Padding		= Device.RuntimePlatform == "Android" ? -2 : 0 };
			paThumb.SetDefaultBindings(false);
			// Each tap passes the button's CommandParameter on to pathButtonCommand.
			paThumb.Command		= new Xamarin.Forms.Command(async r => await pathButtonCommand(r));
			// The parameter is bound to MenuItemTitle, so it carries the title of the tapped
			// entry.
			paThumb.SetBinding(Button.CommandParameterProperty, "MenuItemTitle");

			return paThumb;
		}
		///////////////////////////////////////////////////////////////////////////////////
		private async Task pathButtonCommand(object r)
		{	var name	= r is string ? r as string : string.Empty;
			// Nothing happens if the parent's context is not a RecordListViewModel, or if a
			// catalog view model's stopEdit returns false.
			var vm		= Parent.BindingContext as RecordListViewModel;
			if (string.IsNullOrEmpty(name) || vm == null || 
				vm is CatalogListViewModel && await (vm as CatalogListViewModel)?.stopEdit(true, false) == false)
				return;

			var back	= 0;
			// Counts entries from the end until the name matches. For example, with 4 entries and
			// a match at index 1, back is 2. With no match, back equals the count.
			for (var i = vm.CategoriesPathList.Count - 1; i >= 0; i--)
			{	if (name.Equals((vm.CategoriesPathList.ElementAt(i) as CommandLink)?.Name)) break;
				back++;
			}
			App.INSTANCE.NavigateBack(back);
		}
	}
	
	///////////////////////////////////////////////////////////////////////////////////////
	public class CategoriesListView : CatalogListView
	{	///////////////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Adds nothing to CatalogListView. The constructor is empty.
		/// </summary>
		public CategoriesListView()
		{	
		}
	}
}
