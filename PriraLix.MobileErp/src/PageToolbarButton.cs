/*
 * Toolbar button with theme styling and the icon above its text; on click it reports the bound
 * command's name to the toolbar.
 */
using Xamarin.Forms;

namespace PriraLix.MobileErp
{
	public class PageToolbarButton : MoveableIconButton
	{
		private PageToolbar pageToolbarClass;
		public PageToolbarButton(PageToolbar parent, bool isSmall, bool canMove) : base(parent, isSmall, canMove)
		{
			pageToolbarClass = parent;
			BorderWidth = 0;
			TextLinesToHideIcon = 2;
			FontFamily = Theme.DefaultFontFamily;
			TextColor = Theme.IconButtonDefaultTextColor;
			PressedBackgroundColor = Theme.IconButtonDefaultPressedBackgroundColor;
			Padding = 0;
			IconPosition = IconPosition.Top;
			BindingContext = null;
			SetDefaultBindings(false);
		}

		public override void OnClicked()
		{
			base.OnClicked();
			// A binding context that is not a Command reports null.
			pageToolbarClass.SetActiveCommandName((BindingContext as Command)?.Name);
		}

		public override bool EmptyIconAndOnSide => false;

		internal override void DisposeButton()
		{
			// Drops the toolbar reference before the base disposal.
			pageToolbarClass = null;
			base.DisposeButton();
		}
	}
}
