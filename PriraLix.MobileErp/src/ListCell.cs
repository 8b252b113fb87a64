/*
 * Implements a reusable list row cell that shows one record, tints it by record status and lets
 * the user drag it sideways to reveal a left or right stack of action items. Gesture code feeds
 * drag offsets into SwipeTo, which starts a swipe once the drag is long enough and writes
 * swipeDeltaX; the setter of swipeDeltaX clamps the offset and redraws the cell. Setting
 * TouchReleased ends the gesture: a short touch runs the record command, otherwise
 * animateSwipeReleased slides the cell open or shut and sets SwipeState. While a swipe is in
 * progress, scrolling is switched off on ParentList, the most recently added list in a static list
 * shared by all cells. Pixel-rounded sizes are cached statically, while per-record caches are
 * cleared in OnBindingContextChanged because a cell is reused for different records.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PriraLix.MobileErp.Models;
using Xamarin.Forms;


namespace PriraLix.MobileErp {
	public partial class ListCell : ViewCell, IResizableCell, IDisposable {
		/// <summary>
		/// Drag threshold in layout units: SwipeTo starts a swipe only from this distance on, a
		/// release within this distance of the resting offset counts as a tap, and a drag toward a
		/// side with no actions is pinned to this offset.
		/// </summary>
		public const int MinSwipeDelta = 10;
		private const double swipeSizeMultiplier = 0.66;
		private const double swipeIconMultiplier = 0.25;
		private const double swipeFontMultiplier = 0.8;
		/// <summary>
		/// With a 10 ms step, the loop in animateSwipeReleased runs for count 0, 10, …, 80, which
		/// is 9 steps, and each step moves a tenth of the distance; the last tenth is covered by
		/// the final assignment, which snaps to the target.
		/// </summary>
		private const double swipeAnimationTime = 100.0; // 100 milliseconds
		private const int swipeDrawInterval = 10; // 10 milliseconds between each animation redraw
		private const double galleryBorderWidth = 0.5;
		private const double landscapePictureMaxScale = 0.5;

		public const string ImageErrorSourceName = "error";

		/// <summary>
		/// Computed once, with -1 meaning not yet computed, and rounded up to a whole number of
		/// pixels: at density 2.625, Math.Ceiling(5.25) = 6 pixels, which gives about 2.286 units.
		/// </summary>
		public static double BorderWidth =>
			borderWidth < 0 ? borderWidth = Math.Ceiling(2 * DependencyService.Get<ISystemMethods>().Density) / DependencyService.Get<ISystemMethods>().Density : borderWidth;

		public double CellBorderWidth => IsGalleryMode ? galleryBorderWidth : BorderWidth;
		private static double borderWidth = -1;

		/// <summary>
		/// Half the list's minimum side padding less the border, floored at 0 and rounded up to
		/// whole pixels; for example, 3 - 2.286 = 0.714 at density 2.625 gives Math.Ceiling(1.875)
		/// = 2 pixels, which is about 0.762.
		/// </summary>
		public static double Padding {
			get {
				if (padding < 0) {
					padding = RecordListView.MinimumSidePadding / 2 - BorderWidth;
					padding = padding > 0 ? padding : 0;
					padding = Math.Ceiling(padding * density) / density;
				}

				return padding;
			}
		}
		public double CellPadding => IsGalleryMode ? 0 : Padding;
		private static double padding = -1;

		/// <summary>
		/// 0 marks the value as not yet loaded, so the platform service is asked only until it
		/// returns a non-zero density.
		/// </summary>
		private static double density {
			get {
				if (_density == 0) {
					_density = DependencyService.Get<ISystemMethods>().Density;
				}
				return _density;
			}
		}
		private static double _density;

#region BindableProperty 'IsBold'
		public bool IsBold => (BindingContext as ListRecord)?.IsBold ?? false;
#endregion

		/// <summary>
		/// A positive offset reveals the left stack and a negative offset the right stack. The new
		/// value is clamped before drawing: toward a side with no actions it is pinned to
		/// ±MinSwipeDelta, otherwise it is capped at that side's width, so 250 with a left width of
		/// 200 becomes 200. The cell is redrawn only if the clamped value differs from the old one.
		/// </summary>
		private double swipeDeltaX {
			get => _swipeDeltaX;
			set {
				if (_swipeDeltaX == value) {
					return;
				}

				double oldValue = _swipeDeltaX;
				_swipeDeltaX = value;

				if (_swipeDeltaX != 0) {
					double maxSwipeWidth = _swipeDeltaX > 0 ? LeftSwipeWidth : RightSwipeWidth;

					if (_swipeDeltaX > 0 && !leftSwipeAvaliable
					 || _swipeDeltaX < 0 && !rightSwipeAvaliable) {
						_swipeDeltaX = _swipeDeltaX > 0 ? MinSwipeDelta : -MinSwipeDelta;
					} else if (Math.Abs(_swipeDeltaX) > maxSwipeWidth) {
						_swipeDeltaX = maxSwipeWidth * (_swipeDeltaX > 0 ? 1 : -1);
					}
				}

				if (swipeDeltaX != oldValue) {
					drawCell();
				}
			}
		}
		private double _swipeDeltaX;

		/// <summary>
		/// Setting this to true ends a touch. The resting offset for the current state is 0,
		/// LeftSwipeWidth or -RightSwipeWidth. If the finger ended within MinSwipeDelta of it and
		/// no swipe is running, a closed cell that never moved runs its command, and any other cell
		/// is sent to 0. Otherwise a closed cell opens toward the side given by the sign of the
		/// offset, and an open cell also gets x = 0 and so closes.
		/// </summary>
		public bool TouchReleased {
			get => touchReleased;
			set {
				touchReleased = value;

				if (touchReleased) {
					markLastEditedItem();

					double x = 0;
					// Example: when the left side is open at width 200 and the offset is 195, |200
					// - 195| = 5 < 10, so with no swipe in progress a light touch on an open cell
					// closes it.
					if (Math.Abs(((SwipeState == SwipeState.None) ?
						0 : SwipeState == SwipeState.LeftSwipe ?
						LeftSwipeWidth : -RightSwipeWidth) - swipeDeltaX) < MinSwipeDelta && !SwipeInProgress) {
						if (SwipeState == SwipeState.None && swipeDeltaX == 0) {
							ExecuteCommand();
							return;
						}

						// no swipe to perform last minnor touch
						x = 0;
					} else {
						if (SwipeState == SwipeState.None) {
							x = (swipeDeltaX > 0) ? LeftSwipeWidth : -RightSwipeWidth;
						}
					}

					// remove swipe icons on width change
					if (x == 0) {
						designUpdateScrollViews();
					}
					if (!(getBindingContext is null))
						getBindingContext.RecalculateLineBreak(x == 0 ? null : BindingContext as ListRecord);

					animateSwipeReleased(x);
				}
			}
		}
		private bool touchReleased = false;

		private void markLastItem(bool isEdit) {
			(((ListView)parentList)?.BindingContext as RecordListViewModel)?.markLastItem(BindingContext as ListRecord, isEdit);
		}
		private void markLastEditedItem() {
			markLastItem(true);
		}
		public void MarkLastVisibletem() {
			markLastItem(false);
		}

		/// <summary>
		/// Runs on the main thread because it changes bound properties and redraws. SwipeState is
		/// assigned before SwipeInProgress is cleared, so the change handler snaps the offset to
		/// the new state's resting position and not the old one; the final assignment then sets the
		/// offset to the exact target.
		/// </summary>
		private void animateSwipeReleased(double swipeToPos) {
			Device.BeginInvokeOnMainThread(async () => {
				double deltaX = Math.Abs(swipeDeltaX - swipeToPos) / (double)swipeDrawInterval;

				if (deltaX != 0) {
					for (int count = 0; count < swipeAnimationTime - swipeDrawInterval; count += swipeDrawInterval) {
						await Task.Delay(swipeDrawInterval);

						// Each step moves toward the target: toward 0 when closing, whatever the
						// current sign, and toward the sign of the target when opening.
						double change = swipeToPos == 0 ?
						(swipeDeltaX < 0 ? deltaX : -deltaX)
						: swipeToPos > 0 ? deltaX : -deltaX;

						swipeDeltaX += change;
					}
				} else {
					// The offset already equals the target, so no frames are drawn, and a non-zero
					// target is normalised to the full width of its side.
					swipeToPos = swipeToPos == 0 ? 0 : swipeToPos > 0 ? LeftSwipeWidth : -RightSwipeWidth;
				}

				SwipeState = swipeToPos == 0 ? SwipeState.None : swipeToPos > 0 ? SwipeState.LeftSwipe : SwipeState.RightSwipe;
				SwipeInProgress = false;
				swipeDeltaX = swipeToPos;

				if (!(this.getBindingContext is null))
					this.getBindingContext.RecalculateLineBreak(SwipeState == SwipeState.None ? null : BindingContext as ListRecord);

				// update add swipe items to parent
				if (swipeToPos != 0 && DesignModeEnabled) {
					await designAddSwipeViews();
				}
			});
		}

		internal void DesignRemoveLabelScrollItem(object obj) {
			designLabelsScroll?.RemoveLabelScrollItem(obj as ListField);
		}

		internal void DesignAddLabelScrollItem(object obj) {
			designLabelsScroll?.AddLabelScrollItem(obj as ListField);
		}

		/// <summary>
		/// Each action item is a third of 0.66 of the shorter screen side after removing side
		/// padding on both sides; a 400-unit side with 10 units of padding gives (400 - 20) * 0.66
		/// / 3 = 83.6. It is cached statically with 0 meaning not yet computed.
		/// </summary>
		private static double swipeItemWidth {
			get {
				if (_swipeItemWidth == 0) {
					ISystemMethods systemMethods = DependencyService.Get<ISystemMethods>();
					_swipeItemWidth = (Math.Min(systemMethods.ScreenWidth, systemMethods.ScreenHeight) - swipeLeftPadding * 2) * swipeSizeMultiplier / 3;
				}

				return _swipeItemWidth;
			}
		}
		private static double _swipeItemWidth;

		/// <summary>
		/// Cached per cell, with -1 meaning not yet computed.
		/// </summary>
		public double LeftSwipeWidth {
			get {
				if (_leftSwipeWidth == -1) {
					_leftSwipeWidth = getswipeWidth(left: true);
				}
				return _leftSwipeWidth;
			}
		}
		public double RightSwipeWidth {
			get {
				if (_rightSwipeWidth == -1) {
					_rightSwipeWidth = getswipeWidth(left: false);
				}
				return _rightSwipeWidth;
			}
		}

		private double _leftSwipeWidth = -1;
		private double _rightSwipeWidth = -1;

		private int getswipeColumns(bool left) {
			return getswipeColumns(BindingContext as ListRecord, left);
		}

		/// <summary>
		/// Counts only CommandLink items whose LinkType is not IsDown; any other item type is
		/// ignored, and a null record or a null item list gives 0.
		/// </summary>
		internal static int getswipeColumns(ListRecord lr, bool left) {
			if (lr == null) {
				return 0;
			}

			List<object> swipeItems = left ? lr.LeftSwipeItems : lr.RightSwipeItems;

			if (swipeItems == null) {
				return 0;
			}

			return swipeItems.Where(c => {
				var cl = c as CommandLink;
				return cl != null && !cl.LinkType.IsDown();
			}).Count();
		}

		/// <summary>
		/// A side with no actions has width 0. Otherwise the width is the item widths plus the
		/// spacing between them, so 3 columns of 83.6 with spacing 5 give 250.8 + 10 = 260.8. In
		/// design mode, a side with no columns still gets one item width so that it can be shown.
		/// </summary>
		private double getswipeWidth(bool left) {
			if (!(left ? leftSwipeAvaliable : rightSwipeAvaliable)) {
				return 0;
			}

			int columns = this.getswipeColumns(left);
			if (columns == 0 && DesignModeEnabled) {
				return swipeItemWidth;
			}

			ItemStack stack = left ? leftSwipeStack : rightSwipeStack;

			return columns * swipeItemWidth + (columns - 1) * stack.Spacing;
		}

		public SwipeState SwipeState {
			get => (SwipeState)GetValue(SwipeStateProperty);
			private set => SetValue(SwipeStateProperty, value);
		}
		public static BindableProperty SwipeStateProperty = BindableProperty.Create("SwipeState", typeof(SwipeState), typeof(ListCell), SwipeState.None, BindingMode.OneWay);



		/// <summary>
		/// Read from the static stack visibility flags; if both stacks are visible, the left one
		/// takes precedence.
		/// </summary>
		internal static SwipeState currentSwipeState {
			get {
				if (leftSwipeStackIsVisible) {
					return SwipeState.LeftSwipe;
				}

				if (rightSwipeStackIsVisible) {
					return SwipeState.RightSwipe;
				}

				return SwipeState.None;
			}
		}

		private bool? _swipeAvaliable = null;
		private bool leftSwipeAvaliable => swipeAvaliableFor(left: true);
		private bool rightSwipeAvaliable => swipeAvaliableFor(left: false);
		/// <summary>
		/// The record-based part is cached until the binding context changes and needs the record's
		/// own flag plus at least one shown field below the first line; the gallery check is
		/// evaluated on every read.
		/// </summary>
		private bool swipeAvaliable {
			get {
				if (!_swipeAvaliable.HasValue || !_swipeAvaliable.HasValue) {
					ListRecord thisData = BindingContext as ListRecord;
					_swipeAvaliable = thisData != null
					&& thisData.SwipeAvaliable
					&& thisData.ListFields.Any(f => f.Line > 1 && f.ToShow);
				}

				return _swipeAvaliable.Value && validForGallery();
			}
		}

		/// <summary>
		/// In gallery mode, swiping is allowed only when the list shows one cell per row.
		/// </summary>
		private bool validForGallery() => !IsGalleryMode || parentList.CellsInRow == 1;

		private bool canSwipe {
			get {
				ListView parent = parentList;
				return swipeAvaliable && parent != null && parent.CanSwipe;
			}
		}

		/// <summary>
		/// Design mode reports both sides as available; otherwise the record must hold a non-empty
		/// item list for that side.
		/// </summary>
		private bool swipeAvaliableFor(bool left) {
			if (DesignModeEnabled) {
				return true;
			}

			ListRecord thisData = BindingContext as ListRecord;
			if (thisData != null) {
				if (left && thisData.LeftSwipeItems != null || !left && thisData.RightSwipeItems != null) {
					return left ? thisData.LeftSwipeItems.Count > 0 : thisData.RightSwipeItems.Count > 0;
				}
			}

			return false;
		}

		public bool OtherSwipeInProgress => parentList?.OtherSwipeInProgress(this) ?? false;

		public bool SwipeInProgress {
			get => (bool)GetValue(SwipeInProgressProperty);
			set => SetValue(SwipeInProgressProperty, value);
		}
		public static BindableProperty SwipeInProgressProperty = BindableProperty.Create("SwipeInProgress", typeof(bool), typeof(ListCell), false, BindingMode.OneWay, null, swipeInProgressChanged);

		/// <summary>
		/// Starting a swipe asks the list to close other open swipes and locks scrolling on
		/// ParentList so the vertical scroll does not compete with the drag. Ending a swipe snaps
		/// the offset to the resting position for SwipeState and unlocks scrolling. A non-bool
		/// value is logged and otherwise ignored.
		/// </summary>
		private static void swipeInProgressChanged(BindableObject obj, object oldValue, object newValue) {
			ListCell thisCell = obj as ListCell;

			if (!(newValue is bool)) {
				Logger.AddMessageToLog("ListCell swipeInProgressChanged received not bool value");
			}

			if (thisCell == null || ParentList == null || !(newValue is bool)) {
				return;
			}

			if ((bool)newValue) {
				thisCell.RemoveSwipes();
				ParentList.Scrollable = false;
			} else {
				checkAndSetCorrectSwipeLocation(thisCell);
				ParentList.Scrollable = true;
			}
		}

		private static void checkAndSetCorrectSwipeLocation(ListCell cell) {
			if (cell.SwipeState == SwipeState.None && cell.swipeDeltaX != 0) {
				cell.swipeDeltaX = 0;
			} else if (cell.SwipeState == SwipeState.LeftSwipe && cell.swipeDeltaX != cell.LeftSwipeWidth) {
				cell.swipeDeltaX = cell.LeftSwipeWidth;
			} else if (cell.SwipeState == SwipeState.RightSwipe && cell.swipeDeltaX != -cell.RightSwipeWidth) {
				cell.swipeDeltaX = -cell.RightSwipeWidth;
			}
		}

		/// <summary>
		/// Closing a cell clears SwipeInProgress only when the cell was actually offset, but
		/// SwipeState is reset in every case.
		/// </summary>
		public void SetNoneSwipeState() {
			// remove all swipe items if none (make sure to remove only on wanted cell).
			if (swipeDeltaX != 0) {
				swipeDeltaX = 0;
				SwipeInProgress = false;
				if (DesignModeEnabled) {
					designUpdateScrollViews();
					RedrawCell();
				}
			}
			SwipeState = SwipeState.None;
		}

		public void RemoveSwipes() {
			if (parentList != null) {
				parentList.RemoveSwipes();
			}
		}

		/// <summary>
		/// deltaX is the drag distance measured from the resting offset of the current state. A
		/// swipe starts once |deltaX| reaches MinSwipeDelta and stays on for the rest of the
		/// gesture, but canSwipe being false always forces it off. For example, in the None state a
		/// drag of 6 changes nothing and a drag of 12 sets the offset to 12. Starting a swipe also
		/// cancels the list's multiple selection.
		/// </summary>
		public void SwipeTo(double deltaX) {
			if (IsCarouselMode) {
				return;
			}

			double swipeTo = (SwipeState == SwipeState.None ?
				0 : SwipeState == SwipeState.LeftSwipe ?
				LeftSwipeWidth : -RightSwipeWidth) + deltaX;

			SwipeInProgress = canSwipe && (SwipeInProgress || Math.Abs(deltaX) >= MinSwipeDelta);

			if (swipeDeltaX == 0 && DesignModeEnabled) {
				ResetSizes();
			}

			if (SwipeInProgress) {
				(getBindingContext)?.CancelMultipleSelection();

				swipeDeltaX = swipeTo;
			}

			if (SwipeState == SwipeState.None && !SwipeInProgress) {
				designRemoveSwipeLayouts();
			}
		}

		/// <summary>
		/// A quarter of the swipe height, truncated to int and capped at one item width so that an
		/// icon fits inside its column.
		/// </summary>
		private static int swipeIconSize {
			get {
				int r = (int)(swipeHeight * swipeIconMultiplier);

				if (r > swipeItemWidth) {
					r = (int)swipeItemWidth;
				}

				return r;
			}
		}

		/// <summary>
		/// Uses the row height if it is smaller than the list's requested height, otherwise the
		/// list height less the toolbar. A result that is not positive, NaN included, gives 0;
		/// otherwise padding is subtracted and a border width added.
		/// </summary>
		private static double swipeHeight {
			get {
				ListView list = ParentList;
				double max = list != null ? (list.RowHeight < list.HeightRequest ? list.RowHeight : list.HeightRequest - ToolbarView.BarHeight) : 0;

				if (!(max > 0)) {
					return 0;
				}

				return max - Padding + BorderWidth;
			}
		}

		/// <summary>
		/// Reacts only to true. The record's flag is reset to false so that the next true from the
		/// record is a change again. The redraw waits 200 ms on a background task, and RedrawCell
		/// moves the work back to the main thread.
		/// </summary>
		private static void UpdateCellUIChanged(BindableObject bindable, object oldValue, object newValue) {
			ListCell view = bindable as ListCell;

			if (view == null || (newValue is bool && !(bool)newValue)) {
				return;
			}

			if (view?.BindingContext is ListRecord) {
				(view.BindingContext as ListRecord).UpdateRecordUI = false;
			}

			view.updateLabelsWidth = true;

			Task.Run(async () => {
				await Task.Delay(200);
				view.RedrawCell();
			});
		}

		public bool UpdateCellUI {
			get => (bool)GetValue(UpdateCellUIProperty);
			set => SetValue(UpdateCellUIProperty, value);
		}
		public static BindableProperty UpdateCellUIProperty = BindableProperty.Create("UpdateCellUI", typeof(bool), typeof(ListCell), defaultValue: false, propertyChanged: UpdateCellUIChanged);

		/// <summary>
		/// In design mode, an open cell whose offset no longer matches its side's width after
		/// ResetSizes is swiped again with the full width, relying on the clamping in swipeDeltaX,
		/// while swipeRelayout is set. The flag is cleared after the swipe items are updated.
		/// </summary>
		public void RedrawCell() {
			Device.BeginInvokeOnMainThread(async () => {
				if (DesignModeEnabled && SwipeState != SwipeState.None) {
					ResetSizes();
					if ((SwipeState == SwipeState.LeftSwipe && LeftSwipeWidth != swipeDeltaX) || (SwipeState == SwipeState.RightSwipe && RightSwipeWidth != -swipeDeltaX)) {
						swipeRelayout = true;
						double swipe = SwipeState == SwipeState.LeftSwipe ? LeftSwipeWidth : -RightSwipeWidth;
						SwipeTo(swipe);
						ResetSizes();
					}
				}
				drawCell();
				if (SwipeState != SwipeState.None) {
					await designUpdateSwipeItems();
				}
				swipeRelayout = false;
			});
		}

		private Color? drawingCellColor {
			get;
			set;
		}
		private Color prevCellColor {
			get;
			set;
		}

		/// <summary>
		/// Without a record the plain card color is returned. A set drawingCellColor overrides the
		/// status colors. Pending, error and updating records get their own theme colors, and other
		/// records get the tile color in gallery mode. The comparison with the previous color runs
		/// before prevCellColor is overwritten.
		/// </summary>
		public Color CellColor {
			get {
				ListRecord record = BindingContext as ListRecord;
				if (record == null) {
					return prevCellColor = Theme.CardColor;
				}

				if (drawingCellColor is Color) {
					return drawingCellColor.Value;
				}

				Color result;
				switch (record.RecordStatus) {
					case Status.DataError:
						result = Theme.CardColorError;
						break;
					case Status.DataUpdatePending:
						result = Theme.CardColorUpdatePending;
						break;
					case Status.DataInsertPending:
						result = Theme.CardColorInsertPending;
						break;
					case Status.DataUpdating:
						result = Theme.CardColorProcessing;
						break;
					default:
						RecordListViewModel listVM = (((ListView)parentList)?.BindingContext as RecordListViewModel);
						result = listVM != null && listVM.IsGalleryMode ? Theme.ListTilesCardColor : Theme.CardColor;
						break;
				}

				notifyColorUpdated(result);

				return prevCellColor = result;
			}
		}

		public bool ColorChanged {
			get => (bool)GetValue(ColorChangedProperty);
			set => SetValue(ColorChangedProperty, value);
		}
		public static BindableProperty ColorChangedProperty = BindableProperty.Create("ColorChanged", typeof(bool), typeof(ListCell), defaultValue: false);

		public bool DisposeCell {
			get => (bool)GetValue(DisposeCellProperty);
			set => SetValue(DisposeCellProperty, value);
		}
		public static BindableProperty DisposeCellProperty = BindableProperty.Create("DisposeCell", typeof(bool), typeof(ListCell), defaultValue: false);

		public double ImageSize => ((ListView)parentList)?.ImageSize ?? 0;

		/// <summary>
		/// Only sets ColorChanged to true; it is never set back to false here.
		/// </summary>
		private void notifyColorUpdated(Color c) {
			if (prevCellColor != c) {
				ColorChanged = true;
			}
		}

		public double CellHeight => ((ListView)parentList)?.RowHeight ?? 0;

		/// <summary>
		/// The toolbar width split across the cells in a row, less side padding on both sides. It
		/// is cached with -1 as the sentinel and stays -1 while the cell has no parent list.
		/// </summary>
		public double CellWidth {
			get {
				if (_cellWidth == -1 && parentList != null) {
					_cellWidth = (mainList.toolbarView.WidthRequest / (double)parentList.CellsInRow) - (leftPadding * 2);
				}

				return _cellWidth;
			}
		}
		private double _cellWidth = -1;

		/// <summary>
		/// For example, a 360-unit screen with 2 cells per row and padding 4 gives 360 / 2 - 8 =
		/// 172.
		/// </summary>
		internal static double CalculateCellWidth(int cellsInRow, double padding) {
			return DependencyService.Get<ISystemMethods>().ScreenWidth / (double)cellsInRow - (padding * 2);
		}

		/// <summary>
		/// Shared by every cell. ParentList is the most recently added list, so the static swipe
		/// code always acts on the top list. Adding does not check for duplicates, and removing
		/// takes out only the first match.
		/// </summary>
		private static List<ListView> parentListList {
			get;
			set;
		} = new List<ListView>();

		public static ListView ParentList {
			get => parentListList.LastOrDefault();
		}

		public static void AddParentList(ListView list) {
			if (list != null && parentListList != null) {
				parentListList.Add(list);
			}
		}

		public static void RemoveParentList(ListView list) {
			if (list != null && parentListList.Count > 0 &&
				parentListList.Contains(list)) {
				parentListList.Remove(list);
			}
		}

		private ListView parentList {
			get;
			set;
		} = null;

		/// <summary>
		/// The swipe background, icons and menu are added after the main view. The cell's
		/// UpdateCellUI and MultiSelected values are bound to the matching properties of the record
		/// in the binding context.
		/// </summary>
		public ListCell(ListView parentList) {
			this.parentList = parentList;

			CustomLayout cell = createMainView();

			// A 0 to 1 pixel wide gap must be between the labels container and the swipe background so the labels wont remine when swiping.
			// android set this as 0 width container (does not require the background view).
			View = cell;
			var cells = cell.Children;
			cells.Add(swipeBackground = new BoxView {
				IsVisible = false,
				BackgroundColor = Color.White,
				VerticalOptions = LayoutOptions.Fill,
				HorizontalOptions = LayoutOptions.Fill
			});
			cell.Children.Add(cellIcons = createCellIcons());
			cell.Children.Add(cellMenu = createCellMenu());

			leftBorder = createBorder(vertical: true);
			rightBorder = createBorder(vertical: true);
			upperBorder = createBorder(vertical: false);
			bottomBorder = createBorder(vertical: false);

			this.SetBinding(UpdateCellUIProperty, ListRecord.UpdateRecordUIProperty.PropertyName);
			this.SetBinding(MultiSelectedProperty, ListRecord.MultiSelectedProperty.PropertyName);
			if (Device.RuntimePlatform == "UWP") {
				cell.BackgroundColor = Color.White; // set background color for swipe gap
				(View as ListCellLayout)?.GestureRecognizers?.Add(tapGesture);
			}
		}

		private IGestureRecognizer tapGesture
			=> _tapGesture ?? (_tapGesture = new TapGestureRecognizer() {
				Command = new Xamarin.Forms.Command(() => {
					tappedFunc();
				})
			});
		private IGestureRecognizer _tapGesture = null;

		/// <summary>
		/// On UWP, a tap is ignored while a design-mode cell is open. Otherwise a tap on an idle,
		/// closed cell runs its command, and a tap on an open or swiping cell closes it.
		/// </summary>
		private void tappedFunc() {
			ListCellLayout cellView = View as ListCellLayout;
			if (cellView != null) {
				if (Device.RuntimePlatform == "UWP") {
					if (cellView.Cell.DesignModeEnabled && cellView.Cell.SwipeState != SwipeState.None) {
						return;
					}
				}
				if (!cellView.Cell.SwipeInProgress && cellView.Cell.SwipeState == SwipeState.None) {
					cellView.Cell.ExecuteCommand();
				} else {
					SetNoneSwipeState();
				}
			}
		}

		private double nonImageCellSpace = 0;
		private List<ListField> _getRecordFields;
		private List<ListField> _getGalleryRecordFields;
		private bool updateLabelsWidth = true;
		private bool updateDesignIcons = true;
		private bool hasError;
		private double[] cellMinSizes;
		private double[] cellDesiredSizes;
		private double[] cellWidthForLayout;
		private const int maxRecursionCalls = 20;
		private int lineBreakCalls;
		private bool swipeRelayout;

		/// <summary>
		/// Cells are reused for other records, so every cache derived from the previous record is
		/// cleared first. When the cell gets a record it is closed (except on UWP), sized to the
		/// row height, filled and drawn, and the record is marked as the last visible item. A null
		/// binding context releases the cell through Dispose.
		/// </summary>
		protected override void OnBindingContextChanged() {
			updateCellIconsBindindingContext();

			_getRecordFields = null;
			_getGalleryRecordFields = null;

			ResetSizes();

			base.OnBindingContextChanged();
			updateLabelsWidth = true;
			updateDesignIcons = true;

			if (ResetFastLayouts) {
				ResetFastLayouts = false;

				if (mainList != null) {
					mainList.ResetFastLayouts();
				}
			}

			if (Device.RuntimePlatform != "Android" && cellMenu != null) { // on droid the binding works automatically
				cellMenu.BindingContext = BindingContext is ListRecord ? BindingContext : null;
			}

			resetPaddingSize();

			_swipeAvaliable = null;

			if (BindingContext != null) {
				if (Device.RuntimePlatform != "UWP") {
					SetNoneSwipeState();
				}

				// we use the data of a template EVEN before calculating requists.
				List<ListField> items = getRecordFields(BindingContext as ListRecord);
				if (items != null && items.Count > 0) {
					if (Height != CellHeight) {
						Height = CellHeight;
					}

					recalculateNonImageSpace(items);

					addItemsToCell();

					drawCell();
				}

				{
					// The list view model is reached through the parent list and not through the
					// cell's own binding context, which is the record.
					var rlvm = ((ListView)parentList)?.BindingContext as RecordListViewModel;
					if (rlvm != null) {
						if (Device.RuntimePlatform == "UWP") {
							parentList.AddVisibleCell(this);
						}
						rlvm.MarkLastVisibleItem(this.BindingContext as ListRecord);
						if (App.IsDesignApp && !rlvm.DesignModeEnabled) {
							designRemoveSwipeLayouts();
						}
					}
				}
			} else {
				ResetSizes();
				Dispose();
			}
		}



		#region custom conterter
		private static IValueConverter _linesToHideIcon = null;
		#endregion


		private static double _swipeLeftPadding = -1;

#region Background Color

		public readonly static Color SelectedBackgroundUWP = Color.LightBlue;

		public static BindableProperty MultiSelectedProperty = BindableProperty.Create("MultiSelected",
			typeof(bool),
			typeof(ListCell),
			default(bool),
			BindingMode.OneWay);

#endregion



		public static int MultiSelectionPressTime = 900;

		private TintColorConverterClass tintColorConverter;



		private List<Image> iconsDesignLayouts = new List<Image>();
		private List<DragGestureRecognizer> additionalDrag = new List<DragGestureRecognizer>();
		private List<DropGestureRecognizer> additionalDrop = new List<DropGestureRecognizer>();

		/// <summary>
		/// Returns the list's view model, not the cell's record; it is null when the cell has no
		/// parent list or the list is bound to something else.
		/// </summary>
		public RecordListViewModel getBindingContext {
			get {
				return ((ListView)parentList)?.BindingContext as RecordListViewModel;
			}
		}

		/// <summary>
		/// Both modes read as false when no view model is reachable.
		/// </summary>
		public bool IsGalleryMode => getBindingContext?.IsGalleryMode ?? false;
		public bool IsCarouselMode => getBindingContext?.IsCarouselMode ?? false;

		/// <summary>
		/// Without a view model, the gallery image state falls back to NoImage.
		/// </summary>
		public GalleryViewMode GalleryImageState {
			get {
				return getBindingContext?.GalleryImageState ?? GalleryViewMode.NoImage;
			}
		}
	}
}
