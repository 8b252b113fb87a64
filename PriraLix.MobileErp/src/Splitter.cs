/*
 * A thin bar whose drag deltas go to the ISplittable that owns it. Pane moves and move checks go
 * to a TableModeLayout instead.
 */
using Xamarin.Forms;

namespace PriraLix.MobileErp
{
	public class Splitter : BoxView
	{
		private ISplittable parentControl { get; set; }
		public Color PressedColor { get; set; }
		public Color ForegroundColor { get; set; }

		public bool IsHorizontal { get; private set;	}

		public Splitter(ISplittable parent, double thickness, bool isHorizontal = true)
		{
			this.parentControl = parent;
			this.IsHorizontal = isHorizontal;

			PressedColor = Color.FromHex(Theme.IconButtonDefaultPressedBackgroundColor);
			BackgroundColor = Theme.ListSeparatorColor;

			HeightRequest = thickness;

			ForegroundColor = Color.Black;
		}

		/// <summary>
		/// Passes itself as the second argument; with no owner the call does nothing.
		/// </summary>
		public void UpdatePosition(double delta)
		{
			this.parentControl?.UpdatePanesPosition(delta, this);
		}

		public void MovePanePosition(double dx)
		{
			(this.Parent as TableModeLayout)?.MovePanePosition(dx, this);
		}

		/// <summary>
		/// Horizontal splitters, and splitters whose owner is not a TableModeLayout, can always
		/// move. Only vertical splitters owned by a TableModeLayout ask it.
		/// </summary>
		public bool CanMove(double moveBy)
		{
			if (this.IsHorizontal || this.parentControl as TableModeLayout == null)
				return true;

			return (this.parentControl as TableModeLayout)
				     .CanMovePosition(moveBy, this);
		}
	}
}
