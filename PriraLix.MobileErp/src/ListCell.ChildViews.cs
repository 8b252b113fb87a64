/*
 * Builds and maintains the child views of a list cell: the main layout, left and right swipe
 * stacks with their button template, the first-line icon strip and the "dots" item menu. It also
 * places design-mode swipe placeholder boxes and icon screenshots. Layout works in cell
 * coordinates from CellWidth, CellHeight, leftPadding and swipeDeltaX, adding views to the
 * CustomLayout in base.View on demand. ExecuteCommand routes a tap to design cleanup, a processing
 * error, multi-selection, a catalog tap or the view model's tap command. Dispose either clears
 * only the image source or fully tears down gestures, children and cached references.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using PriraLix.MobileErp.Models;
using Xamarin.Forms;

namespace PriraLix.MobileErp
{
	public partial class ListCell : ViewCell, IResizableCell, IDisposable
	{
		/// <summary>
		/// Computed once and cached in _swipeLeftPadding, where a negative value marks it as not
		/// yet computed. Padding plus border is floored to whole device pixels: 5.3 at density 2
		/// gives floor(10.6)/2 = 5.0.
		/// </summary>
		private static double swipeLeftPadding { get { if (_swipeLeftPadding < 0) _swipeLeftPadding = Math.Floor((ListCell.Padding + ListCell.BorderWidth) * ListCell.density) / ListCell.density; return _swipeLeftPadding; } }

		internal double leftPadding {
			get {
				// Gallery cells ignore the border padding: Android uses the theme's inner padding
				// and other platforms use 0.
				if (IsGalleryMode) return Device.RuntimePlatform == Device.Android ? Theme.ListInnerPadding : 0;
				// Same pixel snapping as swipeLeftPadding, but computed on every read.
				return Math.Floor((Padding + BorderWidth) * density) / density;
			}
		}

		/// <summary>
		/// Padding is zero because children are placed by absolute layout bounds. Visibility
		/// follows the binding context's IsVisible.
		/// </summary>
		private CustomLayout createMainView()
		{
			ListCellLayout mainView = new ListCellLayout(this);
			mainView.Padding = 0;
			mainView.SetBinding(VisualElement.IsVisibleProperty, "IsVisible");
			return mainView;
		}

		/// <summary>
		/// The right stack is marked RTL. The template closure shares one captured counter, so
		/// successive buttons receive 2, 1, 0 and so on.
		/// </summary>
		private static ItemStack createSwipeStack(bool left)
		{
			SwipeItemStack swipe = new SwipeItemStack();
			swipe.Spacing = 1;
			swipe.IsRTL = !left;
			int bgIndex = 2;
			swipe.ItemTemplate = new DataTemplate(() => { return createSwipeTemplate(bgIndex--); });
			return swipe;
		}

        /// <summary>
        /// Places DesignSwipeBoxView placeholders across a swipe area of the given width, one per
        /// column plus one extra, reusing existing boxes and removing surplus ones. Tooltip and
        /// SwipeCustomButton links are left out of the order mapping but still count as columns.
        /// Outside design mode a missing item list returns early; in design mode it yields zero
        /// columns and one full-width box.
        /// </summary>
        private void layotSwipeInsertBoxes(SwipeItemStack swipe, bool left, double width)
        {
			List<object> items = (swipe?.BindingContext as  List<object>)?.Where(i => i is CommandLink l && l.LinkType != CommandLinkType.Tooltip && l.LinkType != CommandLinkType.SwipeCustomButton).ToList();
			CustomLayout mainView = base.View as CustomLayout;
			if ((items == null && !DesignModeEnabled) ||  mainView == null) return;
			int columns = countSwipeColumns(swipe.BindingContext as List<object>);
			int countSwipeBoxes = columns + 1;
			// Each box is a third of a column: width 300 with 2 columns gives 50.
			double swipeBoxWidth = columns > 0 ? width / columns / 3 : width;
			List<DesignSwipeBoxView> swipeBoxes = mainView?.Children?.Where(c => c is DesignSwipeBoxView)?.Cast<DesignSwipeBoxView>()?.ToList();
			double cmdX = left ? leftPadding : CellWidth - width - leftPadding;
			// With a single box, the requested surplus equals the existing count, so every old box
			// is removed and a fresh one is created below.
			removeExtraSwipeBoxes(mainView, swipeBoxes.Count - (countSwipeBoxes == 1 ? 0 : countSwipeBoxes));
			swipeBoxes = mainView?.Children?.Where(c => c is DesignSwipeBoxView)?.Cast<DesignSwipeBoxView>()?.ToList();
			if (countSwipeBoxes == 1) swipeBoxes.Clear();
			for (int i = 0; i < countSwipeBoxes; i++)
			{
				DesignSwipeBoxView swipeBox = swipeBoxes != null && swipeBoxes.Count > i ? swipeBoxes[i] : null;
				bool exists = swipeBox != null;
				double height = CellHeight;
				if (!exists) swipeBox = new DesignSwipeBoxView(swipeBoxWidth, height);
				swipeBox.UpdateTransperancy(countSwipeBoxes > 1);
				// The first box always gets order 1. Box i takes LinkOrder+1 of items[i-1], or 0
				// when there is no such item.
				swipeBox.CmdOrder = i != 0 ? (items != null && items.Count() > i - 1 ? (items[i - 1] is CommandLink clink ? clink.LinkOrder + 1 : 0) : 0) : 1;
				// The first box is shifted by leftPadding and the last is pulled back by half a
				// box width. Boxes in between are not shifted.
				double padding = i == 0 ? leftPadding : i == countSwipeBoxes - 1 ? -(swipeBoxWidth / 2) : 0;
				CustomLayout.SetLayoutBounds(swipeBox, new Rectangle(cmdX + padding, 0, swipeBoxWidth, height));
				if (!exists && mainView != null)
					mainView.Children?.Add(swipeBox);
				// Advances one column, less half a box after the first box on the left side. Left,
				// width 300, 2 columns, padding p: boxes land at 2p, p+125 and p+250. With zero
				// columns only one box exists, so the infinite step is never used for placement.
				cmdX += width / columns - (i == 0 ? (left ? 1 : 0) * swipeBoxWidth / 2 : 0);
			}
			// For the right stack in RTL, orders are reassigned over the boxes in reversed child
			// order, mirroring the mapping.
			if (Translate.RTL && !left)
			{
				List<DesignSwipeBoxView> swipeBoxesrev = mainView?.Children?.Where(ch => ch is DesignSwipeBoxView)?.Cast<DesignSwipeBoxView>()?.Reverse()?.ToList();
				if (items != null)
				{
					for (int i = 0; i < (items.Count + 1) && i < swipeBoxesrev.Count; i++)
					{
						var swipeBox = swipeBoxesrev[i];
						swipeBox.CmdOrder = i != 0 ? (items != null && items.Count() > i - 1 ? (items[i - 1] is CommandLink clink ? clink.LinkOrder + 1 : 0) : 0) : 1;
					}
				}
			}
		}

		/// <summary>
		/// Removes the first count placeholder boxes in child order. A count larger than the number
		/// present simply removes all of them.
		/// </summary>
		private void removeExtraSwipeBoxes(CustomLayout mainView, int count)
		{
			if (mainView == null || count <= 0) return;
			List<View> swipeBoxes = mainView?.Children?.Where(c => c is DesignSwipeBoxView)?.ToList();
			if (swipeBoxes == null || swipeBoxes.Count == 0) return;
			for (int i = 0; i < count; i++)
			{
				var swipeBox = swipeBoxes.Count > i ? swipeBoxes[i] : null;
				if (swipeBox != null) mainView.Children.Remove(swipeBox);
			}
		}

		/// <summary>
		/// Consumes links from the front until none remain; each pass removes at least the current
		/// link. A Request or SwipeRequestCommand link counts a column and absorbs the non-request
		/// links with the same LinkOrder. The form, tooltip, menu and custom types count a column
		/// and absorb same-order non-request links, which includes themselves. Other types are
		/// dropped uncounted. [Request 1, Tooltip 1, Menu 2] gives 2.
		/// </summary>
		private int countSwipeColumns(List<object> items)
        {
			if (items == null) return 0;
			int columns = 0;
			List<CommandLink> links = new List<object>(items.Where(i => i is CommandLink)).Cast<CommandLink>().ToList();
			while (links.Count > 0)
			{
				CommandLink cl = links?.FirstOrDefault();
				if (cl != null)
				{
					if (cl.LinkType == CommandLinkType.Request || cl.LinkType == CommandLinkType.SwipeRequestCommand)
                    {
						columns++;
						links.RemoveAll(c => c.LinkOrder == cl.LinkOrder && (c.LinkType != CommandLinkType.Request && c.LinkType != CommandLinkType.SwipeRequestCommand));
						links.Remove(cl);
					}
					else if (cl.LinkType == CommandLinkType.SwipeRequestWithForm || cl.LinkType == CommandLinkType.Tooltip || cl.LinkType == CommandLinkType.Menu || cl.LinkType == CommandLinkType.SwipeCustomButton)
						{
						columns++;
						links.RemoveAll(c => c.LinkOrder == cl.LinkOrder && (c.LinkType != CommandLinkType.Request && c.LinkType != CommandLinkType.SwipeRequestCommand));
					}
                    else links.Remove(cl);
				}
			}
			return columns;
		}

		/// <summary>
		/// Acts only when the swipe stack is currently a child. Exceptions from clearing, disposing
		/// and removing are swallowed, and the re-add/remove step still runs.
		/// </summary>
		private void removeSwipe(SwipeItemStack swipe, bool fromRenderer = false)
		{
			CustomLayout mainView = base.View as CustomLayout;
			if (mainView.Children.Contains(swipe))
			{
				try
				{
					swipe.BindingContext = null;
					swipe.DisposeItemStack();
					mainView.Children.Remove(swipe);
					getBindingContext?.RecalculateLineBreak();
				}
				catch (Exception) { }
				reorderLogicalChildrenForSwipe(mainView, swipe);
			}
		}

		/// <summary>
		/// Adding and removing again leaves the stack out of the children while raising the
		/// layout's add and remove notifications once more.
		/// </summary>
		private void reorderLogicalChildrenForSwipe(CustomLayout mainView, SwipeItemStack swipe)
		{
			mainView.Children.Add(swipe);
			mainView.Children.Remove(swipe);
		}

		/// <summary>
		/// Swipe button template: a SwipeButton sized for the swipe row. Its hide-icon line count
		/// comes from MenuItemCommandParameter through the linesToHideIcon converter.
		/// </summary>
		private static IconButton createSwipeTemplate(int bgIndex = 0)
		{
			IconButton button = createButton(true);
			button.TintColor = Theme.SwipeTintColor;
			button.PressedBackgroundColor = Theme.IconButtonDefaultPressedBackgroundColor;
			button.SetDefaultBindings(false);
			button.SetBinding(IconButton.TextLinesToHideIconProperty, "MenuItemCommandParameter", BindingMode.Default, linesToHideIcon);
			return button;
        }

		/// <summary>
		/// The binding context stays null until updateCellIconsBindindingContext supplies the
		/// record's icon items; each item is built by createButtonForTemplate.
		/// </summary>
		private View createCellIcons()
		{
			return new ItemStack()
			{
				Orientation = StackOrientation.Horizontal,
				BindingContext = null,
				ItemTemplate = new DataTemplate(() =>
				{
					return createButtonForTemplate(false);
				}),
			};
		}

		/// <summary>
		/// The swipe variant reads leftSwipeStack's spacing, so leftSwipeStack must already be a
		/// SwipeItemStack before any swipe button is created. The non-swipe variant is a square of
		/// the first-line height.
		/// </summary>
		private static IconButton createButton(bool swipe)
		{
			double buttonSize = Theme.ListCellViewFirstLineHeightSize;
			IconButton button = swipe ? new SwipeButton() : new IconButton();
			button.IconSize = swipe ? swipeIconSize : RecordListView.IconSize;
			button.WidthRequest = swipe ? swipeItemWidth : buttonSize;
			button.HeightRequest = swipe ? swipeHeight - (leftSwipeStack as SwipeItemStack).Spacing * 2 : buttonSize;
			button.TextColor = swipe ? Color.FromHex(Theme.SwipeTintColor) : Theme.IconButtonDefaultTextColor;
			button.BorderWidth = 0;
			button.CornerRadius = 0;
			button.FontFamily = Theme.DefaultFontFamily;
			button.FontSize = swipe ? Theme.ListCellViewFontSize * swipeFontMultiplier : Theme.ListCellViewFontSize;
			button.BackgroundColor = swipe ? Theme.SwipeIconsBackground : Color.Transparent;
			return button;
		}

		/// <summary>
		/// Builds the base as a non-swipe button. Tooltip, icon name and tint are bound per item,
		/// with tint converted from TitleStyle using the gallery flag as the parameter.
		/// </summary>
		private IconButton createButtonForTemplate(bool swipe, int bgIndex = 0)
		{
			IconButton button = createButton(false);
			button.TextLinesToHideIcon = 3;
			button.BorderColor = CellColor;
			button.SetBinding(IconButton.ToolTipProperty, "Title");
			button.SetBinding(IconButton.IconNameProperty, "DisplayText");
			button.SetBinding(IconButton.TintColorProperty, new Binding("TitleStyle", converter: TintColorConverter, converterParameter: IsGalleryMode));
			return button;
		}

		/// <summary>
		/// The menu is transparent in gallery mode, and its command receives ParentRecord. It is
		/// hidden when the bound item has no menu.
		/// </summary>
		private IconButton createCellMenu()
		{
			Color cellColor = IsGalleryMode ? Color.Transparent : CellColor;
			double buttonSize = listCellViewFirstLineHeightSize;
			IconButton menu = new IconButton()
			{
				IconName = "dots",
				IconSize = RecordListView.IconSize,
				WidthRequest = buttonSize,
				HeightRequest = buttonSize,
				TintColor = Theme.CellIconsTintColor,
				CornerRadius = 0,
				BackgroundColor = cellColor
			};
			if (Device.RuntimePlatform != Device.Android) menu.BindingContext = null;
			menu.SetBinding(Button.CommandProperty, "ItemMenuCmd");
			menu.SetBinding(Button.CommandParameterProperty, "ParentRecord");
			menu.SetBinding(VisualElement.IsVisibleProperty, "HasItemMenu");
			return menu;
		}

		/// <summary>
		/// Returns a plain BoxView for either orientation.
		/// </summary>
		private View createBorder(bool vertical)
		{
			return new BoxView();
		}

		private Xamarin.Forms.BoxView swipeBackground { get; set; }

		private View cellIcons { get; set; }

		private IconButton cellMenu { get; set; }

		private View leftBorder { get; set; }

		private View rightBorder { get; set; }

		private View upperBorder { get; set; }

		private View bottomBorder { get; set; }

		/// <summary>
		/// Checks run in priority order. Design mode only removes the drag menu. A record in
		/// processing status shows an error from a background task. Multi-selection lists toggle
		/// the selection. Otherwise swipes are closed and the item is marked as last edited before
		/// the catalog tap, on the main thread, or the view model's tap command runs. The tap
		/// command runs only if the model allows user taps and is not in design mode.
		/// </summary>
		public void ExecuteCommand()
		{
			if (DesignModeEnabled)
			{
				ContentPage.DesignRemoveDragMenu();
				return;
			}
			if (BindingContext is ListRecord cellRecord && cellRecord.IsProcessingStatus)
			{
				Task.Run(async () => await App.INSTANCE.ShowErrorAndWait(BaseViewModel.ProcessingUserMessage, true));
			}
			else
			{
				ListView picker = parentList;
				if (picker != null && picker.IsMultiSelection)
				{
					SetMultiSelection(!MultiSelected);
				}
				else
				{
					RemoveSwipes();
					markLastEditedItem();
					if (isCatalog)
					{
						Device.BeginInvokeOnMainThread(async () => { await executeCatalogTap(); });
					}
					else
					{
						if (parentList != null)
						{
							RecordListViewModel model = parentList.BindingContext as RecordListViewModel;
							ICommand tapCommand = model?.TapCommandForRecord(BindingContext as Record);
							if (tapCommand != null && model != null && model.UserTapAvailable && !model.DesignModeEnabled) tapCommand.Execute(BindingContext);
						}
					}
				}
			}
		}

		#region UWP

		/// <summary>
		/// On UWP, a change of the multi-selected property repaints the layout background to show
		/// selection.
		/// </summary>
		protected override void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
		{
			base.OnPropertyChanged(propertyName);
			if ((Device.RuntimePlatform == Device.UWP) && ListRecord.MultiSelectedProperty.PropertyName.Equals(propertyName))
			{
				ListRecord record = BindingContext as ListRecord;
				if (record != null)
				{
					if (View is ListCellLayout mainView) mainView.BackgroundColor = record.MultiSelected ? SelectedBackgroundUWP : Color.Transparent;
				}
			}
		}

		/// <summary>
		/// parentList is dereferenced without a check, so it must be set. The record is updated
		/// first so the model's recount sees the new value.
		/// </summary>
		public void SetMultiSelection(bool value)
		{
			ListRecord record = BindingContext as ListRecord;
			if (record != null)
			{
				record.MultiSelected = value;
			}
			RecordListViewModel model = parentList.BindingContext as RecordListViewModel;
			if (model != null)
				model.UpdateMultipleSelection();
		}

		/// <summary>
		/// Read from the cell's own bindable property, not from the record.
		/// </summary>
		public bool MultiSelected { get => (bool)this.GetValue(MultiSelectedProperty); }

		#endregion UWP

		/// <summary>
		/// If the list's model keeps design cells, only the image source is released and the cell
		/// stays usable; a missing parentList leads to the full teardown. Full teardown detaches
		/// gestures and the image tap command, removes design layouts and disposes children before
		/// dropping references and setting DisposeCell.
		/// </summary>
		public void Dispose()
		{
			CustomLayout mainView = View as CustomLayout;
			if (parentList?.BindingContext is RecordListViewModel model && !model.DisposeDesignCells)
			{
				if (mainView?.Children?.FirstOrDefault(ch => ch is ListCellImage) is ListCellImage image) image.Source = null;
				return;
			}
			disposeIconsGestures();
			if (Device.RuntimePlatform == Device.UWP)
			{
				(View as ListCellLayout)?.GestureRecognizers?.Clear();
			}
			if (imgTapGesture != null)
			{
				imgTapGesture.CommandParameter = null;
				imgTapGesture.Command = null;
				imgTapGesture = null;
			}
			removeDesignLayouts();
			disposeChildren(mainView);
			parentList = null;
			cellIcons = null;
			cellMenu = null;
			leftBorder = null;
			rightBorder = null;
			bottomBorder = null;
			upperBorder = null;
			_getRecordFields = null;
			DisposeCell = true;
			_tapGesture = null;
			mainView = null;
		}

		/// <summary>
		/// Lays out the menu and icon strip, then refreshes the icons' binding context. In design
		/// mode the update flag is reset when no design image exists at index 0. While swiped or
		/// swiping, design icon layouts are removed and the method returns before
		/// iosIconsBackground. Otherwise design layouts are updated at once or rebuilt 250 ms later
		/// on the main thread.
		/// </summary>
		private void layoutCellIcons(double startY)
		{
			layoutFirstLineIcons(cellMenu, true, startY);
			layoutFirstLineIcons(cellIcons, false, startY);
			updateCellIconsBindindingContext();
			if ((mainList?.BindingContext as BaseViewModel)?.DesignModeEnabled ?? false)
			{
				if (updateDesignIcons && getDesignImageForItem(0) == null) updateDesignIcons = false;
				if (SwipeState != 0 || SwipeInProgress)
				{
					removeDesignIconLayouts();
					return;
				}
				else
				{
					removeExtraDesignIcons();
					if (updateDesignIcons) updateDesignIconsLayouts();
					else Task.Run(async () =>
					{
						await Task.Delay(250);
						Device.BeginInvokeOnMainThread(async () => await layoutDesignIconsLayouts());
					});
				}
			}
			iosIconsBackground();
		}

		/// <summary>
		/// Screenshots the view; a null result yields null. An existing image at that index only
		/// gets a new source. A new one copies size and binding context and gets drag and drop
		/// recognizers, which are tracked in additionalDrag and additionalDrop. The stream factory
		/// creates a new MemoryStream on each call, so the source can be reloaded.
		/// </summary>
		private async Task<DesignUpperImage> createDesignImageFromIcon(View item, int number)
		{
			DesignUpperImage img = getDesignImageForItem(number);
			byte[] bytes = await DependencyService.Get<ISystemMethods>().TakeScreenShot(item);
			if (bytes == null) return null;
			if (img == null)
			{
				ImageSource imgSource = ImageSource.FromStream(() => { return new System.IO.MemoryStream(bytes); });
				img = new DesignUpperImage() { Source = imgSource, WidthRequest = item.WidthRequest, HeightRequest = item.HeightRequest };
				img.BindingContext = item.BindingContext;
				DragGestureRecognizer dragRecognizer = new DragGestureRecognizer() { CanDrag = true };
				dragRecognizer.DragStarting += iconDragStarting;
				dragRecognizer.DropCompleted += iconDragEventDropped;
				additionalDrag.Add(dragRecognizer);
				DropGestureRecognizer dropRecognizer = new DropGestureRecognizer() { AllowDrop = true };
				dropRecognizer.DragOver += iconDropEventDragOver;
				dropRecognizer.Drop += designIconDrop;
				additionalDrop.Add(dropRecognizer);
				img.GestureRecognizers.Add(dragRecognizer);
				img.GestureRecognizers.Add(dropRecognizer);
			}
			else img.Source = ImageSource.FromStream(() => { return new System.IO.MemoryStream(bytes); });
			img.BackgroundColor = CellColor;
			return img;
		}

		/// <summary>
		/// Indexes design images by child order, excluding ListCellImage children. An out-of-range
		/// index returns null.
		/// </summary>
		private DesignUpperImage getDesignImageForItem(int number)
		{
			List<DesignUpperImage> imgs = (base.View as CustomLayout)?.Children?.Where(ch => ch is DesignUpperImage && !(ch is ListCellImage))?.OfType<DesignUpperImage>()?.ToList();
			if (imgs == null || imgs.Count <= number) return null;
			return imgs[number];
		}

		/// <summary>
		/// An empty icon list is treated as null, which hides the strip. The binding context is
		/// reassigned only when the reference changes.
		/// </summary>
		internal void updateCellIconsBindindingContext()
		{
			if (cellIcons == null) return;
			List<object> iconItems = (BindingContext as ListRecord)?.IconItems;
			if (iconItems != null && iconItems.Count() == 0) iconItems = null;
			bool iconsOn = iconItems != null;
			cellIcons.IsVisible = iconsOn;
			if (cellIcons.BindingContext != iconItems) cellIcons.BindingContext = iconItems;
			addRemoveDesignLayouts();
		}

		/// <summary>
		/// Applies on iOS, or in the design app with design mode on. Gallery cells outside design
		/// mode get transparent icon backgrounds; all others use the cell color.
		/// </summary>
		private void iosIconsBackground()
		{
			bool designMode = App.IsDesignApp && DesignModeEnabled;
			if ((Device.RuntimePlatform == Device.iOS || designMode) && cellIcons as CustomLayout != null)
				foreach (var v in (cellIcons as CustomLayout).Children)
						v.BackgroundColor = IsGalleryMode && !designMode ? Color.Transparent : CellColor;
		}

		/// <summary>
		/// The strip is shown when the record has icons and the menu when it has a menu; otherwise
		/// an existing child collapses to an empty rectangle. The menu is one square wide and the
		/// strip is icon count times the first-line height.
		/// </summary>
		private void layoutFirstLineIcons(View v, bool isMenu, double startY)
		{
			var mainView = base.View as CustomLayout;
			ListRecord record = BindingContext as ListRecord;
			if (record == null || mainView == null || v == null) return;
			bool isGallery = IsGalleryMode;
			GalleryViewMode galleryView = GalleryImageState;
			double firstLineHeight = listCellViewFirstLineHeightSize, secondLineHeight = listCellViewLineHeightSize;
			setImageSize(v, isMenu, isGallery, firstLineHeight, secondLineHeight);
			bool hasMenu = record.HasItemMenu;
			// Pending, error and processing colors keep the cell color and default tint on the
			// menu even in gallery mode.
			bool customColor = CellColor == Theme.CardColorInsertPending || CellColor == Theme.CardColorUpdatePending || CellColor == Theme.CardColorError || CellColor == Theme.CardColorProcessing;
			if ((record.HasIcons && !isMenu) || (isMenu && hasMenu))
			{
				Color backgroundColor = isGallery && !(customColor && isMenu) ? Color.Transparent : CellColor;
				if (v.BackgroundColor != backgroundColor) v.BackgroundColor = backgroundColor;
				double size = (isMenu ? 1 : record.IconItems.Count()) * firstLineHeight;
				if (v.WidthRequest != size) v.WidthRequest = size;
				if (v.HeightRequest != firstLineHeight) v.HeightRequest = firstLineHeight;
				double startYDefaultGallery = ((parentList != null ? (parentList.MaxRow - 2) * secondLineHeight : 0) + firstLineHeight);
				if (isMenu && v is IconButton)
				{
					string tintColor = isGallery && !customColor ? Theme.ListTilesCellIconsTintColor : Theme.CellIconsTintColor;
					if ((v as IconButton).TintColor != tintColor) (v as IconButton).TintColor = tintColor;
				}
				startY = isGallery ? (galleryView == GalleryViewMode.ImageUp ? startY : 0) + (isMenu ? 0 : startYDefaultGallery) : 0 ;
				if (isGallery && !isMenu) startY -= (firstLineHeight - secondLineHeight) / 2;
				// Space reserved for the menu: one first-line square when the record has a menu,
				// except for the gallery icon strip.
				double iconSize = hasMenu ? (!isMenu & isGallery ? 0 : firstLineHeight) : 0;
				// LTR puts the menu at the right edge and icons just left of it; RTL mirrors this.
				// The result is shifted by leftPadding and by the current swipe offset.
				double x = leftPadding + ((isMenu) ? (Translate.RTL ? 0 : CellWidth - iconSize) : (Translate.RTL ? iconSize : CellWidth - v.WidthRequest - iconSize));
				if (mainView?.Children?.Contains(v) == false) mainView.Children.Add(v);
				CustomLayout.SetLayoutBounds(v, new Rectangle(swipeDeltaX + x, startY, v.WidthRequest + 1, v.HeightRequest));
			}
			else
			{
				if (mainView?.Children?.Contains(v) == true) CustomLayout.SetLayoutBounds(v, new Rectangle(0, 0, 0, 0));
			}
		}

		/// <summary>
		/// The menu icon is CardIconsScale times the first-line height, truncated: 0.6 × 30 gives
		/// 18. Strip buttons stay first-line squares, but gallery mode scales their icons from the
		/// second-line height.
		/// </summary>
		private void setImageSize(View v, bool isMenu, bool isGallery, double firstLineHeight, double secondLineHeight)
		{
			if (isMenu && v is IconButton)
			{
				int sizeM = (int)(Theme.CardIconsScale * firstLineHeight); 
				if ((v as IconButton).IconSize != sizeM) (v as IconButton).IconSize = sizeM;
			}
			else if (!isMenu && (v as CustomLayout)?.Children.Count > 0)
			{
				CustomLayout mainElement = v as CustomLayout;
				IEnumerable<View> icons = (v is CustomLayout ? mainElement?.Children?.Where(c => c is IconButton) : null) ?? new List<View>();
				double size = Theme.CardIconsScale * (isGallery ? secondLineHeight : firstLineHeight);
				foreach (IconButton ib in icons)
				{
					ib.WidthRequest = ib.HeightRequest = firstLineHeight;
					if (ib.IconSize != ((int)size)) ib.IconSize = (int)size;
				}
			}
		}
	}
}
