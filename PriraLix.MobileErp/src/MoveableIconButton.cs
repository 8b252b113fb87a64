/*
 * Resizes the parent toolbar when a button is dragged vertically. TouchStarted resets the summed
 * movement, TouchMoved grows or shrinks the toolbar after at least 10 units of travel in the
 * allowed direction, and TouchReleased toggles expansion through the expand button or, on iOS,
 * treats a still touch as a tap. The static Moving flag is shared by all instances.
 */
using System;
using Xamarin.Forms;

namespace PriraLix.MobileErp
{
	public class MoveableIconButton : IconButton, IMoveableButton
	{
		private PageToolbar parentbar;
		bool moved;
		/// <summary>
		/// True for a toolbar that is not on top, which inverts the drag direction.
		/// </summary>
		private bool reversed => !parentbar.onTop;
		private bool moveable;
		public static bool Moving = false;
		private bool isdDesignMode => parentbar?.IsDesignMode ?? false;

		public MoveableIconButton(PageToolbar p, bool down, bool canMove)
		{
			this.parentbar = p;
			this.moveable = canMove;
		}

		private const int minDeltaMove = 10;
		private double sumDeltaY = 0;
		public void TouchStarted(double startX, double startY)
		{
			sumDeltaY = 0;

			if(App.INSTANCE.CurrentPage is RecordListView rlw)
			{
				// A collapsed toolbar with a visible expand button is removed as secondary toolbar
				// when a touch begins on a RecordListView.
				if(!parentbar.expanded)
				{
					var expandbtn = parentbar.findExpandButton();
					if(expandbtn != null && expandbtn.IsVisible)
					{
						rlw.RemoveSecondaryToolbar(parentbar);
					}
				}
			}
		}

		public void TouchMoved(double deltaX, double deltaY)
		{
			bool draggingUp = parentbar?.expanded ?? false;
			// In design mode an expanded toolbar only reacts to its expand button.
			if(isdDesignMode && draggingUp)
			{
				var expandBtn = parentbar.findExpandButton();
				if(this != expandBtn)
				{
					return;
				}
			}
			if(!moveable || (Device.RuntimePlatform == Device.Android && this is PageToolbarButton && parentbar.ScrollIsEnabled))
			{
				return;
			}

			Moving = true;
			sumDeltaY += deltaY;
			// For example, moves of 4 and 4 sum to 8 and are ignored; a further 3 reaches 11 and
			// resizes.
			if(Math.Abs(sumDeltaY) < minDeltaMove)
			{
				return;
			}
			// Collapsed top toolbar accepts downward moves and expanded accepts upward; reversed
			// swaps both. A collapsed bottom toolbar with deltaY −12 passes and calls
			// ChangeHeightBy(12, −12).
			var correctDrag = (!reversed && ((!draggingUp && deltaY > 0) || (draggingUp && deltaY < 0))) || (reversed && ((!draggingUp && deltaY < 0) || (draggingUp && deltaY > 0)));
			if(parentbar != null && correctDrag)
			{
				if(reversed)
				{
					deltaY = -deltaY;
				}
				parentbar?.ChangeHeightBy(deltaY, reversed ? -deltaY : 0);
				moved = true;
			}
		}

		public void TouchReleased(bool forceMove = false)
		{
			sumDeltaY = 0;
			var draggingUp = parentbar?.expanded ?? false;
			if(isdDesignMode && draggingUp)
			{
				var expandBtn = parentbar.findExpandButton();
				if(this != expandBtn)
				{
					return;
				}
			}
			moved = forceMove || moved;
			if(Parent is CustomLayout layout && moved)
			{
				layout.TranslateTo(0, 0, 250);
				var expand = parentbar.findExpandButton();
				if(moved && expand != null && expand.Command != null)
				{
					// Button is disabled while the expand command runs.
					IsEnabled = false;
					expand.Command.Execute(expand.CommandParameter);
					IsEnabled = true;
				}
			}
			// On iOS an unmoved touch runs the button's command itself, then reduces the toolbar.
			if(!moved && Device.RuntimePlatform == Device.iOS)
			{
				if(this is PageToolbarButton)
				{
					Command.Execute(CommandParameter);
				}
				parentbar.ReducePageToolbar();
			}
			moved = false;
			Moving = false;
		}
	}
}
