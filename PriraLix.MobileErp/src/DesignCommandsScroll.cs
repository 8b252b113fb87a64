/*
 * Lays out, for design mode, a vertical grid of command buttons from the page view model's
 * available scroll commands, covers each button with a screenshot overlay that can be dragged and
 * dropped, and adds a floating plus button at the bottom. UpdateCommandsScrollContent positions
 * the buttons and then starts updateUpperLayouts without awaiting it; that method builds or
 * refreshes the overlays and wires their gestures. dragStarting stores the dragged command under
 * "dragSourceProperty", and dropped or scrollDropEvent read it back to exchange, remove or delete
 * commands on the main thread. RemoveFromParent and Dispose detach handlers and clear all
 * children.
 */
using System;
using System.Threading.Tasks;
using System.Linq;
using System.Collections.Generic;
using PriraLix.MobileErp.Models;
using Xamarin.Forms;

namespace PriraLix.MobileErp
{
	public class DesignCommandsScroll: ScrollView, IDisposable
	{
		/// <summary>
		/// Supplies the view model for command lists and deletes; when null, scrollDropEvent and
		/// UpdateCommandsScrollContent do nothing.
		/// </summary>
		ContentPage pageView;
		/// <summary>
		/// Created lazily by addCommandsButton and reset to null by clearChildren, so a fresh plus
		/// button is built after the layout is cleared.
		/// </summary>
		IconButton designFullListCommands;
		Color textColor = Color.FromHex(Theme.IconButtonDefaultTintColor);

		public DesignCommandsScroll(ContentPage p)
		{
			pageView = p;
			Orientation = ScrollOrientation.Vertical;
			var stack = new CustomLayout()
			{
				BackgroundColor = BaseViewModel.DesignDisabledColor					
			};
			var drop = new DropGestureRecognizer()
			{
				AllowDrop = true
			};
			// Handles drops on the content layout itself rather than on an overlay, which deletes
			// the dragged command.
			drop.Drop += scrollDropEvent;
			stack.GestureRecognizers.Add(drop);
			Content = stack;
		}

		void scrollDropEvent(object sender, DropEventArgs e)
		{
			e.Handled = true;
			// The value is the Command that dragStarting stored; anything that is not a
			// CommandLink is ignored below.
			var cmd = e.Data.Properties.ContainsKey("dragSourceProperty") ? e.Data.Properties["dragSourceProperty"] : null;
			if (pageView != null)
			{
				if (cmd is CommandLink)
				{
					ContentPage.DesignRemoveDragMenu();
					// Swipe commands are removed from their swipe list with FullList as the
					// target; other links go through DesignDeleteCommand with true.
					if ((cmd as CommandLink).LinkType.IsLeftSwipe() || (cmd as CommandLink).LinkType.IsRightSwipe())
					{
						pageView.DisplayDesignFloatButton(false, false);
						var vm = pageView?.BindingContext as RecordListViewModel;
						if (vm != null)
						{
							Device.BeginInvokeOnMainThread (()=> vm.DesignRemoveSwipeCommand(cmd as CommandLink, CommandLinkType.FullList));
						}
					}
					else
					{
						var vm = pageView?.BindingContext as BaseViewModel;
						if (vm != null)
						{
							Device.BeginInvokeOnMainThread (() => vm.DesignDeleteCommand(cmd as CommandLink, true));
						}
					}
				}
			}
		}

		/// <summary>
		/// Adding checks for an existing recognizer of each type first, so calling it on every
		/// refresh never stacks handlers. Removing only detaches the handlers and leaves the
		/// recognizers in the collection.
		/// </summary>
		void addRemoveGesture(DesignUpperLayout up, bool add)
		{
			if (up == null)
				return;
			if (add)
			{
				var drag = (up.GestureRecognizers.FirstOrDefault((g) => { return g is DragGestureRecognizer; })) as DragGestureRecognizer;
				if (drag == null)
				{
					drag = new DragGestureRecognizer()
					{
						CanDrag = true
					};
					drag.DragStarting += dragStarting;
					up.GestureRecognizers.Add(drag);
				}
				var drop = (up.GestureRecognizers.FirstOrDefault((g) => { return g is DropGestureRecognizer; }));
				if (drop == null)
				{
					drop = new DropGestureRecognizer()
					{
						AllowDrop = true
					};
					(drop as DropGestureRecognizer).Drop += dropped;
					(drop as DropGestureRecognizer).DragOver += dragOver;
					up.GestureRecognizers.Add(drop);
				}
			}
			else
			{
				var drag = (up.GestureRecognizers.FirstOrDefault((g) => { return g is DragGestureRecognizer; })) as DragGestureRecognizer;
				if (drag != null)
					drag.DragStarting -= dragStarting;
				var drop = (up.GestureRecognizers.FirstOrDefault((g) => { return g is DropGestureRecognizer; }));
				if (drop != null)
				{
					(drop as DropGestureRecognizer).Drop -= dropped;
					(drop as DropGestureRecognizer).DragOver -= dragOver;
				}
			}
		}

		/// <summary>
		/// Ignored during the animation cooldown; otherwise it zooms the hovered overlay for 250 ms
		/// and resets list cell backgrounds.
		/// </summary>
		void dragOver(object sender, DragEventArgs e)
		{
			if (ContentPage.AnimationCooldown)
				return;
			ContentPage.DesignRemoveDragMenu();
			ContentPage.AnimateViewZoomInZoomOut((sender as DropGestureRecognizer)?.Parent as View, 250);
			ListCell.ResetDesignBackgrounds();
      }

		/// <summary>
		/// The source comes from the drag data. The destination is the overlay's BindingContext,
		/// falling back to "dragDestinationProperty" in the data. A drop onto the same command, or
		/// with either side missing, does nothing.
		/// </summary>
		void dropped(object sender, DropEventArgs e)
		{
			e.Handled = true;
			var vm = BindingContext as BaseViewModel;
			// designCommands is only checked for null, which gates the swipe removal branch.
			var designCommands = vm?.DesignAvailableScrollCommands((vm as RecordListViewModel)?.Items?.FirstOrDefault());
			var source = e.Data?.Properties?.ContainsKey("dragSourceProperty")??false?e.Data.Properties["dragSourceProperty"]:null;
			var dest = (sender as DropGestureRecognizer)?.Parent?.BindingContext;
			if (dest == null)
				dest = e.Data?.Properties?.ContainsKey("dragDestinationProperty") ?? false ? e.Data.Properties["dragDestinationProperty"] : null;
			if (source != null && dest != null && source != dest)
			{
				ContentPage.DesignRemoveDragMenu();
				var rlvm = (vm as RecordListViewModel);
				if (rlvm != null && designCommands != null)
				{
					if ((source as CommandLink) != null)
					{
						if (((source as CommandLink).LinkType.IsLeftSwipe() || (source as CommandLink).LinkType.IsRightSwipe()))
						{                
							// A dragged swipe command is removed using the destination's link
							// type, or FullList when the destination is not a CommandLink. The 200
							// ms delay runs off the UI thread before the change is posted back to
							// the main thread.
							Task.Run(async () => { await Task.Delay(200); Device.BeginInvokeOnMainThread(() => rlvm.DesignRemoveSwipeCommand(source as Command, (dest as CommandLink)?.LinkType??CommandLinkType.FullList)); });
							return;
						}
					}
				}
				// Every other drop exchanges the two commands after the same 200 ms delay.
				Task.Run(async () => { await Task.Delay(200); Device.BeginInvokeOnMainThread(() => vm.DesignExchangeCommands(source as Command, dest as Command)); });
			}
		}

		/// <summary>
		/// Drags are cancelled while the animation cooldown is active, while scrolling, or when the
		/// command has no icon. Otherwise the drag starts the cooldown, shows the design menu
		/// except on UWP, and stores the command for the drop handlers.
		/// </summary>
		void dragStarting(object sender, DragStartingEventArgs e)
		{
			if (ContentPage.AnimationCooldown)
			{
				e.Cancel = true;
				return;
			}
			if (ContentPage.IsScrolling)
			{
				e.Cancel = true;
				return;
			}
			var view = getDragParentView(sender);
			if (view != null)
			{
				var d = view.BindingContext as Command;
				if (d != null)
				{
					if (string.IsNullOrEmpty(d.MenuItemIcon))
					{
						e.Cancel = true;
						return;
					}
					ContentPage.StartAnimationCooldown();
					if(Device.RuntimePlatform != "UWP")
						ContentPage.DesignShowMenu(view);
					e.Data.Properties ["dragSourceProperty"] = d;
				}
			}
		}

		/// <summary>
		/// Walks up the Parent chain from the recognizer to the nearest DesignUpperLayout and
		/// returns null if there is none.
		/// </summary>
		DesignUpperLayout getDragParentView(object sender)
		{
			Element elem = (sender as GestureRecognizer)?.Parent;
			while (elem != null && !(elem is DesignUpperLayout))
				elem = elem.Parent;
			return elem as DesignUpperLayout;
		}

		/// <summary>
		/// Columns per row, one fewer than the toolbar's maximum; for example, a maximum of 4 gives
		/// 3 columns.
		/// </summary>
		int buttonsInLine => PageToolbar.maxItemsInLine - 1;
		/// <summary>
		/// 1.5 times the bar height in portrait and 1.2 times in landscape.
		/// </summary>
		internal static double ItemHeight => ToolbarView.BarHeight * (DependencyService.Get<ISystemMethods>().OrientationPortrait ? 1.5 : 1.2);

		/// <summary>
		/// Buttons are reused by their index among the existing design buttons. New ones are
		/// created only when the command list is longer, and surplus buttons and overlays are
		/// removed first.
		/// </summary>
		internal void UpdateCommandsScrollContent(double viewWidth, double padding, double borderWidth)
		{
			var mainLayout = Content as CustomLayout;
			if (mainLayout != null)
			{
				var vm = pageView?.BindingContext as BaseViewModel;
				if (vm != null)
				{
					var allScrollCommands = vm.DesignAvailableScrollCommands(BindingContext as ListRecord); 
					var existingViews = mainLayout.Children?.Where((c) => { return isDesignButton(c); })?.ToList();
					if (allScrollCommands == null || existingViews == null) return;

					var fontSize = Theme.ListCellViewFontSize * 0.8;
					var top = borderWidth;
					// Example: viewWidth 360, padding 10 and 3 columns give (360 - 40) / 3 =
					// 106.67.
					var width = (viewWidth - padding * (buttonsInLine + 1)) / buttonsInLine;
					var height = ItemHeight;
					var left = 0.0; 
					if (existingViews.Count > allScrollCommands.Count)
					{//delete buttons that doesn't exist in allScrollCommands
						removeExtraButtons(allScrollCommands.Count);
					}

          for (int i = 0; i < allScrollCommands.Count; i++)
          {
            var button = existingViews != null && existingViews.Count > i ? existingViews[i] as IconButton : createButton(width, height, fontSize, i);
            var command = allScrollCommands[i];

            // Every buttonsInLine items a new row starts; with 3 columns, index 3 moves top down
            // by the button height plus borderWidth.
            if (i > 0 && (i % buttonsInLine) == 0)
            {//jump to new line
                top += button.HeightRequest + borderWidth;
            }
            // Column 0 starts at padding, or in RTL at viewWidth - padding - width. Later columns
            // step by width + padding, leftwards in RTL. LTR example: 10, 126.67, 243.33.
            left = (i % buttonsInLine) == 0 ? (Translate.RTL ? viewWidth - padding - width : padding) : left + (Translate.RTL ? -1 : 1) * (width + padding);
            if (left < 0)
              left = 0;
            // Bounds use the button's own size requests, so a reused button keeps the size it was
            // created with.
            CustomLayout.SetLayoutBounds(button, new Rectangle(left, top, button.WidthRequest, button.HeightRequest));
            button.BindingContext = command;
            if (!mainLayout.Children.Contains(button))
              mainLayout.Children.Add(button);
          }

          // The content height is the larger of the scroll's current layout height and the bottom
          // of the last row.
          var children = CustomLayout.GetLayoutBounds(this).Height;
					var size = children > top + ItemHeight ? children : top + ItemHeight;
					Content.HeightRequest = size;
					Content.WidthRequest = viewWidth;
					CustomLayout.SetLayoutBounds(Content, new Rectangle(0, 0, Content.WidthRequest, Content.HeightRequest));
					// Not awaited, so the overlays and the plus button appear after this method
					// has returned.
					updateUpperLayouts();
				}
			}
		}

		bool isDesignButton(View v)
		{
			return (v is IconButton && !(v is FloatingButton));
		}

		/// <summary>
		/// Removes design buttons from index count onward, together with the overlay at the same
		/// index.
		/// </summary>
		void removeExtraButtons(int count)
		{
			var mainLayout = Content as CustomLayout;
			if (mainLayout == null || mainLayout.Children == null || count < 0) return;
			var toDelete = mainLayout.Children?.Where((c) => { return isDesignButton(c); })?.ToList();
			var upperLayoutsToDelete = mainLayout.Children?.Where((c) => { return (c as DesignUpperLayout) != null; })?.ToList();
			while (toDelete != null && count < toDelete.Count)
			{
				var div = toDelete[count];
				if (div != null)
					mainLayout.Children.Remove(div);
				var div2 = upperLayoutsToDelete != null && upperLayoutsToDelete.Count > count ? upperLayoutsToDelete[count] : null;
				if (div2 != null)
					mainLayout.Children.Remove(div2);
				count++;
			}
		}

		/// <summary>
		/// Waits 200 ms and then screenshots each bound button into the overlay at the same index,
		/// creating the overlay when it is missing. A null screenshot is retried once and leaves
		/// the image without a source if it fails again.
		/// </summary>
		async Task updateUpperLayouts()
		{
			View cont = Content;
			var mainLayout = cont as CustomLayout;
			if (mainLayout != null)
			{
				var existingViews = mainLayout.Children?.Where((c) => { return isDesignButton(c); })?.ToList();
				var existingDesignLayouts = mainLayout.Children?.Where((c) => { return c is DesignUpperLayout; })?.ToList();
				if (existingViews == null)
					return;
				await Task.Delay(200);

				for (var i = 0; i < existingViews.Count; i++)
				{
					var btn = existingViews.Count > i ? existingViews[i] as IconButton : null;
					if (btn != null && btn.BindingContext != null && !(btn is FloatingButton))
					{
						var rect = CustomLayout.GetLayoutBounds(btn);

            var bytes = await DependencyService.Get<ISystemMethods>().TakeScreenShot(btn);
            if (bytes == null)
              bytes = await DependencyService.Get<ISystemMethods>().TakeScreenShot(btn);

            var source = bytes != null ? ImageSource.FromStream(() => new System.IO.MemoryStream(bytes)) : null;

						// Overlays are paired with buttons purely by their order among the
						// layout's children.
						var upper = existingDesignLayouts != null && existingDesignLayouts.Count > i ? existingDesignLayouts[i] as DesignUpperLayout : null;
						var existing = upper != null;
						if (upper == null)
						{
							upper = new DesignUpperLayout()
							{
								WidthRequest = rect.Width,
								HeightRequest = rect.Height
							};
							var img = new Image
							{
								Source = source,
								WidthRequest = rect.Width,
								HeightRequest = rect.Height
							};                            
                            CustomLayout.SetLayoutBounds(img, new Rectangle(0, 0, rect.Width, rect.Height));
							upper.Children.Add(img);
						}
						else
						{
							var chevron = upper.Children.FirstOrDefault((c) => c is Image) as Image;
						    if (chevron != null)
						    {
						        chevron.Source = source;
                                CustomLayout.SetLayoutBounds(chevron, new Rectangle(0, 0, rect.Width, rect.Height));
                            }

						}

						CustomLayout.SetLayoutBounds(upper, new Rectangle(rect.X, rect.Y, rect.Width, rect.Height));
                        if (upper.BindingContext != btn.BindingContext)
                        {
                            upper.BindingContext = btn.BindingContext;
						}
						// Called on every pass; the existence checks in addRemoveGesture keep this
						// from duplicating handlers.
						addRemoveGesture(upper, true);
						if (!existing)
							mainLayout.Children.Add(upper);
					}
				}
				// Placed last so its bounds use the content height set by
				// UpdateCommandsScrollContent.
				addCommandsButton(Content.WidthRequest, 5);
			}
		}

		/// <summary>
		/// BackgroundIndex cycles per row: with 3 columns and 4 colours, i = 7 is row 2, which
		/// gives index 2.
		/// </summary>
		IconButton createButton(double width, double height, double fontSize, int i)
		{
			var button = new IconButton()
			{
				WidthRequest = width,
				HeightRequest = height,
				FontSize = (int)fontSize,
				TextColor = textColor,
				TintColor = Theme.IconButtonDefaultTintColor,
				BackgroundIndex = ((i / buttonsInLine) % Theme.BackgroundColors.Count()),
				IconSize = (int)(height * 0.4),
				IconPosition = IconPosition.Top,				
			};
			button.SetDefaultBindings(false);
			return button;
		}

		/// <summary>
		/// Centres the plus button horizontally and places it padding above the bottom of the
		/// content. Example: width 360 and a 48 button give left 156.
		/// </summary>
		void addCommandsButton(double viewWidth, double padding)
		{
			if (designFullListCommands == null)
				designFullListCommands = createAddCommandsButton();
			var mainLayout = Content as CustomLayout;
			if (mainLayout != null)
			{
				double left = viewWidth / 2 - designFullListCommands.WidthRequest / 2;
				double top = Content.HeightRequest - designFullListCommands.HeightRequest - padding;
				CustomLayout.SetLayoutBounds(designFullListCommands, new Rectangle(left, top, designFullListCommands.WidthRequest,
																						designFullListCommands.HeightRequest));
				if (!mainLayout.Children.Contains(designFullListCommands))
					mainLayout.Children.Add(designFullListCommands);
			}
		}

		IconButton createAddCommandsButton()
		{
			var height = ToolbarView.BarHeight;
			return new FloatingButton()
			{
				BackgroundIndex = 0,
				IconName = "plus",
				WidthRequest = height,
				HeightRequest = height,
				FontSize = 14,
				TextColor = textColor,
				TintColor = Theme.IconButtonDefaultTintColor,
				BackgroundColor = Theme.FloatingButtonBackgroundColor,
				IconSize = (int)(height * 0.8),
				IconPosition = IconPosition.Top,
				Command = new Xamarin.Forms.Command( async () =>
				{				  
					await addCommandAfterLastVisible();
				})
			};
		}

    /// <summary>
    /// On a record list, a command is added only when the page is swiped, as Left or Right
    /// according to the current swipe state. A page view model adds a Command; the two checks are
    /// independent.
    /// </summary>
    async Task addCommandAfterLastVisible()
		{
			if (App.INSTANCE.CurrentViewModel is RecordListViewModel)
			{
				var curPageVM = App.INSTANCE.CurrentPage as RecordListView;
				if (curPageVM != null && curPageVM.Swiped)
				{
				  var type = ListCell.currentSwipeState == SwipeState.LeftSwipe ? CommandLinkType.Left : CommandLinkType.Right;
				  await ((RecordListViewModel) App.INSTANCE.CurrentViewModel).DesignAddCommandOfType(type);
				}
			}
			if (App.INSTANCE.CurrentViewModel is PageViewModel)
			{
				await((PageViewModel)App.INSTANCE.CurrentViewModel).DesignAddCommandOfType(CommandLinkType.Command);
			}
		}

		/// <summary>
		/// Detaches from the parent when present and always clears the children, so the instance is
		/// left empty either way.
		/// </summary>
		internal void RemoveFromParent(CustomLayout parent)
		{
			if (parent != null && parent.Children != null && parent.Children.Contains(this))
				parent.Children.Remove(this);
			clearChildren();			
		}

		/// <summary>
		/// Buttons are disposed and overlays have their drag and drop handlers detached. Every
		/// child's BindingContext is cleared before the collection is emptied.
		/// </summary>
		void clearChildren()
		{
			var layout = Content as CustomLayout;
			if (layout != null)
			{
				foreach (var c in layout.Children)
				{
					var btn = c as IconButton;
					if (btn != null)
					{
						btn.DisposeButton();
						
					}
					else
					{
						var up = c as DesignUpperLayout;
						if (up != null)
							addRemoveGesture(up, false);
					}
					c.BindingContext = null;					
				}
				layout.Children.Clear();
				designFullListCommands = null;
			}
		}

		#region IDisposable Support

		/// <summary>
		/// Besides clearing the children, it detaches the content layout's own drop handler and
		/// removes all of its recognizers.
		/// </summary>
		public void Dispose()
		{
			var layout = Content as CustomLayout;
			if (layout != null)
			{
				clearChildren();
				var drop = layout.GestureRecognizers.FirstOrDefault((c) => { return c is DropGestureRecognizer; }) as DropGestureRecognizer;
				if (drop != null)
					drop.Drop -= scrollDropEvent;
				layout.GestureRecognizers.Clear();
				layout.BindingContext = null;				
			}
			BindingContext = null;
		}

		#endregion
	}
}
