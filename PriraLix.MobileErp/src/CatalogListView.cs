/*
 * This catalog variant of the record list page adds an OK/Cancel/Save bar bound to the view
 * model's edit commands. It sizes rows and gallery images from the catalog edit columns: a column
 * on the same catalog line adds nothing, a single-line column adds one cell height, and any other
 * format adds two. It also opens auto search when the page appears and focuses the entry of a sole
 * item. Back presses go to the view model, and table sizes are recomputed after size or toolbar
 * changes. DisposeResources releases the bar and the list before the base cleanup.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using PriraLix.MobileErp.Models;

namespace PriraLix.MobileErp
{
	public class CatalogListView : RecordListView
	{
		internal OkCancelBar okCancelBar = new OkCancelBar() { Mode = OkCancelMode.OkCancelSave, HorizontalOptions = LayoutOptions.FillAndExpand };
		/// <summary>
		/// This returns -1 when the layout or its children are missing, or when the bar is not in
		/// the layout.
		/// </summary>
		internal int OkCancelBarIndex
		{
			get
			{
				if (mainLayout?.Children == null)
					return -1;
				return mainLayout.Children.IndexOf(okCancelBar);
			}
		}

		public CatalogListView()
		{
			okCancelBar.OkButton.SetBinding(Xamarin.Forms.Button.CommandProperty, nameof(CatalogListViewModel.EditOkCommand));
			okCancelBar.CancelButton.SetBinding(Xamarin.Forms.Button.CommandProperty, nameof(CatalogListViewModel.EditCancelCommand));
			// The constructor body runs after the base constructor, so the mainLayout and listview
			// built there decide where the bar goes.
			addOkCanelToCorrectPosition();
		}

		/// <summary>
		/// Tablets use the full line height, while other devices use the first-line height.
		/// </summary>
		internal static double PageCellHeight
		{
			get
			{
				if (Device.Idiom == TargetIdiom.Tablet)
					return Theme.ListCellViewLineHeightSize;
				else
					return Theme.ListCellViewFirstLineHeightSize;
			}
		}

		public override double GalleryModeImageSize
		{
			get
			{
				double pageCellHeight = PageCellHeight;
				double result = base.GalleryModeImageSize;
				CatalogListViewModel catalog = BindingContext as CatalogListViewModel;
				// Carousel mode counts rows by watching Y change between consecutive layouts. For
				// example, Y values 0, 0, 40, 40 give 2 lines, so 2 cell heights plus the inner
				// padding are subtracted.
				if (IsCarouselMode && listCellLayouts != null && listCellLayouts.Count > 0)
				{
					int lineCounter = 0;
					double lastY = -1;
					foreach (var l in listCellLayouts)
						if (l.Value.Y != lastY)
						{
							lineCounter++;
							lastY = l.Value.Y;
						}
					result -= lineCounter * PageCellHeight + Theme.ListInnerPadding;
				}
				else
				{
					// With the image up and one cell per row, each column not on the same catalog
					// line subtracts 1 or 2 cell heights. Columns of SingleLine and multi-line
					// take off 3 heights, and then 2 more units are subtracted.
					if (catalog != null && catalog.GalleryImageState == GalleryViewMode.ImageUp && catalog.CellsInRow == 1)
					{//Show small line of info in gallery up mode.
						// A catalog without edit columns (no fill command, or read-only) has no
						// lines to subtract.
						if (catalog.RecList?.CatalogEditColumns != null)
							foreach (var col in catalog.RecList.CatalogEditColumns)
								result -= col.SameCatalogLine ? 0 : pageCellHeight * (col.FieldFormat == PageFieldFormats.SingleLine ? 1 : 2);
						result -= 2;
						result += catalog.RecList?.CatalogEditColumns?.Count > 0 && catalog.RecList.CatalogEditColumns.All(c => c.SameCatalogLine) ?
							pageCellHeight * (catalog.RecList.CatalogEditColumns[0].FieldFormat == PageFieldFormats.SingleLine ? 1 : 2) : 0;
					}
				}
				// A negative result is clamped to 0.
				return result > 0 ? result : 0;
			}
		}

		private void addOkCanelToCorrectPosition()
		{
			// The index is null when mainLayout is null. Comparing null with 0 is false, so in
			// that case the bar is appended.
			int? lastViewIndex = mainLayout?.Children?.IndexOf(listview);
			if (OkCancelBar.OkCancelButtonsPosition == ViewPosition.Top && lastViewIndex >= 0)
				mainLayout?.Children?.Insert((int)lastViewIndex, okCancelBar);
			else
				mainLayout?.Children?.Add(okCancelBar);
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			CatalogListViewModel catalog = BindingContext as CatalogListViewModel;
			// The comparison with false skips the call when the context is not a catalog view
			// model.
			if (catalog?.IsSearchVisible == false)
				catalog.DisplayAutoSearch();
		}

		/// <summary>
		/// The checks run in order: a null model gives 0, table mode gives its fixed height, a
		/// custom height wins next, and a missing or empty column list gives 0.
		/// </summary>
		public override int RowCellHeight(RecordListViewModel rec, double additionalHeight = 0)
		{
			if (rec == null)
				return 0;
			if (IsTableMode)
				return (int)TableModeCellHeight;
			if (CustomRowCellHeight > 0)
				return CustomRowCellHeight;
			if (rec?.RecList == null || rec.RecList?.CatalogEditColumns?.Count == 0)
				return 0;
			// The count starts at 1 when the first column shares the catalog line. For example,
			// columns [same-line SingleLine, separate multi-line] give 1 + 0 + 2 = 3. Two
			// same-line SingleLine columns give 1 + 0 + 1 = 2.
			int num = (rec.RecList.CatalogEditColumns.Count > 0 && rec.RecList.CatalogEditColumns[0]?.SameCatalogLine == true) ? 1 : 0;
			foreach (var col in rec.RecList.CatalogEditColumns)
				num += col.SameCatalogLine ? 0 : col.FieldFormat == PageFieldFormats.SingleLine ? 1 : 2;
			num += rec.RecList.CatalogEditColumns.Count > 0 && rec.RecList.CatalogEditColumns.All(c => c.SameCatalogLine) ?
				(rec.RecList.CatalogEditColumns[0].FieldFormat == PageFieldFormats.SingleLine ? 1 : 2) : 0;

			// Design mode adds no catalog height. Gallery mode adds the inner padding on both
			// sides.
			int height = isDesignMode ? 0 : catalogHeight(rec, num);
			return base.RowCellHeight(rec, height) + height + (IsGalleryMode ? (int)Theme.ListInnerPadding * 2 : 0);
		}

		protected override double recalculateRowHeight()
		{
			double result = base.recalculateRowHeight();
			if (IsTableMode && listview != null)
			{
				result = TableModeCellHeight;
				// In table mode the list's RowHeight is forced to the table cell height.
				listview.RowHeight = (int)result;
			}
			return result;
		}

		private int catalogHeight(RecordListViewModel rec, int num)
		{
			if (num < 0)
				return 0;
			return (int)(num * PageCellHeight);
		}

		public async void AutoSearchFocus()
		{
			CatalogListViewModel catalog = BindingContext as CatalogListViewModel;
			if (catalog?.IsSearchVisible == false)
				catalog.DisplayAutoSearch();
			searchView.ResetText();
			await Task.Delay(100);
			searchView.SearchEntryFocus();
		}

		public void JumpFirstValue()
		{
			CatalogListViewModel catalog = BindingContext as CatalogListViewModel;
			if (catalog != null)
				if (catalog.Items.Count == 1)
				{
					Device.BeginInvokeOnMainThread(async () =>
					{
						await Task.Delay(250);//timespan has to be larger than popup opening/closing time, so that it can use mainitem.
						// On Android this takes the first visible ListCell. Elsewhere it takes the
						// first cell of the first table row, then the first PageCellView inside
						// its CustomLayout.
						ListCell itemCell = Device.RuntimePlatform == Device.Android ? 
							listview?.ListCells?.Where(c => c is ListCell && (c as ListCell)?.View?.IsVisible == true).FirstOrDefault() as ListCell :
							listview?.TableListCells?.FirstOrDefault()?.ListOfCells?.FirstOrDefault();
						View listCellView = itemCell?.View;
						PageCellView cellView = (listCellView as CustomLayout)?.Children?.Where(ch => ch is PageCellView)?.FirstOrDefault() as PageCellView;
						if (cellView != null)
							cellView.EntryFocus();
					});
				}
		}

		protected override bool OnBackButtonPressed()
		{
			// Swipes are removed first. When a catalog view model exists it handles the press, and
			// returning true consumes it.
			RemoveSwipes();
			CatalogListViewModel catalog = BindingContext as CatalogListViewModel;
			if (catalog != null)
			{
				catalog.BackButtonPressed();
				return true;
			}
			else
				return base.OnBackButtonPressed();
		}

		protected override void OnBindingContextChanged()
		{
			initTableSizes();
			base.OnBindingContextChanged();
		}

		protected override void LayoutChildren(double x, double y, double width, double height)
		{
			if (!firstLayout)
			{
				// Because && binds tighter than ||, sizes are reinitialised when both width and
				// height changed, or when the toolbar presence changed. A change to width alone
				// does nothing.
				if (prevWidth != width && prevHeight != height || prevHasToolbar != HasToolbar)
				{
					initTableSizes();
				}
			}
			firstLayout = false;
			base.LayoutChildren(x, y, width, height);
		}

		/// <summary>
		/// The list is detached and disposed before the base cleanup, and both fields are set to
		/// null so a repeated call skips these steps.
		/// </summary>
		public override void DisposeResources()
		{
			if (okCancelBar != null)
				okCancelBar.BindingContext = null;
			okCancelBar = null;
			if (listview != null)
			{
				listview.ItemTemplate = null;
				ListCell.RemoveParentList(listview);
				listview.DisposeList();
				listview.BindingContext = null;
				listview = null;
			}
			base.DisposeResources();
		}

        public void ScrollFieldUp(Entry field)
        {
			RecordListViewModel rec = BindingContext as RecordListViewModel;
			if (field == null || rec == null || rec.Items == null)
				return;
			// The record is found by walking up from the entry to its ListCellLayout. If the
			// record is not in Items, IndexOf gives -1 and that value becomes the start position.
			ListRecord r = findListRecord(field);
			if (r != null)
			{
				int index = rec.Items.IndexOf(r);
				rec.ListStartPosition = index;
				ScrollToStartPosition(false);
			}
        }

        private ListRecord findListRecord(Entry field)
        {
			Element el = field?.Parent;
			while (el != null)
			{ 
				if (el is ListCellLayout layout)
					return layout.Cell?.BindingContext as ListRecord;
				else
					el = el.Parent;
			}
			return null;
		}
    }

	
}
