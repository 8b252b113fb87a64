/*
 * A CommandLinkCell for instance rows. It adds a translated open-at-startup label and a Switch
 * bound to OpenAtStartup. In edit mode the title fills the upper half of the row and the label and
 * switch the lower half, with arrows and delete at the side. Outside edit mode only the title
 * shows, at full height and width, and the other children get zero bounds and are hidden.
 */
using Xamarin.Forms;

namespace PriraLix.MobileErp
{
	public class InstancesListViewCell : CommandLinkCell
	{
		private Switch startupSwitch{ get; set; }
		private Label switchLabel { get; set; }


		/// <summary>
		/// The base constructor runs this class's createView and ResizeCell overrides, so all the
		/// fields they use are set there.
		/// </summary>
		public InstancesListViewCell(InstancesListView v) : base(v)
		{
		}

		protected override View createView()
		{
			return new CustomLayout
			{ Children =
				{ (textLabel = createTitle()),
					(plus=createPlusMinusButton(true)),
					(minus =createPlusMinusButton(false)),
					(delete =createDeleteButton()),
					(separator=createSeparator()),
					(startupSwitch=createSwitch()),
					(switchLabel=createSwitchLabel())
				}};
		}

		private Label createSwitchLabel()
		{
			var text = "instance_open_at_startup".translateDictKey();
			// Integer division, so a content height of 49 gives a font size of 12.
			int fontSize = contentHeight / 4;
			return new Label
			{
				HeightRequest = contentHeight / 2d,
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalTextAlignment = Translate.RTL ? TextAlignment.End : TextAlignment.Start,
				FontSize = fontSize,
				Text = text,
				WidthRequest = DependencyService.Get<ISystemMethods>().MeasureString(text, string.Empty, fontSize)
			};
		}

		private Switch createSwitch()
		{
			var s = new Switch();
			s.HeightRequest = contentHeight / 2d;
			s.SetBinding(Switch.IsToggledProperty, "OpenAtStartup");
			return s;
		}

		/// <summary>
		/// Example with width 400 and content height 49. In edit mode the reserved width is 98, the
		/// label width is 302 and the half height is 24; the title gets (0, 0, 302, 24), the label
		/// starts at x 5 and y 24, and the switch starts at w + 5 and is 151 wide. Outside edit
		/// mode nothing is reserved, and the title gets (0, 0, 400, 49).
		/// </summary>
		public override void ResizeCell(double width, double height)
		{
			var isEditMode = (cmdLinkView as InstancesListView)?.IsEditMode ?? false;

			int sumArrowDelete = isEditMode ? 2 * contentHeight : 0;
			double lblWidth = width - sumArrowDelete;

			int plusMinusFieldHeight = isEditMode ? contentHeight / 2 : contentHeight;

			double xPos = Translate.RTL ? sumArrowDelete : 0;
			CustomLayout.SetLayoutBounds(textLabel, new Rectangle(xPos, 0, lblWidth, plusMinusFieldHeight));

			double w = switchLabel.WidthRequest;
			const int dX = 5;
			xPos = Translate.RTL ? width - w - dX : dX;
			CustomLayout.SetLayoutBounds(switchLabel, isEditMode ? new Rectangle(xPos, plusMinusFieldHeight, w, plusMinusFieldHeight) : Rectangle.Zero);
			// In RTL the switch is also shifted left by half the reserved arrow and delete width.
			xPos = Translate.RTL ? width - w - dX - sumArrowDelete/2 : w + dX;
			CustomLayout.SetLayoutBounds(startupSwitch, 
				isEditMode ? 
				new Rectangle(xPos, plusMinusFieldHeight, lblWidth / 2, plusMinusFieldHeight) : 
				Rectangle.Zero);

			xPos = Translate.RTL ? contentHeight : lblWidth;
			CustomLayout.SetLayoutBounds(plus, 
				isEditMode ? 
				new Rectangle(xPos, 0, plus.WidthRequest, plus.HeightRequest) : 
				Rectangle.Zero);
			CustomLayout.SetLayoutBounds(minus, 
				isEditMode ?
				new Rectangle(xPos, plus.HeightRequest, minus.WidthRequest, minus.HeightRequest) :
				Rectangle.Zero);

			xPos += Translate.RTL ? -contentHeight : contentHeight;
			CustomLayout.SetLayoutBounds(delete, 
				isEditMode ? 
				new Rectangle(xPos, 0, contentHeight, contentHeight) :
				Rectangle.Zero);

			CustomLayout.SetLayoutBounds(separator, new Rectangle(0, contentHeight, width, separatorSize));

			// Bounds alone do not hide the edit controls, so visibility is switched with the mode
			// as well.
			delete.IsVisible = plus.IsVisible = minus.IsVisible=startupSwitch.IsVisible= switchLabel.IsVisible = isEditMode;
			textLabel.IsVisible = true;
			// This asks the list to re-measure the row after its children change.
			ForceUpdateSize();
		}
	}
}
