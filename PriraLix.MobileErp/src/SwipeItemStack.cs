using PriraLix.MobileErp.Models;
using Xamarin.Forms;

namespace PriraLix.MobileErp
{
	/// <summary>
	/// Stack of commands with swipe action
	/// </summary>
	public class SwipeItemStack: ItemStack
	{
		double swipeActualWidth { get; set; }

		public SwipeItemStack()
			:base()
		{
			Orientation = StackOrientation.Horizontal;
			Spacing = 1;
			Padding = 0;
		}

		public void ReLayout(double deltaX, double width, double height)
		{
			swipeActualWidth = deltaX;
			ReLayoutChildren();
			LayoutView(width, height);
		}

		bool swipeChanging { get; set; }

		/// <summary>
		/// A child starts a new column unless it is a Down link that directly follows an Up link;
		/// for example, the sequence Single, Up, Down, Single gives 3 columns.
		/// </summary>
		int getColumnCount()
		{
			var count = 0;
			var prevType = CommandLinkType.Single;
			foreach (var child in Children)
			{
				if (!getlinkType(child).IsDown() || !prevType.IsUp())
					count++;

				prevType = getlinkType(child);
			}

			return count;
		}

		public override void LayoutView(double width, double height, bool swipe = false)
		{
			if (swipeChanging)
				return;

			// For example, width 301 with 3 columns and Spacing 1 gives (301 - 1) / 3 - 1 = 99 for
			// each child.
			var itemWidth = (width - Spacing) / getColumnCount() - Spacing;
			for (var index = 0; index < Children.Count; index++)
			{
				var child = Children[index];
				var linkType = getlinkType(child);
				// A child is paired when it is an Up link with a Down link after it, or a Down
				// link with an Up link before it. A paired child gets half the height minus
				// Spacing. A paired button has its icon pushed up, and hides the icon at two text
				// lines when two font sizes plus the icon size exceed a third of the height.
				var pushButtonUp = (linkType.IsUp() && index < Children.Count - 1 && getlinkType(Children[index + 1]).IsDown()) || 
					(linkType.IsDown() && index > 0 && getlinkType(Children[index - 1]).IsUp());
				var button = child as IconButton;
				if (button != null)
				{
					button.Padding = new Thickness(2, button.PaddingFromTop, 2, 0);
					button.PushIconUp = pushButtonUp;
					if (pushButtonUp && 2 * button.FontSize + button.IconSize > height / 3)
						button.TextLinesToHideIcon = 2;
				}

				child.HeightRequest = height - ListCell.BorderWidth - (Device.RuntimePlatform == Device.iOS ? Spacing : 0);
				child.WidthRequest = itemWidth;
				if (pushButtonUp)
					child.HeightRequest = child.HeightRequest / 2 - Spacing;
			}
			base.LayoutView(width, height, true);
			// Clears a static flag on CustomLayout after every layout pass that is not skipped.
			CustomLayout.DoNotUpdateLayout = false;
		}
	}
}
