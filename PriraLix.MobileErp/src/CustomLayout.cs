using System;
using Xamarin.Forms;
namespace PriraLix.MobileErp
{
	/// <summary>
	/// Custom layout places its children at bounds that are calculated elsewhere.
	/// This layout does not run layout calculations, therefore its children sizes must be set using the
	/// static method SetLayoutBounds.
	/// </summary>
	public class CustomLayout : Layout<View>
	{
		#region Variables

		/// <summary>
		/// The BindableProperty behind the attached property called LayoutBounds.
		/// This property allows us to decide where a child view should be placed.
		/// </summary>
		public static readonly BindableProperty LayoutBoundsProperty =
			BindableProperty.CreateAttached("LayoutBounds", typeof(Rectangle), typeof(CustomLayout), new Rectangle(0,0,-1,-1),BindingMode.OneWay);

		/// <summary>
		/// Call this method when the region of a view should be changed in the parent layout.
		/// </summary>
		public static void SetLayoutBounds(BindableObject obj, Rectangle bounds)
		{
			// A null target is ignored rather than throwing, so callers may pass children that
			// were never created.
			if (obj == null)
				return;

			var oldBounds = (Rectangle)obj.GetValue(LayoutBoundsProperty);

			// Writing only on change avoids raising property-changed and relayout when the bounds
			// are the same.
			if (!bounds.Equals(oldBounds))
				obj.SetValue(LayoutBoundsProperty, bounds);
		}

		/// <summary>
		/// Zero-sized bounds hide each given view in a CustomLayout; null entries are skipped by
		/// SetLayoutBounds.
		/// </summary>
		public static void SetEmptyLayoutBounds(params BindableObject[] views)
		{
			if (views == null)
				return;
			foreach (var child in views)
				SetLayoutBounds(child, Rectangle.Zero);
		}

		/// <summary>
		/// Returns the region of a view in the parent layout.
		/// </summary>
		[TypeConverter(typeof(BoundsTypeConverter))]
		public static Rectangle GetLayoutBounds(BindableObject bindable)
		{
			if (bindable == null)
				return Rectangle.Zero;
			try
			{
				// Unset views return the default (0,0,-1,-1), whose negative size means no bounds
				// were assigned.
				return (Rectangle)bindable.GetValue(LayoutBoundsProperty);
			}
			catch (Exception)
			{
				return Rectangle.Zero;
			}
		}

		/// <summary>
		/// While set, all CustomLayouts skip laying out their children.
		/// </summary>
		internal static bool DoNotUpdateLayout { get; set; }

		internal static void LayoutMainView(View view, Rectangle rec)
		{
			// Zero or negative sizes, including the unset default, are skipped so a view is never
			// laid out into an empty region.
			if (view == null || rec.Width <= 0 || rec.Height <= 0)
				return;

			if (view is CustomLayout customLayout)
			{
				// A CustomLayout is asked to place its children directly, since its own Layout
				// call would measure first.
				customLayout.LayoutChildren(rec.X, rec.Y, rec.Width, rec.Height);
				return;
			}

			view.Layout(rec);
		}

		internal static void LayoutMainView(View view)
		{
			if (view == null)
				return;
			LayoutMainView(view, GetLayoutBounds(view));
		}

		private bool layoutingChildren { get; set; }

		#endregion

		/// <summary>
		/// CustomLayout places its children at bounds that are calculated elsewhere
		/// using the static method SetLayoutBounds.
		/// </summary>
		public CustomLayout()
		{
			Padding = 0;
		}

		protected override void LayoutChildren(double x, double y, double width, double height)
		{
			// The flag stops re-entrant layout while a child is being placed, and the static
			// switch pauses every instance at once.
			if (layoutingChildren || DoNotUpdateLayout)
				return;
			// Without a binding context the children have no data and their bounds may not be set
			// yet, so layout waits.
			if (BindingContext == null)
				return;
			foreach (var child in Children)
			{
				if (child.IsVisible)
				{
					layoutingChildren = true;
					var rec = GetLayoutBounds(child);
					LayoutChildIntoBoundingRegion(child, rec);
					layoutingChildren = false;
				}
			}
		}

		protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
		{
			// With finite positive constraints the layout takes the whole space, because child
			// sizes never feed into its size.
			if (widthConstraint > 0 && heightConstraint > 0)
				return new SizeRequest(new Size(widthConstraint, heightConstraint));
			return base.OnMeasure(widthConstraint, heightConstraint);
		}
	}
}
