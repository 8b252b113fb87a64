/*
 * A list row for one CommandLink that shows its bound title, stacked up and down arrow buttons, a
 * delete button and a thin bottom separator, all positioned by explicit bounds inside a
 * CustomLayout. The constructor builds the children through createView and immediately places them
 * with ResizeCell at the device screen width. The owning CommandLinkView calls ResizeCell again
 * whenever its own layout changes. Every size comes from the view's CellHeight minus the
 * separator. A tap on the title goes to the view's TapCommand, while the arrows and delete button
 * act on the view's CommandListViewModel with the cell's bound CommandLink.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace PriraLix.MobileErp
{
	/// <summary>
	/// A cell that represents a CommandLink object
	/// </summary>
	public class CommandLinkCell : ViewCell, IResizableCell
	{
		#region Variables
		/// <summary>
		/// The owning view supplies CellHeight for every size, and its binding context is the model
		/// used for reordering and deleting.
		/// </summary>
		protected CommandLinkView cmdLinkView;
		protected int separatorSize=1;
		/// <summary>
		/// Height of the visible row above the separator, for example a CellHeight of 50 gives 49.
		/// </summary>
		protected int contentHeight {
			get{ return cmdLinkView.CellHeight - separatorSize; }
		}

		/// <summary>
		/// Sixty percent of the content height, truncated, so 49 gives 29.
		/// </summary>
		private int iconSize {
			get{ return (int)(contentHeight * 0.6); }
		}

		protected Label textLabel { get; set;}
		protected IconButton plus { get; set;}
		protected IconButton minus { get; set;}
		protected IconButton delete { get; set;}
		protected View separator { get; set; }
		#endregion
		#region Constructors

		public CommandLinkCell(CommandLinkView v) : base()
		{
			// This must be set before createView runs, because every create method reads
			// contentHeight through cmdLinkView.CellHeight.
			cmdLinkView = v;
			View = createView();
			ResizeCell(DependencyService.Get<ISystemMethods>().ScreenWidth);
		}

		#endregion
		#region Methods

		/// <summary>
		/// Subclasses override this to add children. Each child is stored in its field inside the
		/// initializer because ResizeCell positions them through those fields and reads
		/// plus.WidthRequest and plus.HeightRequest.
		/// </summary>
		protected virtual View createView()
		{
			return new CustomLayout
			{ Children =
				{ (textLabel = createTitle()),
					(plus=createPlusMinusButton(true)),
					(minus =createPlusMinusButton(false)),
					(delete =createDeleteButton()),
					(separator=createSeparator())
				}};
		}

		/// <summary>
		/// Builds one of two half-height arrow buttons stacked beside the title. With a content
		/// height of 49 each is 49 wide and 24.5 high, with an icon size of 16 from integer
		/// division.
		/// </summary>
		protected IconButton createPlusMinusButton(bool up)
		{
			return new IconButton
			{
				IconPosition = up ? IconPosition.Start : IconPosition.End,
				BorderWidth = separatorSize,
				BorderColor = Theme.ToolbarBackgroundColor,
				BackgroundColor = Theme.DefaultBgColor,
				TintColor = Theme.MenuViewTextColorStr,
				TextColor = Theme.MenuViewTextColor,
				IconName = up ? "up_arrow" : "down_arrow",
				WidthRequest = contentHeight,
				HeightRequest = contentHeight / 2d,
				IconSize = contentHeight / 3,
				Command = new Xamarin.Forms.Command(( )=>
				{
					changeOrder(up);
				}),
                PressedBackgroundColor = Theme.IconButtonDefaultPressedBackgroundColor
			};
		}

		/// <summary>
		/// A square button of content height, placed after the arrows by ResizeCell.
		/// </summary>
		protected IconButton createDeleteButton()
		{
			return new IconButton
			{
				IconPosition = IconPosition.Top,
				BorderWidth = separatorSize,
				BorderColor = Theme.ToolbarBackgroundColor,
				BackgroundColor = Theme.DefaultBgColor,
				TintColor = Theme.MenuViewTextColorStr,
				TextColor = Theme.MenuViewTextColor,
				IconName = "delete",
				WidthRequest = contentHeight,
				HeightRequest = contentHeight,
				IconSize = iconSize,
				Command = new Xamarin.Forms.Command(async( )=>
				{
					await deleteCommand();
				}),
                PressedBackgroundColor = Theme.IconButtonDefaultPressedBackgroundColor
			};
		}

		protected Label createTitle()
		{
			var title = new CommandLinkLabel(contentHeight,this);
			// On Android the horizontal alignment is also derived from Title through
			// MessageAlignmentConverter, which overrides the start or end alignment set by
			// CommandLinkLabel.
			title.SetBinding(Label.TextProperty,"Title");
			if(Device.RuntimePlatform=="Android")
				title.SetBinding(Label.HorizontalTextAlignmentProperty, "Title", converter: new MessageAlignmentConverter());
			var tapGestureRecognizer = createTapGesture();
			title.GestureRecognizers.Add(tapGestureRecognizer);
			return title;
		}

		private TapGestureRecognizer createTapGesture()
		{
			return new TapGestureRecognizer
			{
				Command = new Xamarin.Forms.Command(async () =>
				{
					var view=cmdLinkView;
					// BindingContext is read at tap time, so it is the item the cell shows at that
					// moment. A null is passed on, and TapCommand ignores it.
					var cmd = BindingContext as CommandLink;
					if (view != null)
						await view.TapCommand(cmd);
				}),	
			};
		}

		private void changeOrder(bool up) {
			// Reordering needs the view's model to be a CommandListViewModel; otherwise it only
			// logs and returns.
			if(cmdLinkView == null || !(cmdLinkView.BindingContext is CommandListViewModel)) {
				Logger.AddMessageToLog("Can't change empty commandlink item order", false);
				return;
			}

			(cmdLinkView.BindingContext as CommandListViewModel).ChangeItemOrder(BindingContext as CommandLink, up);

		}

		private async Task deleteCommand() {
			// Same guard as changeOrder; the model performs the delete asynchronously.
			if(cmdLinkView == null || !(cmdLinkView.BindingContext is CommandListViewModel)) {
				Logger.AddMessageToLog("Can't delete empty commandlink item", false);
				return;
			}

			await (cmdLinkView.BindingContext as CommandListViewModel).DeleteCommand(BindingContext as CommandLink);

		}


		protected View createSeparator()
		{
			return new BoxView { HorizontalOptions = LayoutOptions.FillAndExpand, 
								HeightRequest = separatorSize,
								Color = Theme.PopupSeparatorColor,};
		}

		/// <summary>
		/// The height argument is ignored. For example, with width 400 and content height 49 the
		/// arrows and delete take 98, so the label is 302 wide. In LTR the label sits at x 0, the
		/// arrows at 302 and delete at 351. In RTL delete is at 0, the arrows at 49 and the label
		/// at 98. The separator always spans the full width at y 49.
		/// </summary>
		public virtual void ResizeCell(double width, double height=0)
		{
			int sumArrowDelete=2*contentHeight;
			double lblWidth =width - sumArrowDelete;
			double xPos = Translate.RTL ? sumArrowDelete : 0;

			CustomLayout.SetLayoutBounds(textLabel, new Rectangle(xPos, 0, lblWidth, contentHeight));
			// In RTL the arrows sit one button width from the left edge, so that delete can take x
			// 0.
			xPos = Translate.RTL ? contentHeight : lblWidth;
			CustomLayout.SetLayoutBounds(plus, new Rectangle(xPos, 0, plus.WidthRequest, plus.HeightRequest));
			CustomLayout.SetLayoutBounds(minus, new Rectangle(xPos, plus.HeightRequest, minus.WidthRequest, minus.HeightRequest));
			xPos += Translate.RTL ? -contentHeight : contentHeight;
			CustomLayout.SetLayoutBounds(delete, new Rectangle(xPos, 0, contentHeight, contentHeight));
			CustomLayout.SetLayoutBounds(separator, new Rectangle(0, contentHeight, width, separatorSize));
		}

		#endregion
	}
}
