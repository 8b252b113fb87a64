/*
 * Shows a menu page whose ListView is bound to a view model's Items and ItemTappedCmd, and
 * switches it into a drag-and-drop design mode when MenuViewModel sends "DesignModeActionMessage"
 * or "RelayoutViewMessage" from the page's own BindingContext. In design mode the list is made
 * transparent. A ScrollView is laid over it, holding one IconButton and one separator per item,
 * with a DesignUpperLayout overlay for each item. Each overlay carries a drag and a drop
 * recognizer and shows a screenshot of its matching button. Buttons and overlays are matched to
 * Items by position, so buttons must be added before overlays look them up. The drag handlers pass
 * the dragged and hovered commands through the "dragSourceProperty" and "dragDestinationProperty"
 * keys of the drag data, and the drop handlers turn these into exchange, delete or add calls on
 * the view model.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using PriraLix.MobileErp.Models;
using CarouselView.FormsPlugin.Abstractions;

namespace PriraLix.MobileErp
{
	/// <summary>
	/// Page that holds the menu list and the design-mode overlay views, and reacts to layout and
	/// design-mode messages from its MenuViewModel.
	/// </summary>
	public class MenuView : ContentPage
	{
		/// <summary>
		/// Starts at the toolbar bar height. ExpandRowHeight can raise it, and OnSizeAllocated puts
		/// it back to the bar height whenever it is larger.
		/// </summary>
		public double MenuHeight { get; private set; } = ToolbarView.BarHeight;

		/// <summary>
		/// Last size passed to LayoutChildren; design code uses it to place the OK/Cancel bar and
		/// to replay layout.
		/// </summary>
		private double prevWidth;
		private double prevHeight;

		/// <summary>
		/// With spacing 0, MenuWidth is exactly the screen width.
		/// </summary>
		private const int spacing = 0;

		/// <summary>
		/// Every recognizer created for an overlay is recorded here so disposeDesignEvents can
		/// later detach its handlers.
		/// </summary>
		List<DragGestureRecognizer> additionalDrag;
		List<DropGestureRecognizer> additionalDrop;

		/// <summary>
		/// Height of the list saved on entering design mode and written back on leaving it; it
		/// stays 0 until design mode has been entered once.
		/// </summary>
		double menuListHeight;

		/// <summary>
		/// Builds the list as the page's child view, then subscribes to both view-model messages.
		/// </summary>
		public MenuView() : base()
		{
			ChildView = createList();
			addRemoveEvents(true);
		}

		protected ListView menuList { get; set; }
		private ScrollView designScrollView { get; set; }

		View createList()
        {
			// iOS recycles cells; other platforms keep one element per row.
			menuList = new ListView(Device.RuntimePlatform == Device.iOS ? ListViewCachingStrategy.RecycleElement :ListViewCachingStrategy.RetainElement)
			{
				IsGroupingEnabled = false,
				RowHeight = startRowHeight
			};

			// Only non-Android platforms get an ItemTemplate here, and each invocation of that
			// template builds a MenuCell through createMenuCell.
			if (Device.RuntimePlatform == Device.Android)
            {
				//Cell template for android is not working with property ItemTemplateProperty we have to use  cellTemplate immeadiately though the spec doesn't say like that
				menuList.VerticalOptions = LayoutOptions.Fill;
				menuList.HorizontalOptions = LayoutOptions.Fill;
			}
			else
			{
				menuList.ItemTemplate = new DataTemplate(() =>
				{
					return createMenuCell(this);
				});
			}
			// Both bindings resolve against BindingContext, so they take effect once a view model
			// with Items and ItemTappedCmd is assigned.
			menuList.SetBinding(ListView.ItemsSourceProperty, "Items");
			menuList.SetBinding(ListView.ItemTappedCommandProperty, "ItemTappedCmd");
			
			// The toolbar colour follows RecordStatus through StatusToColor, which receives this
			// page as its converter parameter.
			Toolbar.SetBinding(View.BackgroundColorProperty, new Binding("RecordStatus", converter: StatusToColor, converterParameter: this));
			return menuList;
		}

		/// <summary>
		/// Returns null for a null view; on non-Android platforms the new cell is also registered
		/// with menuList through AddMenuCells.
		/// </summary>
		private MenuCell createMenuCell(MenuView menuView)
        {
			if (menuView == null)
				return null;

			MenuCell menuCell = new MenuCell(menuView);
			if (Device.RuntimePlatform != Device.Android)
			{
				menuList.AddMenuCells(menuCell);
			}
			return menuCell;
		}

		internal override void ResetPageSize()
		{
			base.ResetPageSize();
		}

		/// <summary>
		/// Every size allocation undoes an earlier ExpandRowHeight: MenuHeight returns to the bar
		/// height and the row height to startRowHeight. After a list reset the cells are flagged
		/// for redraw, and on UWP they are redrawn at once.
		/// </summary>
		protected override void OnSizeAllocated(double width, double height)
		{
			if (MenuHeight > ToolbarView.BarHeight)
			{
				MenuHeight = ToolbarView.BarHeight;
				if (menuList != null)
				{
					menuList.RowHeight = startRowHeight;
				}
			}

			if (listWasReset && menuList != null)
			{
				menuList.RedrawCells = true;
				if (Device.RuntimePlatform == Device.UWP)
					menuList.RedrawListCells();
				
			}

			base.OnSizeAllocated(width, height);
		}

		/// <summary>
		/// Records the size, then clears the static CustomLayout.DoNotUpdateLayout only for the
		/// base layout pass. The previous value is restored afterwards, so callers that set it keep
		/// their setting.
		/// </summary>
		protected override void LayoutChildren(double x, double y, double width, double height)
		{
			prevHeight = height;
			prevWidth = width;
			bool resetLayout = CustomLayout.DoNotUpdateLayout;
			CustomLayout.DoNotUpdateLayout = false;
			base.LayoutChildren(x, y, width, height);
			CustomLayout.DoNotUpdateLayout = resetLayout;
		}

		public double MenuWidth
        {
			get
            {
				// Screen width from the platform service minus twice the spacing; for example, 360
				// stays 360 because spacing is 0.
				return DependencyService.Get<ISystemMethods>().ScreenWidth - spacing * 2;
            }
        }

		private int startRowHeight
		{
			get
			{
				// Truncated sum of MenuHeight and a platform offset. For MenuHeight 48 this gives
				// 48 on Android (48.6 truncated) and 50 elsewhere.
				return (int)(MenuHeight + (Device.RuntimePlatform == Device.Android ? 0.6 : 2)); //with zero there is some hardlines in android between cells, but this, in fact, has -1/2 pixel of spacing also. now it will not look as splitted. i hope
			}
		}

		public int MenuIconSize
        {
			get
            {
				// 60% of MenuHeight, truncated; for example, 48 gives 28 (28.8).
				return (int)(MenuHeight * 0.6);
			}
		}

		public double FontSize
        {
            get
            {
				// Follows the fixed bar height, so it does not grow when ExpandRowHeight raises
				// MenuHeight.
				return ToolbarView.BarHeight / 3;
            }
        }

		/// <summary>
		/// Only grows the rows. The requested height plus 0.6 is truncated (47.5 gives 48), and
		/// nothing happens when the current row height is already at least that. Otherwise the row
		/// height and MenuHeight are both set, and 200 ms later, on the main thread, the list is
		/// flagged to redraw its cells.
		/// </summary>
		internal void ExpandRowHeight(double height)
		{
			int newHeight = (int)(height + 0.6);
			if (menuList != null && menuList.RowHeight < newHeight)
			{
				bool modified = false;
				if (menuList.RowHeight != newHeight)
				{
					menuList.RowHeight = newHeight;
					modified = true;
				}
				if (MenuHeight != newHeight)
				{
					MenuHeight = newHeight;
					modified = true;
				}
				
				if (modified)
				{
					Device.BeginInvokeOnMainThread(async () =>
					{
						await Task.Delay(200);
						menuList.RedrawCells = true;
					});
				}
			}
		}

		/// <summary>
		/// true subscribes to both messages and false unsubscribes from both.
		/// </summary>
		private void addRemoveEvents(bool add)
		{
			addRemoveDesignModeChanges(add);
			addRemoveRelayoutViewEvent(add);
		}

		private void addRemoveRelayoutViewEvent(bool add)
		{
			// Unsubscribing first means repeated calls with true leave exactly one subscription,
			// and a call with false leaves none.
			MessagingCenter.Unsubscribe<MenuViewModel>(this, "RelayoutViewMessage");
			if (add)
			{
				MessagingCenter.Subscribe<MenuViewModel>(this, "RelayoutViewMessage", (sender) =>
				{
					try
					{
						// Messages from any view model other than this page's BindingContext are
						// ignored.
						if (sender == null || sender != BindingContext)
						{
							return;
						}
						// In design mode the design views are refreshed on the main thread in
						// order. Missing buttons are added, the content is resized, colours are
						// reset, and buttons and overlays are rebound. After 100 ms the overlays
						// are refreshed and the page is rebuilt. Outside design mode the overlays
						// are removed and the list is restored.
						if (sender?.DesignModeEnabled ?? false)
						{
							Device.BeginInvokeOnMainThread(async () =>
							{
								updateDesignScrollButtons();
								updateDesignViewSize();
								resetButtonsColor();
								checkBindingsAreCorrect();
								await Task.Delay(100);
								updateDesignUpperView();
								designResetView(sender, true);
							});
						}
						else
						{
							addRemoveUpperViews(false);
							addRemoveDesignViews();
						}
					}
					catch (Exception exc)
					{
						Logger.AddErrorToLog(exc);
					}
				});
			}
		}

		/// <summary>
		/// IconButtons of the design content in child order, or null when there is no design
		/// content. Index i matches Items[i] because updateDesignScrollButtons appends buttons in
		/// item order.
		/// </summary>
		private List<IconButton> designButtons
		{
			get
			{
				CustomLayout layout = this.designScrollView?.Content as CustomLayout;
				if (layout == null)
				{
					return null;
				}
				return layout.Children.Where(ch => ch is IconButton).Cast<IconButton>().ToList();
			}
		}

		/// <summary>
		/// Sizes the design content to MenuWidth by Items.Count × MenuHeight; for example, 5 items
		/// at 48 give 240.
		/// </summary>
		private void updateDesignViewSize()
		{
			if (designScrollView?.Content != null)
			{
				MenuViewModel viewModel = BindingContext as MenuViewModel;
				if (viewModel != null && viewModel.Items != null && menuList != null)
				{
					designScrollView.Content.WidthRequest = MenuWidth;
					designScrollView.Content.HeightRequest = viewModel.Items.Count * MenuHeight;
				}
			}
		}

		/// <summary>
		/// Rebinds buttons, then overlays, to Items by position. Only the first min(children,
		/// items) entries are touched, so extra children keep their old context.
		/// </summary>
		private void checkBindingsAreCorrect()
		{
			List<Command> items = (BindingContext as MenuViewModel)?.Items;
			List<IconButton> buttons = designButtons;
			if (items == null)
			{
				return;
			}
			if (buttons != null)
			{
				for (int i = 0; i < buttons.Count && i < items.Count; i++)
				{
					if (buttons[i].BindingContext != items[i])
					{
						buttons[i].BindingContext = items[i];
					}
				}
			}
			List<View> upperLayouts = (designScrollView?.Content as CustomLayout)?.Children.Where(ch => ch is DesignUpperLayout).ToList();
			if (upperLayouts != null)
			{
				for (int i = 0; i < upperLayouts.Count && i < items.Count; i++)
				{
					if (upperLayouts[i].BindingContext != items[i])
					{
						upperLayouts[i].BindingContext = items[i];
					}
				}
			}
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
		}

		/// <summary>
		/// Handles the design-mode switch. Views are added or removed, colours reset, overlays
		/// refreshed and bindings checked. The design views are then re-laid out, and the layout
		/// pass is replayed with the last recorded size. oldDesignMode holds the view model's
		/// DesignModeEnabled as read when the message arrives.
		/// </summary>
		protected override void addRemoveDesignModeChanges(bool add)
		{
			MessagingCenter.Unsubscribe<MenuViewModel>(this, "DesignModeActionMessage");
			if (add)
			{
				MessagingCenter.Subscribe<MenuViewModel>(this, "DesignModeActionMessage", (sender) =>
				{
					try
					{
						if (sender == null || sender != BindingContext)
						{
							return;
						}
						bool oldDesignMode = (BindingContext as BaseViewModel)?.DesignModeEnabled ?? false;
						addRemoveDesignViews();
						resetButtonsColor();
						updateDesignUpperView();
						checkBindingsAreCorrect();
						addRemoveDesignGestures(oldDesignMode);

						designResetView(sender, false);

						(Content as CustomLayout).ForceLayout();
						okCnacelDesignButtons?.ForceLayout();
						double width = prevWidth;
						double height = prevHeight;

						// LayoutChildren stores the replayed width and height back into prevWidth
						// and prevHeight.
						prevWidth = prevHeight = -1;
						LayoutChildren(0, 0, width, height);
						if (!oldDesignMode)
						{
							DesignRemoveDragMenu();
						}
					}
					catch (Exception exc)
					{
						Logger.AddErrorToLog(exc);
					}
				});
			}
		}

		/// <summary>
		/// With relayout, the binding-context handler is rerun while RebuildingPage is true, and
		/// the layout is then replayed with the saved size before the floating button is placed. In
		/// every case the design floating button is hidden and the design floating buttons are laid
		/// out again.
		/// </summary>
		protected virtual void designResetView(MenuViewModel sender, bool relayout)
		{
			if (relayout)
			{
				var width = prevWidth;
				var height = prevHeight;
				prevWidth = prevHeight = 0;
				RebuildingPage = true;
				this.OnBindingContextChanged();
				RebuildingPage = false;
				prevWidth = prevHeight = 0;
				LayoutChildren(0, 0, width, height);
				ForceLayout();
				layoutFloatingButton(width, height);
			}
			
			DisplayDesignFloatButton(false);
			layoutDesignFloatinButtons();
		}

		protected override void addDesignViews()
        {
			base.addDesignViews();
		}

		private void addRemoveDesignViews()
		{
			//managing visbiility of some elements
			MenuViewModel menuViewModel = BindingContext as MenuViewModel;
			if (menuViewModel != null && Content is CustomLayout relativeLayout)
			{
				if (menuViewModel.DesignModeEnabled)
				{
					// The bar is created once per visit to design mode; leaving design mode drops
					// it so the next visit builds a new one.
					if (okCnacelDesignButtons == null)
					{
						okCnacelDesignButtons = new OkCancelBar(false) { Mode=OkCancelMode.OkCancelSave, HorizontalOptions = LayoutOptions.FillAndExpand };
						okCnacelDesignButtons.SetBinding(IsVisibleProperty, "DesignModeEnabled");
						okCnacelDesignButtons.OkButton.SetBinding(Button.CommandProperty, "DesignOkCommand");
						okCnacelDesignButtons.CancelButton.SetBinding(Button.CommandProperty, "DesignCancelCommand");
					}
					okCnacelDesignButtons.WidthRequest = prevWidth;
					// Pins the bar to the bottom; for example, prevHeight 640 and a 50-high bar
					// give y = 590.
					double y = prevHeight - okCnacelDesignButtons.HeightRequest;

                    CustomLayout.SetLayoutBounds(okCnacelDesignButtons, new Rectangle(0, y, okCnacelDesignButtons.WidthRequest, okCnacelDesignButtons.HeightRequest));
					
					
					var rect = CustomLayout.GetLayoutBounds(menuList);
					menuListHeight = rect.Height;
					// The list and the design scroll share these bounds, shortened by the bar
					// height (for example, 600 becomes 550), so the bar does not cover the last
					// rows.
					var h = menuListHeight - okCnacelDesignButtons.HeightRequest;
					rect = new Rectangle(rect.X, rect.Y, rect.Width, h);


					if (menuList != null)
                    {
						menuList.Opacity = 1;
						menuList.HeightRequest = h;
                    }

					if (designScrollView == null)
						designScrollView = createDesignScroll(rect);
					updateDesignScrollButtons();
					
					updateDesignViewSize();
					if (menuList != null)
                    {
						CustomLayout.SetLayoutBounds(menuList, rect);
                    }
				
					CustomLayout.SetLayoutBounds(designScrollView, rect);
					CustomLayout.SetLayoutBounds(designScrollView.Content, new Rectangle(0, 0, designScrollView.Content.WidthRequest, designScrollView.Content.HeightRequest));
					// The list stays in the layout but is invisible, so the design scroll on the
					// same bounds is what is seen.
					if (menuList != null)
						menuList.Opacity = 0;


					if (!relativeLayout.Children.Contains(okCnacelDesignButtons))
						relativeLayout.Children.Add(okCnacelDesignButtons);

					if (!relativeLayout.Children.Contains(designScrollView))
						relativeLayout.Children.Add(designScrollView);
				}
				else if (!menuViewModel.DesignModeEnabled)
				{
					var rect = CustomLayout.GetLayoutBounds(menuList);
					rect = new Rectangle(rect.X, rect.Y, rect.Width, this.menuListHeight);
					if (menuList != null)
                    {
						menuList.Opacity = 1;
						CustomLayout.SetLayoutBounds(menuList, rect);
						menuList.HeightRequest = menuListHeight;
					}

					if (okCnacelDesignButtons != null && relativeLayout.Children.Contains(okCnacelDesignButtons))
						relativeLayout.Children.Remove(okCnacelDesignButtons);
					if (okCnacelDesignButtons != null)
						okCnacelDesignButtons.BindingContext = null;
					okCnacelDesignButtons = null;


					if (relativeLayout.Children.Contains(designScrollView))
						relativeLayout.Children.Remove(designScrollView);
				}

				// Overlays are built when entering design mode and removed when leaving.
				addRemoveUpperViews(menuViewModel.DesignModeEnabled);

				if (!menuViewModel.DesignModeEnabled)
				{
					CustomLayout layout = designScrollView?.Content as CustomLayout;
					if (layout != null)
					{
						// Clearing buttons and separators here means the next design session
						// rebuilds all of them from index 0.
						layout.Children.Clear();
					}
				}

				ChildView = !menuViewModel.DesignModeEnabled ? menuList : designScrollView;
			}
		}

		/// <summary>
		/// Only appends what is missing. It starts at the current button count, with y = MenuHeight
		/// × count, and adds a button and a separator for each remaining item, bound to that item.
		/// Existing buttons are not rebound or removed here; checkBindingsAreCorrect rebinds them
		/// by position.
		/// </summary>
		private void updateDesignScrollButtons()
		{
			List<IconButton> realButtons = designButtons;
			CustomLayout layout = designScrollView?.Content as CustomLayout;
			if (designScrollView != null)
			{
				MenuViewModel menuViewModel = BindingContext as MenuViewModel;
				if (menuViewModel != null && realButtons != null && layout != null)
				{
					int index = realButtons.Count;
					double y = MenuHeight * index;
					for (; index < menuViewModel.Items.Count; index++)
					{
						IconButton btn = MenuCell.CreateIconButton(this);
						if (Device.RuntimePlatform != Device.iOS)
						{
							// Outside iOS the real buttons are invisible; the overlays show their
							// screenshots instead.
							btn.Opacity = 0;
						}

						if (btn.WidthRequest < 0)
						{
							btn.WidthRequest = MenuWidth;
						}
						if (btn.HeightRequest < 0)
						{
							btn.HeightRequest = MenuHeight;
						}
						// Each button is laid out 0.6 shorter than MenuHeight, and the separator
						// is placed after the button's requested height.
						CustomLayout.SetLayoutBounds(btn, new Rectangle(0, y, btn.WidthRequest, MenuHeight - 0.6));

						BoxView separ = MenuCell.CreateSeparator();
						separ.Color = Theme.PopupSeparatorColor;
						if (separ.WidthRequest < 0)
						{
							separ.WidthRequest = MenuWidth;
						}
						if (separ.HeightRequest < 0)
						{
							separ.HeightRequest = 0.6;
						}
						y += btn.HeightRequest;
						CustomLayout.SetLayoutBounds(separ, new Rectangle(0, y, separ.WidthRequest, separ.HeightRequest));
						y += separ.HeightRequest;

						btn.BindingContext = menuViewModel.Items[index];
						layout.Children.Add(btn);
						layout.Children.Add(separ);
					}
				}
			}
		}

		private ScrollView createDesignScroll(Rectangle rect)
		{
			// Vertical scroll whose content is an empty CustomLayout, sized to the list bounds it
			// will cover.
			ScrollView scroll = new ScrollView { Orientation = ScrollOrientation.Vertical, Padding = 0, VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand, Content = new CustomLayout { VerticalOptions = LayoutOptions.FillAndExpand } };
			scroll.HeightRequest = rect.Height;
			scroll.WidthRequest = rect.Width;
			return scroll;
		}

		private void addRemoveUpperViews(bool add)
		{
			// Does nothing until the design scroll and its content exist.
			if (!(designScrollView?.Content is CustomLayout content))
			{
				return;
			}
			if (add)
			{
				// The gesture lists must exist before overlays are created, because
				// addAdditionalView adds every recognizer to them.
				initGestureLists();
				updateDesignUpperView();
			}
			else
			{
				removeDesignUpperLayouts();
			}
		}

		/// <summary>
		/// First trims surplus overlays. Each remaining overlay is then placed at startRowHeight ×
		/// index across the screen width, bound to its item and given a fresh screenshot. Overlays
		/// are then created for the items still uncovered; for example, 3 overlays and 5 items
		/// reposition 3 and add 2 at indexes 3 and 4.
		/// </summary>
		private void updateDesignUpperView()
		{
			MenuViewModel vm = BindingContext as MenuViewModel;
			if (vm == null || vm.Items == null)
			{
				return;
			}
			designRemoveSpares();

			var children = (designScrollView?.Content as CustomLayout)?.Children.Where(c => c is DesignUpperLayout);
			int index = 0;
			if (children != null)
			{
				foreach (CustomLayout layout in children)
				{
					double y = startRowHeight * index;
					Rectangle rect2 = new Rectangle(0, y, DependencyService.Get<ISystemMethods>().ScreenWidth, startRowHeight);
					CustomLayout.SetLayoutBounds(layout, rect2);
					layout.BindingContext = vm.Items.Count > index ? vm.Items[index] : null;
					addButtonsChildrenToView(layout, index, rect2);
					index++;
				}
			}

			for (; index < vm.Items.Count; index++)
			{
				addAdditionalView(index);
			}
		}

		/// <summary>
		/// Removes the last overlay until the overlay count equals Items.Count, and stops early if
		/// none can be found.
		/// </summary>
		private void designRemoveSpares()
		{
			List<View> children = (designScrollView?.Content as CustomLayout)?.Children.Where(c => c is DesignUpperLayout).ToList();
			MenuViewModel vm = BindingContext as MenuViewModel;
			if (children == null || vm == null || vm.Items == null)
			{
				return;
			}
			int index = children.Count;
			while (index > vm.Items.Count)
			{
				View view = (designScrollView?.Content as CustomLayout)?.Children.LastOrDefault(c => c is DesignUpperLayout);
				if (view == null)
				{
					break;
				}
				index--;
				(designScrollView?.Content as CustomLayout)?.Children.Remove(view);
			}
		}

		private void initGestureLists()
		{
			if (additionalDrag == null)
			{
				additionalDrag = new List<DragGestureRecognizer>();
			}
			if (additionalDrop == null)
			{
				additionalDrop = new List<DropGestureRecognizer>();
			}
		}

		/// <summary>
		/// Strips the recognizers from each overlay before removing it, then detaches the handlers
		/// of every recorded recognizer.
		/// </summary>
		private void removeDesignUpperLayouts()
		{
			CustomLayout customLayout = designScrollView?.Content as CustomLayout;
			List<View> list = customLayout?.Children.Where(c => c is DesignUpperLayout).ToList();
			if (list != null)
			{
				foreach (View item in list)
				{
					item.GestureRecognizers.Clear();
					customLayout.Children.Remove(item);
				}
			}
			disposeDesignEvents();
		}

		/// <summary>
		/// The overlay copies the bounds and binding context of the button at the same index when
		/// one exists. Otherwise its bounds are computed: for index 2 with startRowHeight 50, y =
		/// 100, with MenuWidth width and MenuHeight - 0.6 height. Any failure, including gesture
		/// lists that were never created, is logged rather than thrown.
		/// </summary>
		private void addAdditionalView(int index)
		{
			CustomLayout viewContent = designScrollView?.Content as CustomLayout;
			try
			{
				if (viewContent == null)
				{
					return;
				}
				int y = startRowHeight * index;
				List<View> list = (designScrollView?.Content as CustomLayout)?.Children?.Where((View ch) => ch is IconButton).ToList();
				View existingView = list != null && list.Count > index ? list[index] : null;
				Rectangle rect = existingView == null ? new Rectangle(0, y, MenuWidth, MenuHeight - 0.6) : CustomLayout.GetLayoutBounds(existingView);
				CustomLayout customLayout2 = new DesignUpperLayout
				{
					WidthRequest = rect.Width,
					HeightRequest = rect.Height,
					Margin = new Thickness(0, 0, 0, 0),
					Padding = new Thickness(0, 0, 0, 0)
				};
				DropGestureRecognizer dropLayout = new DropGestureRecognizer
				{
					AllowDrop = true
				};
				// One drag and one drop recognizer per overlay, both recorded so
				// disposeDesignEvents can detach them.
				dropLayout.DragOver += designLayoutDragOver;
				dropLayout.Drop += designLayoutDrop;
				additionalDrop.Add(dropLayout);
				DragGestureRecognizer dragLayout = new DragGestureRecognizer
				{
					CanDrag = true
				};
				dragLayout.DragStarting += designLayoutDragStarting;
				dragLayout.DropCompleted += designLayoutDragCompleted;
				additionalDrag.Add(dragLayout);
				customLayout2.GestureRecognizers.Add(dragLayout);
				customLayout2.GestureRecognizers.Add(dropLayout);
				CustomLayout.SetLayoutBounds(customLayout2, rect);
				viewContent.Children.Add(customLayout2);
				if (existingView != null)
				{
					customLayout2.BindingContext = existingView.BindingContext;
				}
				addButtonsChildrenToView(customLayout2, index, rect);
			}
			catch (Exception exc)
			{
				Logger.AddErrorToLog(exc);
			}
		}

		/// <summary>
		/// Runs on the main thread after 50 ms. It looks up the overlay again as the one bound to
		/// Items[index], rather than using the passed view, and takes the button at the same index.
		/// It copies the button's context to the overlay and shows a platform screenshot of the
		/// button as the overlay's first child. An Image already in that position is reused.
		/// </summary>
		private void addButtonsChildrenToView(CustomLayout view, int index, Rectangle rect)
		{
			if (view == null || index < 0)
			{
				return;
			}
			Device.BeginInvokeOnMainThread(async () =>
			{
				MenuViewModel vm = BindingContext as MenuViewModel;
				await Task.Delay(50);
				List<IconButton> list = designButtons;
				IconButton button = (list != null && index >= 0 && index < list.Count) ? list[index] : null;
				view = ((designScrollView?.Content as CustomLayout)?.Children.FirstOrDefault((View ch) => ch is DesignUpperLayout && vm.Items.Count > index && ch.BindingContext == vm.Items[index])) as CustomLayout;
				if (button != null && view != null)
				{
					if (view.BindingContext != button.BindingContext)
					{
						view.BindingContext = button.BindingContext;
					}
					byte[] bytes = await DependencyService.Get<ISystemMethods>().TakeScreenShot(button);
					// The screenshot is awaited, so design mode may have ended meanwhile; in that
					// case the result is dropped.
					if (!isDesignMode)
					{
						return;
					}
					if (bytes != null && view != null)
					{
						Image img = view?.Children?.FirstOrDefault() as Image;
						bool addImg = img == null;
						if (img == null)
						{
							// Each factory call opens a new MemoryStream over the same bytes, so
							// the source can be read more than once.
							ImageSource source = ImageSource.FromStream(() => new MemoryStream(bytes));
							img = new Image
							{
								Source = source,
								WidthRequest = view.WidthRequest,
								HeightRequest = startRowHeight
							};
						}
						else
						{
							img.Source = ImageSource.FromStream(() => new MemoryStream(bytes));
						}

						CustomLayout.SetLayoutBounds(img, new Rectangle(0, 0, img.WidthRequest, img.HeightRequest));
						if (addImg)
						{
							view.Children.Add(img);
						}
					}
				}
			});
		}

		/// <summary>
		/// Opens design settings for the tapped CommandLink through the page's MenuViewModel.
		/// </summary>
		private void doubleTappedEvent(object sender, EventArgs e)
		{
			if ((sender as BindableObject)?.BindingContext is CommandLink cmd)
			{
				MenuViewModel vm = BindingContext as MenuViewModel;
				if (vm != null)
				{
					vm.OpenSettingsForDesignCommand(cmd, true);
				}
			}
		}

		/// <summary>
		/// Walks up from the recognizer's parent to the nearest DesignUpperLayout. It returns null
		/// if the sender is not a GestureRecognizer or no such ancestor exists.
		/// </summary>
		private DesignUpperLayout getDragParentView(object sender)
		{
			Element parent = null;
			if (sender is GestureRecognizer gesture)
			{
				parent = gesture.Parent;
			}
			while (parent != null && !(parent is DesignUpperLayout))
			{
				parent = parent.Parent;
			}
			return parent as DesignUpperLayout;
		}

		/// <summary>
		/// Cancels drags while scrolling. For an overlay bound to a non-empty Command, it shows the
		/// menu and shows the floating button in add mode if the command is disabled, otherwise in
		/// delete mode. It then stores the command under "dragSourceProperty". Empty commands store
		/// nothing, so DragOver and Drop ignore that drag.
		/// </summary>
		private void designLayoutDragStarting(object sender, DragStartingEventArgs e)
		{
			if (IsScrolling)
			{
				e.Cancel = true;
				return;
			}
			StartAnimationCooldown();
			resetButtonsColor();
			DesignUpperLayout layout = getDragParentView(sender);
			if (layout != null && layout.BindingContext is Command cmd)
			{
				if (BaseViewModel.isEmptyCommand(cmd))
				{
					return;
				}
				DesignShowMenu(layout);
				bool existingInMenu = (BindingContext as MenuViewModel)?.DesignDisabledItem(cmd) == true;
				DisplayDesignFloatButton(existingInMenu, true);
				e.Data.Properties["dragSourceProperty"] = cmd;
			}
		}

		/// <summary>
		/// Restores colours and hides the floating button once any drag ends.
		/// </summary>
		private void designLayoutDragCompleted(object sender, DropCompletedEventArgs e)
		{
			MenuViewModel vm = BindingContext as MenuViewModel;
			if (vm != null)
			{
				resetButtonsColor();
				DisplayDesignFloatButton(addAction: false);
			}
		}

		/// <summary>
		/// Acts only when both source and destination are set and differ. A destination at or past
		/// VisibleItemsCount deletes the source, while anything earlier swaps the two. For example,
		/// with 4 visible items, dropping on index 5 deletes and dropping on index 2 swaps. A
		/// destination not found in Items (-1) takes the swap path.
		/// </summary>
		private void designLayoutDrop(object sender, DropEventArgs e)
		{
			MenuViewModel vm = BindingContext as MenuViewModel;
			if (vm != null)
			{
				e.Handled = true;
				resetButtonsColor();
				object source = e.Data.Properties.ContainsKey("dragSourceProperty") ? e.Data.Properties["dragSourceProperty"] : null;
				object destination = e.Data.Properties.ContainsKey("dragDestinationProperty") ? e.Data.Properties["dragDestinationProperty"] : null;
				if (source != null && destination != null && source != destination)
				{
					if (vm.Items.IndexOf(destination as Command) >= vm.VisibleItemsCount)
					{
						vm.DesignDeleteCommand(source, true);
					}
					else
					{
						vm.DesignExchangeItems(source as Command, destination as Command);
					}
				}
			}
		}

		/// <summary>
		/// Skipped during the animation cooldown, while scrolling, or when the drag carries no
		/// source. The destination key is rewritten, highlighted and animated only when the hovered
		/// command changes, so repeated events over one overlay do not restart the animation.
		/// </summary>
		private void designLayoutDragOver(object sender, DragEventArgs e)
		{
			object sourceCmd = e.Data.Properties.ContainsKey("dragSourceProperty") ? e.Data.Properties["dragSourceProperty"] : null;
			if (AnimationCooldown || IsScrolling || BindingContext == null || sourceCmd == null)
			{
				return;
			}
			DesignRemoveDragMenu();
			resetButtonsColor();
			DesignUpperLayout layout = getDragParentView(sender);
			if (layout != null && layout.BindingContext is Command cmd)
			{
				if (!e.Data.Properties.ContainsKey("dragDestinationProperty") || e.Data.Properties["dragDestinationProperty"] != cmd)
				{
					e.Data.Properties["dragDestinationProperty"] = cmd;
					designHightLightButton(cmd);
					AnimateViewZoomInZoomOut(layout);
				}
			}
		}

		/// <summary>
		/// Colours the first DesignUpperLayout bound to cmd with the drag highlight colour.
		/// </summary>
		private void designHightLightButton(Command cmd)
		{
			CustomLayout layout = designScrollView?.Content as CustomLayout;
			View button = layout?.Children?.FirstOrDefault((View c) => c is DesignUpperLayout cmdBtn && cmdBtn.BindingContext == cmd);
			if (button != null && button.BackgroundColor != BaseViewModel.DragHightlightColor)
			{
				button.BackgroundColor = BaseViewModel.DragHightlightColor;
			}
		}

		/// <summary>
		/// BackgroundColor of main buttons in design mode. Controls colors of cellBackgound, not objects should be deleted from the design
		/// </summary>
		/// <param name="isActive">Drag\Drop is working right now?</param>
		/// <param name="isAddAction">Is action Add command from deleted buttons section</param>
		private void resetButtonsColor(bool isActive = false, bool isAddAction = false)
		{
			int index = 0;
			List<View> items = (this.designScrollView?.Content as CustomLayout)?.Children?.Where((View c) => c is DesignUpperLayout)?.ToList();
			if (items == null)
			{
				return;
			}
			int visibleCnt;

			// Without a MenuViewModel every overlay counts as visible. For example, with 6
			// overlays and VisibleItemsCount 4, indexes 4 and 5 get the disabled colour; the
			// buttons are coloured by the same rule.
			visibleCnt = (BindingContext as MenuViewModel)?.VisibleItemsCount ?? items.Count;

			for (; index < items.Count; index++)
			{
				Color color = index < visibleCnt ? Theme.DefaultBgColor : BaseViewModel.DesignDisabledColor;
				if (items[index].BackgroundColor != color)
				{
					items[index].BackgroundColor = index < visibleCnt ? Theme.DefaultBgColor : BaseViewModel.DesignDisabledColor;
				}
			}
			
			index = 0;
			items = (this.designScrollView?.Content as CustomLayout)?.Children.Where(c => c is IconButton).ToList();
			for (; index < items.Count; index++)
			{
				Color color = index < visibleCnt ? Theme.DefaultBgColor : BaseViewModel.DesignDisabledColor;
				if (items[index].BackgroundColor != color)
				{
					items[index].BackgroundColor = index < visibleCnt ? Theme.DefaultBgColor : BaseViewModel.DesignDisabledColor;
				}
			}
			// The design button UI is put into add state only when a drag is active and it is an
			// add action.
			changeDesignButtonUI(isActive & isAddAction, false);
		}

		/// <summary>
		/// Dropping on the floating button toggles the dragged command: a disabled item is added
		/// back, and any other item is deleted.
		/// </summary>
		private void dropOnDesignFloating(object sender, DropEventArgs e)
		{
			e.Handled = true;
			resetButtonsColor();
			DisplayDesignFloatButton(addAction: false);
			MenuViewModel vm = BindingContext as MenuViewModel;
			if (vm != null && e.Data.Properties.ContainsKey("dragSourceProperty"))
			{
				CommandLink cmdLink = e.Data.Properties["dragSourceProperty"] as CommandLink;
				if (vm.DesignDisabledItem(cmdLink))
				{
					vm.DesignAddCommand(cmdLink, true);
				}
				else
				{
					vm.DesignDeleteCommand(cmdLink, true);
				}
				resetButtonsColor();
			}
		}

		private void dragOverDesignFloating(object sender, DragEventArgs e)
		{
			if (e.Data.Properties.ContainsKey("dragDestinationProperty"))
			{
				// A null destination makes designLayoutDrop treat the drop as having no target.
				e.Data.Properties["dragDestinationProperty"] = null;
			}
			bool isAddAction = false;
			if (e.Data.Properties.ContainsKey("dragSourceProperty"))
			{
				// isAddAction is true when the dragged command is currently disabled.
				isAddAction = (this.BindingContext as MenuViewModel).DesignDisabledItem(e.Data.Properties["dragSourceProperty"] as Command);
			}
			resetButtonsColor(isActive: true, isAddAction: isAddAction);
		}

		private void addRemoveDesignGestures(bool add)
		{
		}

		/// <summary>
		/// Detaches all four handlers from every recorded recognizer. The lists keep their entries,
		/// and detaching a handler that is no longer attached has no effect.
		/// </summary>
		private void disposeDesignEvents()
		{
			if (additionalDrag != null)
			{
				foreach (DragGestureRecognizer dragGesture in additionalDrag)
				{
					dragGesture.DragStarting -= designLayoutDragStarting;
					dragGesture.DropCompleted -= designLayoutDragCompleted;
				}
			}

			if (additionalDrop != null)
			{
				foreach (DropGestureRecognizer dropGesture in additionalDrop)
				{
					dropGesture.DragOver -= designLayoutDragOver;
					dropGesture.Drop -= designLayoutDrop;
				}
			}
		}

		/// <summary>
		/// Adds a command through the view model's parameterless DesignAddCommand; cmdType is not
		/// passed on.
		/// </summary>
		protected override void designAddNewCommand(CommandLinkType cmdType)
		{
			if (BindingContext is MenuViewModel menuViewModel)
			{
				menuViewModel.DesignAddCommand();
			}
		}

		/// <summary>
		/// After base disposal, both message subscriptions are dropped and the overlay gesture
		/// handlers are detached.
		/// </summary>
		public override void DisposeResources()
        {
			base.DisposeResources();
			addRemoveEvents(false);
			disposeDesignEvents();
		}
	}
}
