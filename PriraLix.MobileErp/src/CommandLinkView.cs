/*
 * An abstract page that lists its binding context's Items in a ListView of fixed-height rows
 * produced by createCell. Each row height is the toolbar bar height. Every cell the template
 * creates is also kept in ListOfCells, so binding-context changes and layout passes can resize all
 * of them to the current width. Taps on a cell are forwarded to the CommandListViewModel, and
 * subclasses choose the cell type by overriding createCell.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using Xamarin.Forms;

namespace PriraLix.MobileErp
{
	public abstract class CommandLinkView : ContentPage
	{
		#region Constructor

		public int CellHeight { get; protected set; }
		/// <summary>
		/// Holds every cell the ItemTemplate has created; entries are added here but not removed.
		/// </summary>
		public List<CommandLinkCell> ListOfCells { get; private set; } 

		public CommandLinkView() 
		{
			ListOfCells = new List<CommandLinkCell>();
			// CellHeight is set before the ListView is built because RowHeight and every cell's
			// sizes read it.
			CellHeight = (int)ToolbarView.BarHeight;
			var mySidebar = new ListView() {
				IsGroupingEnabled = false,
				RowHeight = CellHeight,
				ItemTemplate=new DataTemplate(() => createList()),
			};
			mySidebar.SetBinding(ItemsView<Cell>.ItemsSourceProperty, "Items");
			ChildView = mySidebar;
		}

		#endregion
		#region Methods

		public async Task TapCommand(CommandLink cmd)
		{
			var model = BindingContext as CommandListViewModel;
			// Does nothing unless both the item and a CommandListViewModel context are present.
			if (cmd == null || model == null)
				return;
			await model.TapCommand(cmd);
		}

		protected virtual CommandLinkCell createCell()
		{
			return new CommandLinkCell(this);
		}
		/// <summary>
		/// ItemTemplate factory: it records each new cell so that updateChildCells can reach it.
		/// </summary>
		private object createList()
		{
			var cell = createCell();
			ListOfCells.Add(cell);
			return cell;
		}

		protected override void OnSizeAllocated(double width, double height)
		{
			base.OnSizeAllocated(width, height);
		}

		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();
			// Cells are first sized to the screen width here, before a layout pass supplies the
			// page's own width.
			if(BindingContext!=null)
				updateChildCells(DependencyService.Get<ISystemMethods>().ScreenWidth, 0);
		}

		protected override void LayoutChildren(double x, double y, double width, double height)
		{
			// Cells are resized to the page width before the base lays out children.
			updateChildCells(width, height);
			base.LayoutChildren(x, y, width, height);
		}

		protected void updateChildCells(double width, double height)
		{
			// A no-op while BindingContext is null.
			if (BindingContext != null)
				foreach (var cell in ListOfCells)
					cell.ResizeCell(width);
		}

		public override void DisposeResources()
		{
			base.DisposeResources();
		}
		#endregion
	}
}
