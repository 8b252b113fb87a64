/*
 * Drop targets for a list cell's design mode. DesignBetweenLineBoxView is a thin strip that
 * accepts a dragged non-icon ListField and asks the cell's binding context to insert it on a new
 * line. DesignSwipeBoxView is a slot in the swipe command area that accepts a CommandLink and adds
 * it at CmdOrder on the cell's current swipe side. Both reach their ListCell through a
 * ListCellLayout parent, clear the cell's other design boxes before highlighting themselves, and
 * unhook their drop handlers in Dispose.
 */
using System;
using Xamarin.Forms;

namespace PriraLix.MobileErp
{
	public class DesignBetweenLineBoxView : BoxView, IDisposable, IResettableBackground
	{
		/// <summary>
		/// Strip height, applied by the public constructor.
		/// </summary>
		internal const int DesignBoxViewHeight = 15;
		/// <summary>
		/// Both public constructors chain here, so every instance has the drop recognizer wired
		/// before its size and color are set.
		/// </summary>
		private DesignBetweenLineBoxView()
		{
			dropGest = new DropGestureRecognizer() { AllowDrop = true };
			dropGest.Drop += dropped;
			dropGest.DragOver += dragOver;
			this.GestureRecognizers.Add(dropGest);
		}

		public DesignBetweenLineBoxView(double width) : this()
		{
			WidthRequest = width;
			HeightRequest = DesignBoxViewHeight;
			ResetBackgroundColor();
		}

        public void ResetBackgroundColor()
		{
			BackgroundColor = defaultColor;
		}

		void dragOver(object sender, DragEventArgs e)
		{
			// No highlight while there is no payload or ContentPage.AnimationCooldown is set.
			if (e.Data == null || ContentPage.AnimationCooldown)
				return; //There is no Data
			// The payload sits under the "dragSourceProperty" key; a payload that is not a Field,
			// or an icon field, leaves the strip unhighlighted.
			Field sourceField = e.Data.Properties.ContainsKey("dragSourceProperty") ? e.Data.Properties["dragSourceProperty"] as Field : null;
			if (sourceField == null || sourceField.Type == Models.ColType.Icon)
				return;//Wrong data type

			(Parent as ListCellLayout)?.Cell?.ResetDesignBoxColors();
			// The cell's other boxes are reset first, so only this strip ends up highlighted.
			BackgroundColor = BaseViewModel.DragHightlightColor;

		}

		void dropped(object sender, DropEventArgs e)
		{
			e.Handled = true;
			ListCellLayout listLayout = this.Parent as ListCellLayout;
			ListCell listCell = listLayout?.Cell;

			ListField sourceField = e.Data.Properties.ContainsKey("dragSourceProperty") ? e.Data.Properties["dragSourceProperty"] as ListField : null;
			int targetLine = (sender as DropGestureRecognizer)?.BindingContext is ListField rowField ? rowField.Line + 1 : -1;

			// The float button is hidden even when the drop is then rejected.
			listCell?.mainList.DisplayDesignFloatButton(false, false);

			if (listCell != null && sourceField != null && sourceField.Type != Models.ColType.Icon)
			{
				listCell.getBindingContext?.DesignInsertToNewLine(sourceField, targetLine);
			}
		}

		DropGestureRecognizer dropGest;

		static readonly Color defaultColor = Color.Transparent;

        public void Dispose()
        {
			// Only the handlers are detached; the recognizer stays in GestureRecognizers.
			if (dropGest != null) 
            {
				dropGest.Drop -= dropped;
				dropGest.DragOver -= dragOver;
			}
        }
    }

	public class DesignSwipeBoxView : BoxView, IDisposable, IResettableBackground
	{
		DropGestureRecognizer dropGest;
		/// <summary>
		/// When true, ResetBackgroundColor makes the slot transparent; otherwise the slot rests in
		/// the highlight color.
		/// </summary>
		bool transparentBackgound;
		/// <summary>
		/// Position passed to DesignAddSwipeCommand when a command is dropped here.
		/// </summary>
		internal int CmdOrder { get; set; }
		private DesignSwipeBoxView()
		{
			dropGest = new DropGestureRecognizer() { AllowDrop = true };
			dropGest.Drop += dropped;
			dropGest.DragOver += dragOver;
			this.GestureRecognizers.Add(dropGest);
		}
		public DesignSwipeBoxView(double width, double height) : this()
		{
			WidthRequest = width;
			HeightRequest = height;
			ResetBackgroundColor();
		}

		public void ResetBackgroundColor()
		{
			Color color = transparentBackgound ? Color.Transparent : BaseViewModel.DragHightlightColor;
			// Assigns only when the color actually differs.
			if (color != this.BackgroundColor)
				BackgroundColor = color;
		}

		void dragOver(object sender, DragEventArgs e)
		{
			if (e.Data == null || ContentPage.AnimationCooldown)
				return; //There is no Data

			// Only CommandLink payloads are accepted.
			if (!((e.Data.Properties.ContainsKey("dragSourceProperty") ? e.Data.Properties["dragSourceProperty"] : null) is CommandLink))
				return;//Wrong data type

			ContentPage.DesignRemoveDragMenu();
			(Parent as ListCellLayout)?.Cell?.ResetDesignBoxColors();

			if (this.BackgroundColor != BaseViewModel.DragHightlightColor)
				this.BackgroundColor = BaseViewModel.DragHightlightColor;
			ContentPage.AnimateViewZoomInZoomOut(this);

		}

		void dropped(object sender, DropEventArgs e)
		{
			e.Handled = true;
			ListCellLayout listLayout = this.Parent as ListCellLayout;
			ListCell listCell = listLayout?.Cell;
			if (listCell == null)
				return;
			// The drop counts only while the slot shows the highlight color, which dragOver sets
			// for a CommandLink and ResetBackgroundColor sets for non-transparent slots.
			if (BackgroundColor != BaseViewModel.DragHightlightColor)
				return;

			CommandLink sourceCommand = e.Data.Properties.ContainsKey("dragSourceProperty") ? e.Data.Properties["dragSourceProperty"] as CommandLink : null;

			listCell.mainList.DisplayDesignFloatButton(false, false);
			// Any swipe state other than LeftSwipe is treated as the right side.
			var linkType = (listCell.SwipeState == SwipeState.LeftSwipe) ? Models.CommandLinkType.LeftSwipeCmd : Models.CommandLinkType.RightSwipeCmd;
			listCell.ResetDesignBoxColors();
			if (sourceCommand != null)
			{
				// addown is true when the command is not yet one of the cell's swipe commands.
				bool addown = !listCell.ExistingSwipeCommand(sourceCommand);
                listCell.getBindingContext?.DesignAddSwipeCommand(sourceCommand, CmdOrder, linkType, addown);
			}
		}

        public void Dispose()
        {
			if (dropGest != null)
			{
				dropGest.Drop -= dropped;
				dropGest.DragOver -= dragOver;
			}
        }

        internal void UpdateTransperancy(bool isTrasparent)
        {
			transparentBackgound = isTrasparent;
			ResetBackgroundColor();
        }
    }
}
