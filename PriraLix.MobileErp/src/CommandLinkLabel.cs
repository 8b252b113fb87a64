/*
 * A label sized for a CommandLinkCell row: vertically centred, start-aligned or end-aligned for
 * right-to-left, with a font of height/2.5 (49 gives 19.6).
 */
using Xamarin.Forms;

namespace PriraLix.MobileErp
{
	public class CommandLinkLabel : Label
	{
		private CommandLinkCell myCell;
		#region Constructors

		public CommandLinkLabel(double height,CommandLinkCell v) : base()
		{
			myCell = v;
			HeightRequest = height;
			VerticalTextAlignment = TextAlignment.Center;
			HorizontalTextAlignment = Translate.RTL ? TextAlignment.End : TextAlignment.Start;
			FontSize = height/2.5;
		}

		#endregion
	}
}
