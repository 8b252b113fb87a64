/*
 * Lays a draggable overlay over each view of a parent layout, showing a screenshot of that view,
 * so toolbar commands can be reordered by drag and drop. Layout matches the tracked views to the
 * layout's PageToolbarButton children, then updateLayouts creates or refreshes one overlay per
 * view by index and removeExtraView drops the surplus. Each overlay gets the view's binding
 * context, and the drag handlers pass those Command objects through the drag data to the view
 * model. Dispose or RemoveAndDisposeUpper unhook the handlers and take overlays out of the layout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace PriraLix.MobileErp
{
	public class DraggableClass : IDisposable
	{
		List<PageRecord> records = new List<PageRecord>();
		/// <summary>
		/// Overlay at index i covers views[i]; reuse and trimming both rely on this index pairing.
		/// </summary>
		List<DesignUpperLayout> upperLayouts = new List<DesignUpperLayout>();
		CustomLayout parentLayout;
		internal List<View> views { get; set; }

		public DraggableClass(CustomLayout parent)
		{
			this.parentLayout = parent;
			// All children are taken at first; Layout narrows the list to toolbar buttons once the
			// counts differ.
			UpdateViews(parent.Children?.ToList());
		}
		public void UpdateViews(List<View> views)
		{
			this.views = views;
		}

		internal void Layout()
		{
			if(parentLayout == null)
			{
				return;
			}
			// Filtering by PageToolbarButton leaves out the overlays, which are children of the
			// same layout too.
			var buttons = parentLayout.Children?.Where(c => c is PageToolbarButton);
			if(buttons != null && views != null)
			{
				// For example, 5 tracked views against 4 buttons replaces the list with those 4
				// buttons; equal counts keep the current list.
				if(views.Count() != buttons.Count())
				{
					UpdateViews(buttons.ToList());
				}
			}
			// Not awaited, so Layout returns before the delay ends and before any overlay changes.
			updateLayouts();
		}

		private async Task updateLayouts()
		{
			if(parentLayout == null || views == null)
			{
				return;
			}
			await Task.Delay(200);
			for(int i = 0; i < views.Count; i++)
			{
				View v = views[i];
				// Missing index means a new overlay is built below; otherwise the existing one is
				// refreshed in place.
				DesignUpperLayout upper = upperLayouts.Count > i ? upperLayouts[i] : null;
				Rectangle rect = CustomLayout.GetLayoutBounds(v);
				var isNew = upper == null;
				var bytes = await DependencyService.Get<ISystemMethods>()?.TakeScreenShot(v);
				// The factory opens a new stream over the same byte array each time the image
				// loads; null bytes give no image source.
				var source = bytes != null ? ImageSource.FromStream(() => new System.IO.MemoryStream(bytes)) : null;
				if(isNew)
				{
					upper = new DesignUpperLayout()
					{
						WidthRequest = rect.Width,
						HeightRequest = rect.Height,
					};
					var image = new Image()
					{
						Source = source,
						WidthRequest = rect.Width,
						HeightRequest = rect.Height,
					};
					CustomLayout.SetLayoutBounds(image, new Rectangle(0, 0, rect.Width, rect.Height));
					upper.Children.Add(image);
					// Each overlay is both drag source and drop target; disposeUpperLayout unhooks
					// these same handlers.
					var dragGestureRecognizer = new DragGestureRecognizer { CanDrag = true };
					dragGestureRecognizer.DragStarting += dragStarting;
					upper.GestureRecognizers.Add(dragGestureRecognizer);
					var dropGestureRecognizer = new DropGestureRecognizer { AllowDrop = true };
					dropGestureRecognizer.DragOver += dragOver;
					dropGestureRecognizer.Drop += dropEvent;
					upper.GestureRecognizers.Add(dropGestureRecognizer);
					upperLayouts.Add(upper);
				}
				else
				{
					var child = upper.Children.FirstOrDefault(c => c is Image) as Image;
					if(child != null)
					{
						if(child.WidthRequest != rect.Width)
						{
							child.WidthRequest = rect.Width;
						}
						if(child.HeightRequest != rect.Height)
						{
							child.HeightRequest = rect.Height;
						}
						CustomLayout.SetLayoutBounds(child, new Rectangle(0, 0, rect.Width, rect.Height));
						if(child != null)
						{
							child.Source = source;
						}
					}
				}
				// Dispose clears parentLayout, which can happen during the awaits above, so the
				// loop stops here.
				if(parentLayout == null)
				{
					return;
				}
				// Same bounds as the view, so the overlay sits exactly over it.
				CustomLayout.SetLayoutBounds(upper, rect);
				if(upper.BindingContext != v.BindingContext)
				{
					// The drag handlers read the Command from this binding context.
					upper.BindingContext = v.BindingContext;
				}
				if(!parentLayout.Children.Contains(upper))
				{
					parentLayout.Children.Add(upper);
				}
			}
			removeExtraView();
		}

		/// <summary>
		/// Cancels the drag while the page scrolls; otherwise stores the overlay's Command under
		/// dragSourceProperty for dragOver and dropEvent.
		/// </summary>
		private void dragStarting(object sender, DragStartingEventArgs e)
		{
			if(ContentPage.IsScrolling)
			{
				e.Cancel = true;
				return;
			}
			PageView.ResetDragCells();
			ContentPage.StartAnimationCooldown();
			ContentPage.DesignShowMenu((sender as DragGestureRecognizer)?.Parent as View);
			Command cmd = null;
			if(((sender as DragGestureRecognizer)?.Parent?.BindingContext as Command) is Command command)
			{
				cmd = command;
			}
			if(cmd != null)
			{
				e.Data.Properties["dragSourceProperty"] = cmd;
			}
		}

		private void dragOver(object sender, DragEventArgs e)
		{
			if(e.Data == null || ContentPage.AnimationCooldown)
			{
				return;
			}
			Command cmd = (sender as DropGestureRecognizer)?.Parent?.BindingContext as Command;
			var sourceCmd = e.Data?.Properties?.ContainsKey("dragSourceProperty") == true ? e.Data.Properties["dragSourceProperty"] : null;
			// Hovering any overlay other than the source's one removes the drag menu.
			if((sender as DropGestureRecognizer)?.Parent?.BindingContext != sourceCmd)
			{
				ContentPage.DesignRemoveDragMenu();
			}
			// Only a different Command becomes the destination; it is animated and stored for the
			// drop.
			if(cmd != null && sourceCmd != null && cmd != sourceCmd)
			{
				if((sender as DropGestureRecognizer)?.Parent is DesignUpperLayout layout)
				{
					ContentPage.AnimateViewZoomInZoomOut(layout, 250);
				}
				e.Data.Properties["dragDestinationProperty"] = cmd;
			}
		}

		private void dropEvent(object sender, DropEventArgs e)
		{
			if(ContentPage.AnimationCooldown)
			{
				return;
			}
			var source = e.Data?.Properties?.ContainsKey("dragSourceProperty") == true ? e.Data.Properties["dragSourceProperty"] : null;
			// The drop target's own binding context wins; the destination stored by dragOver is
			// only a fallback.
			var destination = (sender as DropGestureRecognizer)?.Parent?.BindingContext ?? (e.Data?.Properties?.ContainsKey("dragDestinationProperty") == true ? e.Data.Properties["dragDestinationProperty"] : null);
			var vm = getViewModel(parentLayout);
			// Two different commands are exchanged; a source with no destination is added through
			// DesignAddCommand after 200 ms on the main thread.
			if(source != null && destination != null && source != destination && vm != null)
			{
				BaseViewModel.RunAfterDelay(vm.DesignExchangeCommands, source as Command, destination as Command);
			}
			else if(source != null && destination == null && vm != null)
			{
				Task.Run(async () =>
				{
					await Task.Delay(200);
					Device.BeginInvokeOnMainThread(() => vm.DesignAddCommand(source as Command, true));
				});
			}
		}

		/// <summary>
		/// Walks up the parent chain from the layout and returns the first BaseViewModel binding
		/// context, or null at the root.
		/// </summary>
		private BaseViewModel getViewModel(CustomLayout layout)
		{
			if(layout?.BindingContext is BaseViewModel vm)
			{
				return vm;
			}

			Element parent = layout?.Parent;
			while(parent != null)
			{
				if(parent?.BindingContext is BaseViewModel vm1)
				{
					return vm1;
				}
				parent = parent?.Parent;
			}
			return null;
		}

		private void removeExtraView()
		{
			if(parentLayout == null || views == null || upperLayouts == null)
			{
				return;
			}
			var layoutsCount = upperLayouts.Count;
			var viewCount = views.Count;
			// With 5 overlays and 3 views, i runs 3 and 4, removing the last two overlays.
			for(int i = viewCount; i < layoutsCount; i++)
			{
				var last = upperLayouts.Last();
				upperLayouts.Remove(last);
				last.BindingContext = null;
				if(parentLayout.Children.Contains(last))
				{
					parentLayout.Children.Remove(last);
				}
			}
		}

		/// <summary>
		/// Clearing parentLayout also ends a pending updateLayouts at its null checks.
		/// </summary>
		public void Dispose()
		{
			if(records != null)
			{
				records.Clear();
			}
			if(upperLayouts != null)
			{
				foreach(var item in upperLayouts)
				{
					disposeUpperLayout(item);
					if(parentLayout.Children.Contains(item))
					{
						parentLayout.Children.Remove(item);
					}
				}
				upperLayouts.Clear();
			}
			parentLayout = null;
		}

		/// <summary>
		/// Removes one overlay from the layout and the list and unhooks its gesture handlers; a
		/// null layout is ignored.
		/// </summary>
		public void RemoveAndDisposeUpper(DesignUpperLayout layout)
		{
			if(upperLayouts != null && layout != null)
			{
				if(parentLayout.Children.Contains(layout))
				{
					parentLayout.Children.Remove(layout);
				}
				disposeUpperLayout(layout);
				if(upperLayouts.Contains(layout))
				{
					upperLayouts.Remove(layout);
				}
			}
		}

		/// <summary>
		/// Unhooks the handlers added in updateLayouts, then clears gestures and binding context.
		/// </summary>
		private void disposeUpperLayout(DesignUpperLayout layout)
		{
			if(layout == null) return;
			var drag = layout.GestureRecognizers.FirstOrDefault(g => g is DragGestureRecognizer) as DragGestureRecognizer;
			if(drag != null)
			{
				drag.DragStarting -= dragStarting;
			}
			var drop = layout.GestureRecognizers.FirstOrDefault(g => g is DropGestureRecognizer) as DropGestureRecognizer;
			if(drop != null)
			{
				drop.DragOver -= dragOver;
				drop.Drop -= dropEvent;
			}
			layout.GestureRecognizers.Clear();
			layout.BindingContext = null;
		}
	}
}
