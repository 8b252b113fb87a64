/*
 * Helpers and wrappers around ListCell. The ListCell part builds screenshot overlays for the swipe
 * buttons in design mode and opens a detail popup for the bound record. ListCellLayout gives child
 * views a route back to their ListCell. CarouselCell and TableListCell host ListCell instances for
 * carousel and grid rows. TableListCell keeps one ListCell per record in its bound list, lays them
 * out side by side across the screen width, and rebinds or redraws them when the screen width,
 * gallery mode, cells-per-row count or search text changes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace PriraLix.MobileErp
{
	public partial class ListCell : ViewCell, IResizableCell, IDisposable
	{
		/// <summary>
		/// Covers each child of the active swipe stack with a DesignUpperLayout holding a
		/// screenshot of that child. Nothing happens when no swipe side is open.
		/// </summary>
		async Task designAddMenuLayout()
		{
			ItemStack stack = SwipeState == SwipeState.None ? null : (SwipeState == SwipeState.LeftSwipe ? leftSwipeStack : rightSwipeStack);
			CustomLayout mainLayout = this.View as CustomLayout;
			if (stack == null)
				return;
			stack.BindingContext = (SwipeState == SwipeState.LeftSwipe ? (this.BindingContext as ListRecord)?.LeftSwipeItems : (this.BindingContext as ListRecord)?.RightSwipeItems);
			ContentPage.DesignRemoveDragMenu();
			removeSwipeDesignLayouts();
			// If the number of overlays does not match the stack children, swipe buttons are added
			// after a 100 ms wait, and the overlays are collected again.
			List<DesignUpperLayout> designLayouts = mainLayout.Children.Where(ch => ch is DesignSwipeUpperLayout).Cast<DesignUpperLayout>().ToList();
			if (designLayouts?.Count != stack.Children.Count)
			{
				await Task.Delay(100);
				await designAddSwipeButtons();
				designLayouts = mainLayout.Children.Where(ch => ch is DesignSwipeUpperLayout).Cast<DesignUpperLayout>().ToList();
			}
			Rectangle stackCellBounds = CustomLayout.GetLayoutBounds(stack);
			double X = stackCellBounds.X;
			for (int i = 0; i < stack.Children.Count; i++)
			{
				View childCell = stack.Children[i];
				Rectangle childBounds = CustomLayout.GetLayoutBounds(childCell);
				DesignUpperLayout design = designLayouts.Count > i ? designLayouts[i] : null;
				if (design != null)
				{
					if (design.WidthRequest != childBounds.Width || design.HeightRequest != childBounds.Height)
					{
						design.WidthRequest = childBounds.Width;
						design.HeightRequest = childBounds.Height;
						design.Layout(new Rectangle(0, 0, childBounds.Width, childBounds.Height));
					}
					// Waits 100 ms after resizing, and again after a rebind, before the screenshot
					// is taken.
					await Task.Delay(100);
					if (design.BindingContext != childCell.BindingContext)
					{
						design.BindingContext = childCell.BindingContext;
						await Task.Delay(100);
					}
					byte[] bytes = await DependencyService.Get<ISystemMethods>().TakeScreenShot(childCell);
					if (bytes != null)
					{
						// The factory builds a new MemoryStream over the same bytes every time the
						// source is loaded.
						ImageSource screenShotSource = ImageSource.FromStream(() => new MemoryStream(bytes));
						Image childImage = design.Children?.FirstOrDefault(c => c is Image) as Image;
						if (childImage == null)
						{
							childImage = new Image()
							{
								Source = screenShotSource,
								WidthRequest = childBounds.Width,
								HeightRequest = childBounds.Height
							};
							design.Children.Add(childImage);
						}
						if (childImage != null)
						{
							if (childImage.WidthRequest != childBounds.Width || childImage.HeightRequest != childBounds.Height)
							{
								childImage.WidthRequest = childBounds.Width;
								childImage.HeightRequest = childBounds.Height;
								childImage.Layout(new Rectangle(0, 0, childBounds.Width, childBounds.Height));
							}
							CustomLayout.SetLayoutBounds(childImage, new Rectangle(0, 0, childBounds.Width, childBounds.Height));
							childImage.Source = screenShotSource;
						}
					}
					// Overlays go in the cell's main layout, so the child's X is offset by the
					// stack's own X.
					CustomLayout.SetLayoutBounds(design, new Rectangle(X + childBounds.X, childBounds.Y, childBounds.Width, childBounds.Height));
				}
			}
			// Overlays beyond the stack's child count are removed; for 3 children and 5 overlays,
			// overlays 3 and 4 go.
			for (int i = stack.Children.Count; i < designLayouts?.Count; i++)
			{
				DesignUpperLayout design = designLayouts != null && designLayouts.Count > i ? designLayouts[i] : null;
				if (design != null)
				{
					mainLayout.Children.Remove(design);
				}
			}
			designCommandsScroll?.UpdateCommandsScrollContent(CellWidth, leftPadding, ListCell.borderWidth);
		}

		/// <summary>
		/// Opens a catalog image popup for the first original MainPageCmd command that is not
		/// InsertNewEntity and is valid for the record, or for the list reference when there is no
		/// record. Returns false when no page or page record results.
		/// </summary>
		public async Task<bool> ShowDetail()
		{
			ListRecord rec = this.BindingContext as ListRecord;
			RecordList list = (parentList?.BindingContext as RecordListViewModel)?.RecList;

			CommandLink cnew = list?.OriginalCommands != null
				? list.OriginalCommands.FirstOrDefault(c => c.CmdType != PriraLix.MobileErp.Models.CommandType.InsertNewEntity && c.LinkType == PriraLix.MobileErp.Models.CommandLinkType.MainPageCmd && c.IsValidForRecord(rec ?? list?.Reference))
				: null;
			Page pn = cnew?.CreateNewEntity(rec) as Page;
			if (pn == null || pn.Rec == null)
				return false;
			await new PopupCatalogImageModel(pn.Rec, rec?.FirstLineText, rec?.Picture?.DisplayText).Present();
			return true;
		}
	}


	/// <summary>
	/// Lets drop targets and other children find their ListCell through Parent.
	/// </summary>
	public class ListCellLayout : CustomLayout
	{
		public ListCell Cell
		{ get; set; }
		public ListCellLayout(ListCell cell)
		{
			this.Cell = cell;
		}
	}

	public class CarouselCell : ContentView, IResizableCell, IDisposable
	{
		public ListCell cell { get; private set; }
		ListView list { get; set; }
		CustomCarouselView carouselView { get; set; }


		/// <summary>
		/// Registers itself in the carousel's UsedCells.
		/// </summary>
		public CarouselCell(ListView list, CustomCarouselView carouselView)
		{
			this.list = list;
			this.carouselView = carouselView;
			carouselView?.UsedCells?.Add(this);
		}
		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();
			if (this.BindingContext != null)
			{
				if (cell != null)
				{
					cell.BindingContext = this.BindingContext;
				}
				ResizeCell(0, 0);
				return;
			}
			// A null binding context tears the cell down.
			this.Dispose();
		}
		/// <summary>
		/// The ListCell is created lazily on first call. The width and height arguments are ignored
		/// and 0, 0 is passed on.
		/// </summary>
		public void ResizeCell(double width, double height)
		{
			if (cell == null && list != null)
			{
				cell = new ListCell(list);
			}
			if (cell != null && cell.BindingContext == null && this.BindingContext != null)
			{
				cell.BindingContext = this.BindingContext;
			}
			cell?.ResizeCell(0, 0);
			this.Content = cell?.View;
		}

		public void Dispose()
		{
			cell?.Dispose();
			cell = null;
			list = null;
			carouselView = null;
			this.Content = null;
		}
	}

	public class TableListCell : ViewCell, IResizableCell, IDisposable
	{
		/// <summary>
		/// Set to true at the start of Dispose.
		/// </summary>
		public static BindableProperty DisposeTableCellProperty =
			BindableProperty.Create(
				propertyName: "DisposeTableCell",
				returnType: typeof(bool),
				declaringType: typeof(ListCell),
				defaultValue: false,
				defaultBindingMode: BindingMode.TwoWay);

		/// <summary>
		/// Set to true after a resize and after each binding change except the first.
		/// </summary>
		public static BindableProperty RelayoutTableProperty =
			BindableProperty.Create(
				propertyName: "RelayoutTable",
				returnType: typeof(bool),
				declaringType: typeof(TableListCell),
				defaultValue: false,
				defaultBindingMode: BindingMode.TwoWay);
		ListView parentList { get; set; }
		bool firstLayout = true;
		bool firstTime = true;
		/// <summary>
		/// Starting point for stateChanged's screen-width comparison.
		/// </summary>
		double prevScreenWidth = DependencyService.Get<ISystemMethods>().ScreenWidth;
		private int? prevCellsInRow;
		private GalleryViewMode? prevImageMode;
		private string prevSearchText;

		public TableListCell(ListView parentList)
		{
			this.parentList = parentList;//list visual element
			cellsList = new List<ListCell>();
		}


		void updateMainView()
		{
			CustomLayout mainLayout = this.View as CustomLayout;

			if (mainLayout == null)
			{
				mainLayout = new CustomLayout() { BackgroundColor = Color.White };
				this.View = mainLayout;
			}
			List<ListRecord> bindingList = this.BindingContext as List<ListRecord>;
			if (bindingList != null)
			{
				// Adds a ListCell and view for each record beyond the existing cells, then removes
				// surplus cells from the front; with 5 cells and 3 records, the first two are
				// removed.
				int i = cellsList.Count;
				for (; i < bindingList.Count; i++)
				{
					var cell = new ListCell(parentList);
					cellsList.Add(cell);
					mainLayout.Children.Add(cell.View);
				}
				for (; i <= mainLayout.Children.Count && i > bindingList.Count; i--)
				{
					var cell = cellsList.FirstOrDefault();
					mainLayout.Children.Remove(cell.View);
					cellsList.Remove(cell);
				}
			}
		}
		List<ListCell> cellsList { get; set; }

		public List<ListCell> ListOfCells { get { return cellsList; } }

		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();
			if (base.BindingContext == null)
			{
				Dispose();
				return;
			}
			updateMainView();

			// A width of 0 forces every already-bound cell to be redrawn.
			setCorrectBindings(0);
			layoutCells();
			if (!firstTime)
				this.RelayoutTable = true;
			firstTime = false;
		}

		void layoutCells()
		{
			CustomLayout mainLayout = this.View as CustomLayout;

			if (mainLayout == null || parentList == null)
				return;

			double cellLeft = 0;
			// Cells share the screen width equally; at 360 wide and 3 per row, each is 120 wide,
			// placed at 0, 120 and 240.
			double cellWidth = DependencyService.Get<ISystemMethods>().ScreenWidth / parentList.CellsInRow;

			foreach (var cell in mainLayout.Children)
			{
				CustomLayout.SetLayoutBounds(cell, new Rectangle(cellLeft, 0, cellWidth, parentList.RowHeight));
				cellLeft += cellWidth;
			}

			// The first layout skips rebinding, since OnBindingContextChanged has just done it.
			if (!firstLayout)
			{
				setCorrectBindings(cellWidth);
			}
			firstLayout = false;
		}

		void setCorrectBindings(double w)
		{
			List<ListRecord> bindingList = this.BindingContext as List<ListRecord>;
			if (bindingList == null)
				return;
			// stateChanged is evaluated before the w == 0 test, so its stored snapshot is
			// refreshed on every call.
			bool redesignCell = stateChanged() || w == 0;

			for (int i = 0; i < cellsList.Count && i < bindingList.Count; i++)
			{
				// Rebinding redraws a cell by itself. Cells that keep the same record are redrawn
				// only when redesignCell is true.
				if (cellsList[i].BindingContext != bindingList[i])
				{
					cellsList[i].BindingContext = bindingList[i];
				}
				else
				{
					if (redesignCell)
					{
						cellsList[i].updateCellIconsBindindingContext();
						cellsList[i].ResizeCell(w, parentList.RowHeight);
					}
				}

			}
		}

		/// <summary>
		/// True on the first call, when the screen width, gallery mode or cells per row changed,
		/// while any search text is set, or when the text differs from a non-null previous value.
		/// Stores the current values for the next call.
		/// </summary>
		bool stateChanged()
		{
			double screenWidth = DependencyService.Get<ISystemMethods>().ScreenWidth;
			bool rez =
				prevScreenWidth != screenWidth
				|| prevImageMode == null
				|| prevCellsInRow == null
				|| prevImageMode != (parentList?.BindingContext as RecordListViewModel)?.GalleryImageState
				|| prevCellsInRow != parentList?.CellsInRow
				|| !string.IsNullOrEmpty((parentList?.BindingContext as RecordListViewModel)?.SearchText);
			prevScreenWidth = screenWidth;
			prevImageMode = (parentList?.BindingContext as RecordListViewModel)?.GalleryImageState;
			prevCellsInRow = parentList?.CellsInRow;
			if (prevSearchText != null && !prevSearchText.Equals((parentList?.BindingContext as RecordListViewModel)?.SearchText))
			{
				rez = true;
			}
			prevSearchText = (parentList?.BindingContext as RecordListViewModel)?.SearchText;
			return rez;
		}

		public void SetNoneSwipeState()
		{
			foreach (var cell in cellsList)
			{
				cell.SetNoneSwipeState();
			}
		}

		public bool DisposeTableCell
		{
			get { return (bool)GetValue(DisposeTableCellProperty); }
			set { SetValue(DisposeTableCellProperty, value); }
		}

		public bool RelayoutTable
		{
			get { return (bool)GetValue(RelayoutTableProperty); }
			set { SetValue(RelayoutTableProperty, value); }
		}
		public void ResizeCell(double width, double height)
		{
			layoutCells();
			this.RelayoutTable = true;
		}

		public void Dispose()
		{
			DisposeTableCell = true;
			foreach (var cell in cellsList)
			{
				cell.BindingContext = null;
			}
			// A View that is not a CustomLayout makes Clear throw; the exception is logged and
			// disposal continues.
			try
			{
				(this.View as CustomLayout).Children.Clear();
			}
			catch (Exception exc)
			{
				Logger.AddErrorToLog(exc);
			}
			cellsList.Clear();
			parentList = null;
		}
	}
}
