/*
 * Shows one child view for each item in a List<object> binding context, building the children from
 * ItemTemplate. changeItems rebinds the children that already exist and removes surplus ones from
 * the end. It creates missing children by popping freeList first and falling back to the template.
 * While changingItems is set, adding or removing children does not invalidate layout and
 * LayoutChildren does nothing. Afterwards the cached size is reset, so the next layout pass
 * positions every child through LayoutView. A tapped item is forwarded to ItemTappedCommand with
 * that child's binding context as the parameter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace PriraLix.MobileErp
{
	using Models;
	using System.Windows.Input;

	/// <summary>
	/// stack of buttons with binding
	/// to list of commands
	/// </summary>
	public class ItemStack: CustomLayout
	{
		public static readonly BindableProperty ItemTemplateProperty = BindableProperty
			.Create(nameof(ItemTemplate), typeof(DataTemplate), 	typeof(ItemStack), null, BindingMode.TwoWay);
		public DataTemplate ItemTemplate
		{
			get { return (DataTemplate)GetValue(ItemTemplateProperty); }
			set { SetValue(ItemTemplateProperty, value); }
		}

		/// <summary>
		/// The default value is Translate.RTL as read when the type is initialised; the constructor
		/// assigns the current value again.
		/// </summary>
		public static readonly BindableProperty IsRTLProperty = BindableProperty
			.Create(nameof(IsRTL), typeof(bool), typeof(ItemStack), Translate.RTL, BindingMode.TwoWay);
		public bool IsRTL
		{
			get => (bool)GetValue(IsRTLProperty);
			set => SetValue(IsRTLProperty, value);
		}

		Stack<View> freeList;
		/// <summary>
		/// A value of -1 marks the count as stale, so that ItemsCount recomputes it on its next
		/// read.
		/// </summary>
		int itemsCount;

		public ItemStack()
		{
			freeList = new Stack<View>();
			IsRTL = Translate.RTL;
		}

		public static readonly BindableProperty ItemTappedCommandProperty = BindableProperty
			.Create(nameof(ItemTappedCommand), typeof(ICommand), typeof(ItemStack), null, BindingMode.TwoWay);
		public ICommand ItemTappedCommand
		{
			get { return (ICommand)GetValue(ItemTappedCommandProperty); }
			set { SetValue(ItemTappedCommandProperty, value); }
		}

		void itemTapped(object sender, EventArgs e)
		{
			if (ItemTappedCommand != null) {
				// The command parameter is the tapped view's binding context, which is its item;
				// if the sender is not a BindableObject, the parameter is null.
				ItemTappedCommand.Execute(sender is BindableObject ? (sender as BindableObject).BindingContext : null);
			}
		}

		/// <summary>
		/// Walks the views recursively: IconButtons are disposed, layouts are descended into, and
		/// each visited list is cleared at the end. Clearing a layout's Children list removes those
		/// views from that layout.
		/// </summary>
		void DisposeChildren(IList<View> list)
		{
			if (list == null || list.Count == 0)
				return;

			foreach (var i in list)
			{
				if (i is IconButton)
				{
					(i as IconButton).DisposeButton();
				}
				else if (i is Layout<View>)
				{
					DisposeChildren((i as Layout<View>)?.Children);
				}
			}
			list.Clear();
		}

		public void DisposeItemStack()
		{
			// freeList is copied to a list for the walk, so the list that gets cleared is the
			// copy, not the stack itself.
			DisposeChildren(freeList?.ToList());
			DisposeChildren(Children);
		}

		bool changingItems { get; set; }

		/// <summary>
		/// Changes the children to match the bound list. For example, with 5 children and 3 items,
		/// children 4 and 3 are removed and children 0 to 2 are rebound. With 2 children and 4
		/// items, children 0 and 1 are rebound and two new children are added. A null context
		/// removes every child. Removed children also lose their binding context.
		/// </summary>
		protected virtual void changeItems()
		{
			changingItems = true;
			var items = BindingContext as List<object>;
			// The list is copied so that the right-to-left Reverse does not change the bound list;
			// once reversed, the first item is laid out last.
			var menuList = items == null ? null : new List<object>(items);
			if (IsRTL && menuList != null)
				menuList.Reverse();

			var items_count = menuList == null ? 0 : menuList.Count();
			var stack_count = Children == null ? 0 : Children.Count;
			for (var index = stack_count - 1; index >= items_count; index--)
			{
				RemoveChild(GetChild(index));
			}

			for (var index = 0; index < items_count; index++)
			{
				View child;
				if (index < stack_count)
				{
					child = GetChild(index);
					child.BindingContext = menuList.ElementAt(index);
				}
				else
				{
					if (freeList.Count > 0)
						child = freeList.Pop();
					else
						child = ItemTemplate.CreateContent() as View;
					
					// If the template content is not a View, an ArgumentException is thrown; this
					// check also applies to views taken from freeList.
					if (child == null)
						throw new ArgumentException("Template type must derive from View", nameof(ItemTemplate));

					child.BindingContext = menuList.ElementAt(index);
					// Alignment and debug-only greying are applied only to newly added children; a
					// reused child keeps whatever it had before.
					child.HorizontalOptions = IsRTL ? LayoutOptions.EndAndExpand : LayoutOptions.Start;

					var button = child as IconButton;
					if (button != null)
					{
						if ((child?.BindingContext as ICommandMenuItem)?.ValidForDebugModeOnly == true)
						{
							button.TintColor = "bcbcbc";
							button.TextColor = Color.FromHex("bcbcbc");
							button.BackgroundColor = Color.FromHex("ececec");
						}
					}
					AddChild(child);
				}
			}
			changingItems = false;

			// Zeroing the cached size makes the next LayoutChildren run even when the size has not
			// changed.
			prevHeight = prevWidth = 0;
		}

		protected override void OnBindingContextChanged()
		{
			var list = BindingContext as List<object>;
			// A non-null context that is not a List<object> is ignored entirely, so the current
			// children stay as they are.
			if ((BindingContext != null) && (list == null))
				return;

			itemsCount = -1;
			base.OnBindingContextChanged();
			changeItems();
		}

		public int ItemsCount
		{
			get
			{
				if (itemsCount < 0)
					itemsCount = BindingContext == null ? 0 : (BindingContext as List<object>).Count;
				return itemsCount;
			}
		}

		/// <summary>
		/// During changeItems, adding and removing children does not invalidate layout; a single
		/// layout pass follows afterwards instead.
		/// </summary>
		protected override bool ShouldInvalidateOnChildAdded(View child)
		{
			if (changingItems)
				return false;
			return base.ShouldInvalidateOnChildAdded(child);
		}

		protected override bool ShouldInvalidateOnChildRemoved(View child)
		{
			if (changingItems)
				return false;
			return base.ShouldInvalidateOnChildRemoved(child);
		}

		/// <summary>
		/// Returns true when both lists are null, or when the counts match and every bound item
		/// also appears in obj. The comparison is set-based and ignores order, so [a, b] equals [b,
		/// a].
		/// </summary>
		public bool StackEquals(object obj)
		{
			var items = obj as List<object>;
			var menuList = BindingContext as List<object>;
			if (items == null || menuList == null)
				return items == null && menuList == null;

			return ItemsCount == items.Count && 
				!menuList.Except(items).Any();
		}

		public double Spacing { get; set; }

		public StackOrientation Orientation { get; set; }

		protected double prevWidth;
		protected double prevHeight;

		protected override void LayoutChildren(double x, double y, double width, double height)
		{
			// Because && binds tighter than ||, layout is skipped when the size is unchanged since
			// the last pass, or at any time while the items are being rebuilt.
			if (width == prevWidth && height == prevHeight || changingItems)
				return;

			prevWidth = width;
			prevHeight = height;
			LayoutView(width, height);

			base.LayoutChildren(x, y, width, height);
		}

		public void ReLayoutChildren()
		{
			// Clearing only the height is enough, because the skip in LayoutChildren requires both
			// dimensions to match.
			prevHeight = 0;
		}

		protected CommandLinkType getlinkType(View child)
		{
			var menu = (child as BindableObject)?.BindingContext as CommandLink;
			if (menu != null)
				return menu.LinkType;

			// A child whose context is not a CommandLink counts as Single.
			return CommandLinkType.Single;
		}

		public virtual void LayoutView(double width, double height, bool swipe = false)
		{
			// In a vertical stack, or any SwipeItemStack, the top offset is ListCell.BorderWidth
			// on iOS and Spacing elsewhere; a plain horizontal stack starts at the top.
			var padding = Orientation == StackOrientation.Horizontal ? Spacing : 0;
			var vPadding = Orientation == StackOrientation.Vertical || this is SwipeItemStack ?
				Device.RuntimePlatform == Device.iOS ? ListCell.BorderWidth : Spacing : 0;
			// An end-aligned horizontal stack shifts its start right by the free space, assuming
			// every child is as wide as the first. For example, with width 300, three children 80
			// wide and Spacing 5, the start is 5 + 60 = 65, and the children are placed at x = 65,
			// 150 and 235.
			if (Orientation == StackOrientation.Horizontal &&
				(this.HorizontalOptions.Alignment == LayoutOptions.End.Alignment ||
				 this.HorizontalOptions.Alignment == LayoutOptions.EndAndExpand.Alignment) && 
				Children != null && Children.Count > 0 && width > Children.Count * Children[0].WidthRequest)
				padding += width - Children.Count * Children[0].WidthRequest;

			var prevLinkType = CommandLinkType.Single;
			double prevPadding = 0;
			foreach (var child in Children)
			{
				// In swipe mode, a Down link that follows an Up link is placed beneath it. It
				// reuses the previous x and moves down by its own height plus Spacing. The
				// following child still advances from that shared column.
				if (swipe && child.BindingContext is CommandLink)
				{
					var vp = vPadding;
					if (getlinkType(child).IsDown() &&
						prevLinkType.IsUp())
					{
						vp += child.HeightRequest + Spacing;
						padding = prevPadding;
					}

					prevLinkType = getlinkType(child);

					SetLayoutBounds(child, new Rectangle(padding, vp, child.WidthRequest, child.HeightRequest));
				}
				else
				{
					SetLayoutBounds(child, new Rectangle(padding, vPadding, child.WidthRequest, child.HeightRequest));
				}

				prevPadding = padding;

				if (Orientation == StackOrientation.Horizontal)
					padding += Spacing + child.WidthRequest;
				else
					vPadding += Spacing + child.HeightRequest;
			}
		}

		void AddChild(View child)
		{
			Children.Add(child);
		}

		void RemoveChild(View child)
		{
			if (child == null)
				return;

			if (Children.Count > 0)
				try
				{
					Children.Remove(child);
				}
				catch (Exception) { }

			child.BindingContext = null;
		}

		View GetChild(int index)
		{
			return Children.ElementAt(index);
		}

		/// <summary>
		/// whether stack available for display
		/// </summary>
		/// <value><c>true</c> if available; otherwise, <c>false</c>.</value>
		public bool Available
		{
			get
			{
				var items = BindingContext as List<object>;

				return IsVisible && items != null && items.Count > 0;
			}
		}
	}
}
