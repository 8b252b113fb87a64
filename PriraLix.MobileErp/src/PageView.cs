/*
 * Shows a PageViewModel's fields as a vertical list of PageCellView rows inside a scroll view,
 * with a title bar, page toolbar, error label, optional view, OK/Cancel bar and floating button
 * stacked around it by absolute bounds. A binding-context change, a bound property change or a
 * MessagingCenter message from the bound view model calls updateBindingContext. That method syncs
 * the cells with vm.Items in updateItemsList and then forces a layout. LayoutChildren then sets
 * the visibility flags, places views top to bottom by advancing a running startHeight, and lays
 * out each cell either in full or by replaying rectangles cached in pageFastLayouts. The fields
 * prevWidth, prevHeight and prevHasToolbar gate those passes, and RebuildingPage suppresses layout
 * while the page is being rebuilt.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Input;
using PriraLix.MobileErp.Models;
using Xamarin.Forms;
using XamSvg;

namespace PriraLix.MobileErp
{
	public class PageView : ContentPage, INotifyPropertyChanged
	{
        /// <summary>
        /// Read from the platform ISystemMethods service on first use and cached afterwards; a
        /// cached value of zero or less triggers another lookup, so a service that returns 0 is
        /// queried on every read.
        /// </summary>
        public double ScrollPadding { 
            get {
                if (scrollPadding <= 0)
                {
                    scrollPadding = DependencyService.Get<ISystemMethods>().ScrollBarStandardSize;
                }
                return scrollPadding;
            } 
        }
		/// <summary>
		/// Bound in the constructor to the view model's "ErrorTappedCmd"; the error label's tap
		/// gesture executes it.
		/// </summary>
		public static BindableProperty ErrorTappedCommandProperty = BindableProperty.Create(
			"ErrorTappedCommand", typeof(ICommand), typeof(PageView), null, BindingMode.OneWay);

		public ICommand ErrorTappedCommand
		{
			get
			{
				return (ICommand)GetValue(ErrorTappedCommandProperty);
			}
			set
			{
				SetValue(ErrorTappedCommandProperty, value);
			}
		}
		/// <summary>
		/// Multiline text rows are this many cell heights tall; with cellHeight 40 a TextMultiline
		/// row gets 60.
		/// </summary>
		public const double TwoLinesMultiplier = 1.5;
		private const int iosAnimationDelay = 500;
		/// <summary>
		/// Caps the side of the square page image at 80% of the layout width in allocatePageImage.
		/// </summary>
		private const double maxImageWidthScale = 0.8;
        /// <summary>
        /// Bound to the view model's "GalleryImageState"; a change re-runs layout so ImageSize is
        /// applied again.
        /// </summary>
        public static BindableProperty GalleryImageStateProperty = BindableProperty.Create("GalleryImageState", typeof(ImageViewMode), typeof(PageView), ImageViewMode.NoImage, BindingMode.OneWay, propertyChanged: GalleryImageStateChanged);
        private double scrollPadding;
     
        /// <summary>
        /// Changes that arrive before a PageViewModel is bound are ignored; otherwise a relayout is
        /// forced so LayoutChildren does not take its early exit on an unchanged size.
        /// </summary>
        private static void GalleryImageStateChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var myPage = bindable as PageView;
            var vm = myPage?.BindingContext as PageViewModel;
            if (myPage == null || vm == null)
            {
                return;
            }
            myPage.pageForceLayout();
        }
        public ImageViewMode GalleryImageState {
            get {
                return (ImageViewMode)GetValue(GalleryImageStateProperty);
            }
            set
            {
                SetValue(GalleryImageStateProperty, value);
		    }
	    }

        public static BindableProperty IsEditModeProperty = BindableProperty.Create(
			"IsEditMode", typeof(bool), typeof(PageView), false, BindingMode.OneWay);

		public bool IsEditMode
		{
			get
			{
				return (bool)GetValue(IsEditModeProperty);
			}
			set
			{
				SetValue(IsEditModeProperty, value);
			}
		}
        
		/// <summary>
		/// Works as a trigger: only a true value makes every PageCellView rebuild its labels, and
		/// false is ignored.
		/// </summary>
		public static BindableProperty RefreshLabelsProperty = BindableProperty.Create("RefreshLabels", typeof(bool), typeof(PageView), false,
																				  propertyChanged: refreshLabelsChanged, defaultBindingMode: BindingMode.OneWay);
		private static void refreshLabelsChanged(BindableObject bindable, object oldValue, object newValue)
		{
			PageView pv = bindable as PageView;
			if (!(newValue is bool))
			{
				Logger.AddMessageToLog("PageView refreshLabelsChanged received not bool value", false, false, false);
			}
			if (pv == null || !(bool)newValue)
			{
				return;
			}
			var cells = pv.getPageCells;
			if(cells != null)
			    foreach (var cell in cells)
				     (cell as PageCellView)?.RefreshLabels();
		}
		public bool RefreshLabels
		{
			get
			{
				return (bool)GetValue(RefreshLabelsProperty);
			}
			set
			{
				SetValue(RefreshLabelsProperty, value);
			}
		}
		/// <summary>
		/// Bound to the view model's "Title"; a change refreshes the page through
		/// updateBindingContext(false), which is gated the same way as the other non-base callers.
		/// </summary>
		public static BindableProperty TitlebarTitleProperty = BindableProperty.Create("TitlebarTitle", typeof(string), typeof(PageView), null,
		                                                                          propertyChanged: TitlebarTitleChanged, defaultBindingMode: BindingMode.OneWay);
		private static void TitlebarTitleChanged(BindableObject bindable, object oldValue, object newValue)
		{
			PageView pv = bindable as PageView;
			if (pv == null)
			{
				return;
			}
			pv.updateBindingContext(false);
		}
		public string TitlebarTitle
		{
			get
			{
				return (string)GetValue(TitlebarTitleProperty);
			}
			set
			{
				SetValue(TitlebarTitleProperty, value);
			}
		}

		protected ScrollView scrollView
		{
			get;
			set;
		}

		protected OkCancelBar okCancelBar
		{
			get;
			set;
		}

		/// <summary>
		/// True when the bound view model has a non-empty ErrorMessage; setVisibility uses it to
		/// decide whether the error label is placed.
		/// </summary>
		public bool HasError
		{
			get
			{
				return !string.IsNullOrEmpty((BindingContext as PageViewModel)?.ErrorMessage);
			}
		}

		public bool HideOkCancelBar
		{
			get
			{
				return (BindingContext as PageViewModel)?.HideOkCancelBar ?? false;
			}
		}

		public OkCancelBarCustomInfo BarInfo
		{
			get
			{
				return (BindingContext as PageViewModel)?.OkCancelBarInfo;
			}
		}

		/// <summary>
		/// One rectangle list per PageCellView, in child order, recorded by resizeChildren when the
		/// view model uses fast layouts and replayed by layoutFastLayouts. It is cleared by
		/// ResetPageSize and when width and height both change.
		/// </summary>
		private List<List<Rectangle>> pageFastLayouts
		{
			set;
			get;
		}

		internal bool hasFastLayouts
		{
			get
			{
				return pageFastLayouts != null;
			}
		}

		/// <summary>
		/// The bindings are set before any child exists so that view-model values flow in as soon
		/// as a BindingContext arrives. mainLayout starts with the separators and the scroll view.
		/// allocateViews later adds and removes the error label, toolbar, OK/Cancel bar and other
		/// children as their visibility changes.
		/// </summary>
		public PageView()
		{
			this.SetBinding(IsEditModeProperty, "IsEditMode");
			this.SetBinding(RefreshLabelsProperty, "RefreshLabels");
            this.SetBinding(GalleryImageStateProperty, "GalleryImageState");
            var mainLayout = new CustomLayout
			{
				BackgroundColor = Theme.DefaultBgColor
			};
			titleBar = new TitleBar();
			// The title bar background follows the record status through a converter created
			// lazily below.
			titleBar.SetBinding(BackgroundColorProperty, "RecordStatus", converter: recordColorConverter);
			titleSeparator = new BoxView { HeightRequest = 1, Color = Color.Transparent };
			mainLayout.Children.Add(titleSeparator);
			createPageToolbar();
			addErrorLabel();
            this.SetBinding(ErrorTappedCommandProperty, "ErrorTappedCmd");
            this.SetBinding(TitlebarTitleProperty, "Title");
            itemsListSeparator = new BoxView { HeightRequest = 1, Color = Theme.ListSeparatorColor };
			mainLayout.Children.Add(itemsListSeparator);
			addItemsView(mainLayout);
			okCancelBar = createOkCancelBar();
			ChildView = mainLayout;
			AddRemoveEvents();
		}
		/// <summary>
		/// Reset to DefaultCellHeight on every layout pass; each row height, the image size and the
		/// design separator position are multiples of it.
		/// </summary>
		private double cellHeight
		{
			get;
			set;
		}
		/// <summary>
		/// itemsList holds the PageCellView rows and, when present, pageImage at index 0;
		/// allocateItemsList sets their bounds, and the scroll view scrolls it vertically.
		/// </summary>
		private void addItemsView(CustomLayout mainLayout)
		{
			itemsList = new CustomLayout
			{
				HorizontalOptions = LayoutOptions.StartAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand
			};
			scrollView = new ScrollView
			{
				Padding = 0,
				Orientation = ScrollOrientation.Vertical,
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};
			scrollView.Scrolled += scrollViewScrolled;
			scrollView.Content = itemsList;
			mainLayout.Children.Add(scrollView);
		}
		private PageImage pageImage
		{
			get;
			set;
		} = new PageImage();
		private ErrorLabel errorLabel
		{
			get;
			set;
		}
		private void addErrorLabel()
		{
			errorLabel = new ErrorLabel { BackgroundColor = Theme.CardColorError };
			errorLabel.SetBinding(Label.TextProperty, "ErrorMessage");
			var tapped = new TapGestureRecognizer();
            // ErrorTappedCommand is read when the tap happens, so rebinding the property takes
            // effect without reattaching the recognizer.
            tapped.Command = new Xamarin.Forms.Command(() => {
                ErrorTappedCommand?.Execute(null);
            });
            errorLabel.GestureRecognizers.Add(tapped);
        }
        /// <summary>
        /// Scrolling hides the soft keyboard on every platform except iOS.
        /// </summary>
        private void scrollViewScrolled(object sender, ScrolledEventArgs e)
		{
			if (Device.RuntimePlatform == Device.iOS)
			{
				return;
			}
			DependencyService.Get<ISystemMethods>().HideKeyboard();
		}
		private bool firstTimeFocus = true;
		/// <summary>
		/// Runs as async void, so callers do not wait for it. While navigation is in progress it
		/// waits 100 ms once, then reads BindingContext again because it may have changed during
		/// the delay, and asks the view model to move focus past pf.
		/// </summary>
		private async void waitAndFocusAsync(PageField pf)
		{
			var myVM = BindingContext as PageViewModel;
			if (myVM != null)
			{
				if (App.INSTANCE?.NavigationInProgress??false)
				{
					await Task.Delay(100);
				}
				var vm = BindingContext as PageViewModel;
				if (vm != null)
					await vm.FindNextFocus(pf);
			}
		}
		public void FindNextFocus(PageField currentField)
		{
            waitAndFocusAsync(currentField);
        }

		/// <summary>
		/// Static, so the bar is wired purely by binding paths to the view model's edit commands
		/// and OkCancelMode; the commands resolve against the context the bar receives once it is
		/// added to the layout.
		/// </summary>
		internal static OkCancelBar createOkCancelBar()
		{
			OkCancelBar bar = new OkCancelBar();
			bar.HorizontalOptions = LayoutOptions.FillAndExpand;
			bar.OkButton.SetBinding(Button.CommandProperty, "EditOkCommand");
			bar.CancelButton.SetBinding(Button.CommandProperty, "EditCancelCommand");
			bar.NextButton.SetBinding(Button.CommandProperty, "EditNextCommand");
			bar.PrevButton.SetBinding(Button.CommandProperty, "EditPrevCommand");
			bar.NewButton.SetBinding(Button.CommandProperty, "EditNewCommand");
			bar.SetBinding(OkCancelBar.ModeProperty, "OkCancelMode", converter: null);
			return bar;
		}

		private Layout<View> itemsList
		{
			get;
			set;
		}
		private BoxView itemsListSeparator
		{
			get;
			set;
		}
		/// <summary>
		/// Detaches the design drop recognizers, the floating-button gestures, the message
		/// subscriptions and the scroll handler. It then clears the static drag cells. Zeroing the
		/// cached size keeps the next layout pass from being skipped, and nulling okCancelBar makes
		/// updateBindingContext build a new bar.
		/// </summary>
		public override void DisposeResources()
		{
			addRemoveDesignScrollEvents(false);
			floatButton.GestureRecognizers.Clear();
			AddRemoveEvents(false);
			if (scrollView != null)
			{
				scrollView.Scrolled -= scrollViewScrolled;
			}

			if (pageImage != null)
			{
				pageImage.Dispose();
			}
			ResetDragCells();
			base.DisposeResources();
			prevWidth = 0;
			prevHeight = 0;
			okCancelBar = null;
        }
        /// <summary>
        /// dragSource and dragDestination are static, so this clears the drag state shared by every
        /// PageView.
        /// </summary>
        public static void ResetDragCells()
        {
            dragSource = null;
            dragDestination = null;
        }
		/// <summary>
		/// In edit mode the back press is always consumed: it cancels the edit when the view model
		/// allows a back button, and otherwise does nothing but still returns true. Outside edit
		/// mode it returns false and leaves the press to the default handling.
		/// </summary>
		protected override bool BackButtonSpecialAction()
		{
			if (IsEditMode)
			{
				var vm = BindingContext as PageViewModel;
				if (!vm.HasBackButton)
					return true;
				vm.EditCancelCommand.Execute(null);
				return true;
			}
			return false;
		}

		/// <summary>
		/// When zero, computed as ceil(BarHeight / 12 * 0.4 * FontRatio); for example BarHeight 60
		/// and FontRatio 1 give ceil(2.0) = 2. LayoutChildren overwrites it with
		/// DefaultPageFontSize on each pass.
		/// </summary>
		public double PageFontSize
		{
			get
			{
				if (pageFontSize == 0)
				{
									pageFontSize = (int)(Math.Ceiling(ToolbarView.BarHeight / 12 * 0.4 * ToolbarView.FontRatio));
				}
				return pageFontSize;
			}
			set
			{
				pageFontSize = value;
			}
		}
		private double pageFontSize;
		protected bool optionalViewBottom;
		private bool baseWasCalled = false;
		/// <summary>
		/// True only while updateBindingContext runs outside OnBindingContextChanged in design
		/// mode; it lets LayoutChildren skip ReducePageToolbar so an expanded design toolbar stays
		/// open.
		/// </summary>
		private bool donNotRemovePagetoolbar;
		/// <summary>
		/// prevWidth, prevHeight and prevHasToolbar record the last laid-out state; setting
		/// prevHasToolbar to !HasToolbar is how this class forces the next LayoutChildren to run.
		/// </summary>
		private double prevWidth;
		private double prevHeight;
		private bool prevHasToolbar;
		private View titleSeparator
		{
			get;
			set;
		}
		/// <summary>
		/// baseWasCalled becomes true the first time OnBindingContextChanged calls this method and
		/// then stays true; before that, other callers proceed only for lines pages. RebuildingPage
		/// is held true around the rebuild so LayoutChildren ignores intermediate passes. A
		/// relayout is forced only if the page already has a size.
		/// </summary>
		private void updateBindingContext(bool callBase, bool fromStopEdit = false, bool resetfirstTimeFocus = false)
		{
			baseWasCalled = baseWasCalled || callBase;
			if (!baseWasCalled && !fromLines())
			{
				return;
			}
            PageViewModel pvm = BindingContext as PageViewModel;
            if (pvm != null && pvm.IgnoreOnBindingContextChanged)
            {
                return;
            }
            // In design mode an expanded toolbar is switched into its design state, while a
            // collapsed toolbar is reduced; an expanded toolbar outside design mode is left as it
            // is.
            donNotRemovePagetoolbar = !callBase && IsDesignMode;
            if (donNotRemovePagetoolbar && pageToolbarExpanded)
            {
                pageToolbarStartDesignMode();
            }
            else if (!pageToolbarExpanded)
            {
                ReducePageToolbar();
            }
            RebuildingPage = true;
			pageToolbarUpdateBindingContext();

			updateErrorLabel();
            if(App.IsDesignApp)
                addRemoveDesignScrollEvents(IsDesignMode);
			titleBar.BindingContext = BindingContext;
			// Only the OnBindingContextChanged path calls the base handler, so the base logic runs
			// once per real context change and not for message-driven refreshes.
			if (callBase)
				base.OnBindingContextChanged();
			if (BindingContext != null && okCancelBar == null)
			{
				okCancelBar = createOkCancelBar();
			}
			updateItemsList(fromStopEdit);
			RebuildingPage = false;
			// Both prev sizes are zero until the first layout pass, so the forced relayout is
			// skipped then and the platform's own first pass does the work.
			if (prevHeight != 0 && prevWidth != 0 && BindingContext != null)
			{
				prevHasToolbar = !HasToolbar;
				RelayoutContentPage = true;
				ForceLayout();
			}
			// The bool payload of UpdateItemsMessage arrives here as fromStopEdit; after an edit
			// ends, the list returns to the top.
			if (fromStopEdit && BindingContext != null)
				scrollView.ScrollToAsync(0, 0, false);
            donNotRemovePagetoolbar = false;
        }
		/// <summary>
		/// True when the bound page's command type is a lines type; it also selects the lines
		/// variant of LayoutPageCell in resizeChildren.
		/// </summary>
		private bool fromLines()
		{
			var myPage = (BindingContext as PageViewModel)?.myPage;
			if (myPage == null)
				return false;
			return myPage.MyCmdType.IsLines();
		}

		/// <summary>
		/// Always unsubscribes first, so repeated calls never stack handlers, and a call with add
		/// set to false only removes them. Each handler ignores messages whose sender is not the
		/// current BindingContext. The two list-refresh handlers run on the main thread,
		/// dispatching there when they are called from another thread.
		/// </summary>
		private void AddRemoveEvents(bool add = true)
		{
			MessagingCenter.Unsubscribe<BaseViewModel, bool>(this, "UpdateItemsMessage");
			MessagingCenter.Unsubscribe<BaseViewModel, bool>(this, "PageDesignModeActionMessage");
			MessagingCenter.Unsubscribe<PageViewModel, bool>(this, "StartEndPageToolbarDesignMessage");
			MessagingCenter.Unsubscribe<PageViewModel>(this, "UpdatePageToolbarMessage");
			if (add)
			{
				MessagingCenter.Subscribe<BaseViewModel, bool>(this, "UpdateItemsMessage", (sender, t) =>
				{
					if (sender == BindingContext)
					{
						if (App.IsMainThread)
						{
							updateBindingContext(false, t, true);
						}
						else
						{
							Device.BeginInvokeOnMainThread(() =>
								{
									updateBindingContext(false, t, true);
								});
						}
					}
				});
				// After design mode is toggled the page is rebuilt, and the drag menu is removed
				// once the view model reports design mode disabled.
				MessagingCenter.Subscribe<PageViewModel>(this, "PageDesignModeActionMessage", (PageViewModel sender) =>
				{
					if (sender == BindingContext)
					{
						if (App.IsMainThread)
						{
							updateBindingContext(false, false,true);
							var vm = BindingContext as BaseViewModel;
							if (vm != null && !vm.DesignModeEnabled){
									ContentPage.DesignRemoveDragMenu();
							}
						}
						else
						{
							Device.BeginInvokeOnMainThread(() =>
								{
									updateBindingContext(false, false,true);
									var vm = BindingContext as BaseViewModel;
									if (vm != null && !vm.DesignModeEnabled)
									{
										ContentPage.DesignRemoveDragMenu();
									}
								});
						}
					}
				});
				// start switches the page toolbar into design mode and false ends it, for the
				// bound view model only.
				MessagingCenter.Subscribe<PageViewModel, bool>(this, "StartEndPageToolbarDesignMessage", (sender, start) =>
				{
					if (sender == BindingContext)
					{
						if (start)
						{
							pageToolbarStartDesignMode();
						}
						else
							pageToolbarEndDesignMode();
					}
				});
				// Expands a collapsed toolbar before rebinding it so that the updated toolbar is
				// visible.
				MessagingCenter.Subscribe<PageViewModel>(this, "UpdatePageToolbarMessage", (sender) =>
				{
					if (sender == BindingContext)
					{
						if (!pageToolbarExpanded)
						{
							pageToolbarAnimateExpand();
						}
						pageToolbarUpdateBindingContext();
					}
				});
			}
		}

		/// <summary>
		/// Uses the label's bound text when present, otherwise the view model's message; the text
		/// is right-aligned when it is right-to-left, except on Android where it is always
		/// start-aligned.
		/// </summary>
		private void updateErrorLabel()
		{
			errorLabel.BindingContext = BindingContext;
			var errorText = string.IsNullOrEmpty(errorLabel.Text) ? (BindingContext as PageViewModel)?.ErrorMessage : errorLabel.Text;
			errorLabel.HorizontalTextAlignment = Device.RuntimePlatform == Device.Android ? TextAlignment.Start :
				 errorText.IsRTLString() ? TextAlignment.End : TextAlignment.Start;
		}
		protected override void OnBindingContextChanged()
		{
			updateBindingContext(true);
		}
		/// <summary>
		/// Measures the text at the width less one font size and adds one font size of padding;
		/// width 300 with font 14 measures at 286 and then adds 14 to the result.
		/// </summary>
		private void recalculateErrorLabelHeight(double width)
		{
			width -= errorLabel.FontSize;
			errorLabel.HeightRequest =
				DependencyService.Get<ISystemMethods>().MeasureStringHeight(errorLabel.Text, errorLabel.FontFamily, errorLabel.FontSize, width) + errorLabel.FontSize;
        }
        /// <summary>
        /// Left empty, so a child's measure change does not relayout the page; layout here is
        /// driven only by the explicit ForceLayout calls.
        /// </summary>
        protected override void OnChildMeasureInvalidated(object sender, EventArgs e)
        {
        }
		#region portrait and landscape layouts

		/// <summary>
		/// Clearing the cached size and the fast layouts makes the next LayoutChildren do a full
		/// pass and record a fresh cache.
		/// </summary>
		internal override void ResetPageSize()
		{
			base.ResetPageSize();
			prevWidth = prevHeight = 0;
            pageFastLayouts = null;
        }
        
		/// <summary>
		/// Returns early when size and toolbar state are unchanged, during a rebuild, or without a
		/// context. Cached fast layouts are dropped only when both dimensions change from earlier
		/// nonzero values; a width-only change keeps them.
		/// </summary>
		protected override void LayoutChildren(double x, double y, double width, double height)
		{
			if (prevWidth == width && prevHeight == height && prevHasToolbar == HasToolbar || RebuildingPage ||
				BindingContext == null)
				return;
            if (prevWidth > 0 && (prevWidth != width) && prevHeight > 0 && (prevHeight != height))
                pageFastLayouts = null;
			// A date/time picker popup is closed when the width changes from an earlier nonzero
			// value.
			removeDateTimePickerPopup(prevWidth != 0 && prevWidth != width);
			prevHeight = height;
			prevWidth = width;
			prevHasToolbar = HasToolbar;
			bool relayout = RelayoutContentPage;
			if (!donNotRemovePagetoolbar)
			{
				ReducePageToolbar();
			}
			RebuildingPage = true;

			// DoNotUpdateLayout is held true for the whole allocation block and is cleared before
			// base.LayoutChildren runs.
			CustomLayout.DoNotUpdateLayout = true;
			// The toolbar is shown exactly when the page is not in edit mode, and it is assigned
			// only on a difference so no extra property change is raised.
			if (HasToolbar != !IsEditMode)
				HasToolbar = !IsEditMode;
			PageFontSize = DefaultPageFontSize;
			cellHeight = DefaultCellHeight;
			var calculatedChildViewHeight = calculateChildViewHeight(height);
			updateViews(width, calculatedChildViewHeight);
			layoutDesignFloatinButtons();
			allocateViews(width, calculatedChildViewHeight);
			updateChildrensLayouts((int)width, (BindingContext as PageViewModel)?.UseFastLayouts?? false);
			CustomLayout.DoNotUpdateLayout = false;
			RebuildingPage = false;
			base.LayoutChildren(x, y, width, height);
			// After an edit-mode switch every cell is laid out again and regains its tap handler
			// when edit mode is left; otherwise only the title bar is refreshed when a relayout
			// was requested.
			if (isEditModechanged)
			{
				isEditModechanged = false;
				forceLayoutCells();
				titleBar.ForceToLayoutView();

            } else if (relayout)
            {
                titleBar.ForceToLayoutView();
            }
            layoutAttachSharedFileButton();
		}

		private void forceLayoutCells()
		{
			var cells = getPageCells;
			if(cells != null)
				foreach (var cell in cells)
				{
					if (!IsEditMode)
					{
						((PageCellView)cell).AddTap();
					}
					(cell as PageCellView).ForceLayout();
				}
		}

		/// <summary>
		/// Inverse of the 0.4 factor used for fonts: with ListCellViewFontSize 16 and FontRatio 1,
		/// the font is 20 and the cell is 20 / 0.4 = 50.
		/// </summary>
		public static double DefaultCellHeight
		{
			get
			{
				return DefaultPageFontSize / 0.4 / ToolbarView.FontRatio;
			}
		}

		public static double DefaultPageFontSize
		{
			get { return 1.25 * Theme.ListCellViewFontSize; }
		}
		private void removeDateTimePickerPopup(bool rotated)
		{
			if (rotated && App.INSTANCE.popupPage != null && App.INSTANCE.popupPage is PopupDatetimeView)
			{
				App.INSTANCE.RemovePopup();
			}
		}

		private void updateViews(double width, double height)
		{
			updatePageToolBarSize(width, height);
			recalculateErrorLabelHeight(width);
		}
		/// <summary>
		/// Stacks views top to bottom by advancing startHeight: title bar, separator, top OK/Cancel
		/// bar, toolbar, error label, top optional view, separator and scroll view, bottom optional
		/// view, bottom toolbar, bottom OK/Cancel bar, then the floating button. Each view is added
		/// when visible and removed when hidden. With cached fast layouts in use, only the title
		/// bar is placed and the rest keep their earlier bounds.
		/// </summary>
		protected virtual void allocateViews(double width, double height)
		{
			var customLayout = ChildView as Layout<View>;
			if (customLayout == null || customLayout.Children == null || customLayout.Children.Count <= 0)
			{
				return;
			}

			setVisibility();
			double startHeight = allocateTitleBar(width, height);
			if (pageFastLayouts != null)
			{
				var vm = BindingContext as PageViewModel;
				if (vm != null && vm.UseFastLayouts)
				{
					return;
				}
			}
			if (titleSeparatorIsVisible)
			{
				if (!customLayout.Children.Contains(titleSeparator))
				{
					customLayout.Children.Add(titleSeparator);
				}
				CustomLayout.SetLayoutBounds(titleSeparator, new Rectangle(0, startHeight, width, titleSeparator.HeightRequest));
				startHeight += titleSeparator.HeightRequest;
			}
			else if (titleSeparator != null && customLayout.Children.Contains(titleSeparator))
			{
				customLayout.Children.Remove(titleSeparator);
			}
			bool layoutOkCancelButtonsTop = OkCancelBar.OkCancelButtonsPosition == ViewPosition.Top;
			// layoutOkCancelButtons is called here and again at the end with opposite flags, so
			// the bar is placed exactly once, at the top or at the bottom.
			layoutOkCancelButtons(ref startHeight, width, layoutOkCancelButtonsTop);
			// Remembers the y position where a top-positioned toolbar belongs; -1 means none was
			// recorded.
			double addFlexTop = -1;
			double pageToolbarH = pageToolbarHeight();
			if (pageToolBarIsVisible)
			{
				AddRemovePageToolbar(customLayout, true);
				addFlexTop = startHeight;
                // When PageToolbarPosition is 0 the toolbar takes no space at this point; its
                // height is subtracted from the scroll view height below instead.
                startHeight += (int)DisplaySettings.PageToolbarPosition == 0 ? 0 : pageToolbarH;
            }
			else
			{
				AddRemovePageToolbar(customLayout, false);
			}
			if (errorLabelIsVisible)
			{
				// The error label is inserted just before the toolbar in child order when the
				// toolbar is present, and appended otherwise.
				var pageTooblar = customLayout.Children.FirstOrDefault(ch => isPageToolbarView(ch));
				var idx = pageTooblar != null ? customLayout.Children.IndexOf(pageTooblar) : -1;
				if (!customLayout.Children.Contains(errorLabel))
				{
					if (idx >= 0)
						customLayout.Children.Insert(idx, errorLabel);
					else
						customLayout.Children.Add(errorLabel);
				}                
				CustomLayout.SetLayoutBounds(errorLabel, new Rectangle(0, startHeight, width, errorLabel.HeightRequest));
				startHeight += errorLabel.HeightRequest;
			}
			else if (errorLabel != null && customLayout.Children.Contains(errorLabel))
			{
				customLayout.Children.Remove(errorLabel);
			}
			if (optionalView != null && !optionalViewBottom)
			{
				if (!customLayout.Children.Contains(optionalView))
				{
					customLayout.Children.Add(optionalView);
				}
				layoutOptionalView(width, height - startHeight - (!layoutOkCancelButtonsTop && okCancelBarIsVisible ? okCancelBar.HeightRequest : 0));
				CustomLayout.SetLayoutBounds(optionalView, new Rectangle((width - optionalView.WidthRequest) / 2, startHeight, optionalView.WidthRequest, optionalView.HeightRequest));
				startHeight += optionalView .HeightRequest;
            }
			if (scrollView != null && hasItemsList)
			{
				// The scroll view is kept only while some height remains above a bottom OK/Cancel
				// bar; otherwise it and its separator are removed.
				if (height > startHeight + (!layoutOkCancelButtonsTop && okCancelBarIsVisible ? okCancelBar.HeightRequest : 0))
				{
					if (!customLayout.Children.Contains(scrollView))
					{
						customLayout.Children.Add(scrollView);
						customLayout.Children.Add(itemsListSeparator);
					}
					CustomLayout.SetLayoutBounds(itemsListSeparator, new Rectangle(0, startHeight, width, 1));
					startHeight += 1;
					allocateItemsList(width);
					if (optionalView != null && optionalViewBottom)
					{
						layoutOptionalView(width, height - startHeight);
					}
					// The scroll view gets the remaining height: 800 total, startHeight 200 and a
					// bottom bar of 60 leave 540, less any toolbar or bottom optional view
					// heights.
					scrollView.HeightRequest = height - startHeight
						- (!layoutOkCancelButtonsTop && okCancelBarIsVisible ? okCancelBar.HeightRequest : 0)
                        - ((int)DisplaySettings.PageToolbarPosition == 0 && pageToolBarIsVisible ? pageToolbarH : 0)
						- (optionalView != null && optionalViewBottom ? optionalView.HeightRequest : 0);
					CustomLayout.SetLayoutBounds(scrollView, new Rectangle(0, startHeight, width, scrollView.HeightRequest));
					startHeight += scrollView.HeightRequest;
				}
				else if (scrollView != null && customLayout.Children.Contains(scrollView))
				{
					customLayout.Children.Remove(scrollView);
					customLayout.Children.Remove(itemsListSeparator);
				}
			}
			else if (scrollView != null && customLayout.Children.Contains(scrollView))
			{
				customLayout.Children.Remove(scrollView);
				customLayout.Children.Remove(itemsListSeparator);
			}
			if (optionalView != null && optionalViewBottom)
			{
				if (!customLayout.Children.Contains(optionalView))
				{
					customLayout.Children.Add(optionalView);
				}
				CustomLayout.SetLayoutBounds(optionalView, new Rectangle((width - optionalView.WidthRequest) / 2, startHeight, optionalView.WidthRequest, optionalView.HeightRequest));
				startHeight += optionalView.HeightRequest;
            }
			if (pageToolBarIsVisible)
			{
                // A top toolbar uses the recorded position when it is positive; otherwise the
                // toolbar goes at the current startHeight below the content.
                addFlexTop = DisplaySettings.PageToolbarPosition == ViewPosition.Top && addFlexTop > 0 ? addFlexTop : startHeight;
                layoutPageToolbar(0,  addFlexTop);
                startHeight += DisplaySettings.PageToolbarPosition == ViewPosition.Top ? 0 : pageToolbarH;
            }
			layoutOkCancelButtons(ref startHeight, width, !layoutOkCancelButtonsTop);
			allocateFloatingButton(customLayout, width, height);
		}
		/// <summary>
		/// isForLayout marks the pass that matches the configured bar position; when it is false
		/// nothing is added, removed or moved.
		/// </summary>
		protected void layoutOkCancelButtons(ref double startHeight, double width, bool isForLayout)
		{
			var customLayout = ChildView as Layout<View>;
			if (isForLayout && okCancelBarIsVisible)
			{
				if (!customLayout.Children.Contains(okCancelBar))
				{
					customLayout.Children.Add(okCancelBar);
				}
				CustomLayout.SetLayoutBounds(okCancelBar, new Rectangle(0, startHeight, width, okCancelBar.HeightRequest));
				startHeight += okCancelBar.HeightRequest;

			}
			else if (isForLayout && okCancelBar != null && customLayout.Children.Contains(okCancelBar))
			{
				customLayout.Children.Remove(okCancelBar);
			}
		}

		/// <summary>
		/// In edit mode the floating button is removed unless design mode is on or some floating
		/// command is marked ShowInEditMode; otherwise it is laid out.
		/// </summary>
		private void allocateFloatingButton(Layout<View> layout, double width, double height)
		{
			updateFloatingButton();
			if (layout.Children.Contains(floatButton)
			              && (((BindingContext as PageViewModel)?.IsEditMode ?? false)) && !showFloatingInEditMode())
			{
				layout.Children.Remove(floatButton);
			}
			else
			{
				layoutFloatingButton(width, height);
			}
		}
		private bool showFloatingInEditMode()
		{
			if (IsDesignMode)
				return true;
			var vm = BindingContext as PageViewModel;
			return vm?.FloatingButtonCommands?.Where(cmd => cmd?.ShowInEditMode ?? false)?.Any() == true;
		}

		protected View optionalView { get; set; }

		/// <summary>
		/// A virtual hook for subclasses; the base version ignores the available size and only lays
		/// out the view's own content.
		/// </summary>
		protected virtual void layoutOptionalView(double availableWidth, double availableHeight)
		{
			if (optionalView == null)
			{
				return;
			}
			CustomLayout.LayoutMainView(optionalView);
		}

		protected virtual bool hasItemsList
		{
			get
			{
				return itemsList != null && itemsList.Children.Count > 0;
			}
		}
		/// <summary>
		/// Computes the four visibility flags from edit mode, design mode and view-model state, and
		/// syncs the OK/Cancel mode and custom info. It then forces the optional view visible and
		/// pushes edit mode and the integer font size into each cell before updating that cell's
		/// field visibility.
		/// </summary>
		private void setVisibility()
		{
			titleSeparatorIsVisible = titleSeparator != null && !IsEditMode;
            pageToolBarIsVisible = pageToolbarIsVisible() && !IsEditMode;
			errorLabelIsVisible = errorLabel != null && HasError;
			okCancelBarIsVisible = okCancelBar != null && ((IsEditMode && !HideOkCancelBar) || IsDesignMode);
			var preferredMode = (BindingContext as PageViewModel).OkCancelMode;
			if (okCancelBar != null && okCancelBar.Mode != preferredMode)
			{
					okCancelBar.Mode = preferredMode;
			}
			if (okCancelBar != null && okCancelBar.Mode == OkCancelMode.CustomMode && BarInfo != null)
			{
				okCancelBar.SetCustomInfo(BarInfo);
			}
			if (optionalView != null && !optionalView.IsVisible)
			{
				optionalView.IsVisible = true;
			}
			if (hasItemsList)
			{
				for (int i = 0; i < itemsList.Children.Count; i++)
				{
					var cell = itemsList.Children[i] as PageCellView;
					if (cell != null)
					{
						if (cell.IsEditMode != IsEditMode)
						{
							cell.IsEditMode = IsEditMode;
						}
						if (cell.FontSize != (int)PageFontSize)
						{
							cell.FontSize = (int)PageFontSize;
						}
						cell.updateVisibility(cell.BindingContext as PageField, IsEditMode, false);
					}
				}
			}
		}

		/// <summary>
		/// Replays the cached rectangles when fast layouts are enabled and cached; otherwise it
		/// does a full layout, which also records the cache. Both paths size the cells with
		/// prevWidth, which LayoutChildren has just set.
		/// </summary>
		internal void updateChildrensLayouts(int width, bool useFastLayouts)
		{
            if (useFastLayouts && pageFastLayouts != null)
            {
                layoutFastLayouts((int)prevWidth);
                return;
            }

            resizeChildren((int)prevWidth, useFastLayouts);
        }
        /// <summary>
        /// A recording pass starts a fresh cache and adds one entry per PageCellView in child
        /// order, the order that layoutFastLayouts relies on.
        /// </summary>
        private void resizeChildren(int width, bool useFastLayouts)
        {
            if (useFastLayouts)
            {
                pageFastLayouts = new List<List<Rectangle>>();
            }
			foreach (View child in itemsList.Children)
            {
				if (child is PageCellView)
				{
					var currentCellHeight = calculateItemRowHeight((PageCellView)child);
					var childLayouts = ((PageCellView)child).LayoutPageCell(width, currentCellHeight, false,fromLines());
                    if(useFastLayouts)
                        pageFastLayouts.Add(childLayouts);
                }
			}
        }
		/// <summary>
		/// An edit-mode change marks LayoutChildren to refresh every cell, adds the design
		/// separator when it applies, and forces a relayout.
		/// </summary>
		protected override void OnPropertyChanged(string propertyName = null)
		{
			base.OnPropertyChanged(propertyName);
			if ((nameof(IsEditMode)).Equals(propertyName) && BindingContext != null)
			{
				isEditModechanged = true;
				addRemoveDesignSeparator(true);
				pageForceLayout();
			}
		}

		private bool titleSeparatorIsVisible
		{
			get;
			set;
		}

        private bool pageToolBarIsVisible
        {
            get;
            set;
        }

        private bool errorLabelIsVisible
		{
			get;
			set;
		}

		private bool okCancelBarIsVisible
		{
			get;
			set;
		}

		private bool isEditModechanged = false;

		/// <summary>
		/// Setting prevHasToolbar to the opposite of HasToolbar defeats LayoutChildren's
		/// unchanged-state check, so ForceLayout actually reaches the allocation code.
		/// </summary>
		private void pageForceLayout()
		{
			prevHasToolbar = !HasToolbar;
			ForceLayout();
		}

		private void allocateItemsList(double width)
		{
			allocateItemsList(width, false);
		}

		/// <summary>
		/// Runs the list walk without setting any bounds and returns the content height of the rows
		/// only.
		/// </summary>
		protected double calculateItemsTotalHeight()
		{
			return allocateItemsList(0, true);
		}

		/// <summary>
		/// Pairs vm.Items with the cells by index and stops at the shorter list, starting below the
		/// page image. In design mode it adds the separator's height at the first hidden field that
		/// follows a shown one. unEditLastHeight is reset by each editable row and grows through
		/// trailing non-editable rows; rows of 50 that are editable, locked, locked give 150.
		/// </summary>
		private double allocateItemsList(double width, bool calculateOnly)
		{
			PageViewModel vm = BindingContext as PageViewModel;
			var pageCells = itemsList.Children?.Where(ch => ch is PageCellView)?.ToList();
			if (vm == null || pageCells == null)
			{
				return 0;
			}
			var startHeight = calculateOnly ? 0 : allocatePageImage(width);
			var unEditLastHeight = 0d;
			var idm = IsDesignMode;
			addRemoveDesignSeparator(false);
			for (int i = 0; i < vm.Items.Count; i++)
			{
				if (i >= pageCells.Count)
				{
					break;
				}
				var child = pageCells[i];
				var currentCellHeight = calculateItemRowHeight(child as PageCellView);
				if (idm && designSeparator != null)
				{
					var pf = child?.BindingContext as PageField;
					if (pf != null && i > 0 && !pf.ToShow)
					{
						var prevPF = pageCells[i - 1]?.BindingContext as PageField;
						if(prevPF != null && prevPF.ToShow)
							startHeight += designSeparator.HeightRequest;
					}
				}
				if (!calculateOnly && !(child is PageImage))
				{
					CustomLayout.SetLayoutBounds(child, new Rectangle(0, startHeight, width, currentCellHeight));
				}
				startHeight += currentCellHeight;
				unEditLastHeight = currentCellHeight + (vm.Items[i].IsEditable ? 0 : unEditLastHeight);
			}
			allocateDesignSeparator();
			var additionalSpace = calculateAdditionalSpace(unEditLastHeight);
			if (!calculateOnly)
				itemsList.HeightRequest = startHeight + additionalSpace;
			return startHeight;
		}
		/// <summary>
		/// Shared by all PageView instances and cleared by ResetDragCells.
		/// </summary>
		internal static PageCellView dragSource;
		internal static PageCellView dragDestination;
		/// <summary>
		/// DESIGN MODE
		/// </summary>
		/// <param name="add">If set to <c>true</c> add.</param>
		private void addRemoveDesignScrollEvents(bool add)
		{
			addRemoveOkCancelEvents(add);
			addRemoveTollbarEvents(add);
			addRemoveTitlesEvents(add);
		}

		private void addRemoveTitlesEvents(bool add)
		{
			if (titleBar == null || !titleBar.IsVisible)
				return;
			if (add)
			{
				var dd = new DropGestureRecognizer { AllowDrop = true };
				dd.DragOver += toolbarDragOver;
				titleBar.GestureRecognizers.Add(dd);
			}
			else
			{
				var dd = titleBar.GestureRecognizers.FirstOrDefault(g => g is DropGestureRecognizer) as DropGestureRecognizer;
				if (dd != null)
				{
					dd.DragOver -= toolbarDragOver;
					titleBar.GestureRecognizers.Remove(dd);
				}
			}
		}

		private void addRemoveTollbarEvents(bool add)
		{
			if (toolbarView == null)
				return;
			if (add)
			{
				var dd = new DropGestureRecognizer { AllowDrop = true };
				dd.DragOver += toolbarDragOver;
				toolbarView.GestureRecognizers.Add(dd);
			}
			else
			{
				var dd = toolbarView.GestureRecognizers.FirstOrDefault(g => g is DropGestureRecognizer) as DropGestureRecognizer;
				if (dd != null)
				{
					dd.DragOver -= toolbarDragOver;
					toolbarView.GestureRecognizers.Remove(dd);
				}
			}
		}

		/// <summary>
		/// Dragging over the title bar or the toolbar scrolls the list upward.
		/// </summary>
		private void toolbarDragOver(object sender, DragEventArgs e)
		{
			ScrollContiniuously(sender, false);
		}

		private void addRemoveOkCancelEvents(bool add)
		{
			if (okCancelBar == null)
				return;
			if (add)
			{
				var dd = new DropGestureRecognizer { AllowDrop = true };
				dd.DragOver += okCanceDragOver;
				okCancelBar.GestureRecognizers.Add(dd);
			}
			else
			{
				var dd = okCancelBar.GestureRecognizers.FirstOrDefault(g => g is DropGestureRecognizer) as DropGestureRecognizer;
				if (dd != null)
				{
					dd.DragOver -= okCanceDragOver;
					okCancelBar.GestureRecognizers.Remove(dd);
				}
			}
		}

		/// <summary>
		/// Dragging over the OK/Cancel bar scrolls the list downward.
		/// </summary>
		private void okCanceDragOver(object sender, DragEventArgs e)
		{
			ScrollContiniuously(sender, true);
		}

		private bool scrollDown = false;
		private bool scrollUp = false;

		/// <summary>
		/// A background loop scrolls one step at a time on the main thread for as long as its
		/// direction flag stays set. It stops at the top, past the content height, or when
		/// DisableDesignScroll clears the flags. Starting the opposite direction clears the other
		/// flag. With BarHeight 50 the step is 350, or 50 on UWP.
		/// </summary>
		internal void ScrollContiniuously(object sender, bool down)
		{

			if (AnimationCooldown)
				return;
			if (pageToolbarExpanded)
				return;
			var height = ToolbarView.BarHeight * (Device.RuntimePlatform == Device.UWP ? 1 : 7);
			scrollUp = !down;
			scrollDown = down;
			var nextY = scrollView.ScrollY + (down ? height : -height);
			Task.Run(async () =>
			{
				while (down ? scrollDown : scrollUp)
				{
					await Device.InvokeOnMainThreadAsync(async () =>
					{
						await scrollView.ScrollToAsync(scrollView.ScrollX, nextY,
													   true);
					});
					if (Device.RuntimePlatform == Device.UWP)
						await Task.Delay(10);
					if ((!down && nextY <= 0))
					{
						DisableDesignScroll();
						return;
					}
					if (down)
					{
						if (nextY >= scrollView.ContentSize.Height)
						{
							DisableDesignScroll();
							return;
						}
					}
					nextY += down ? height : -height;
				}
			});

		}

		internal void DisableDesignScroll()
		{
			scrollUp = scrollDown = false;
		}

		public bool IsDesignMode
		{
			get
			{
				return (BindingContext as PageViewModel)?.DesignModeEnabled ?? false;
			}
		}

		/// <summary>
		/// Puts the separator right after the shown non-picture rows, for example 5 such rows with
		/// cellHeight 50 put it at y 250; it is laid out immediately rather than waiting for a
		/// pass.
		/// </summary>
		private void allocateDesignSeparator()
		{
			var pvm = BindingContext as PageViewModel;
			if (pvm == null || !IsDesignMode)
				return;
			createDesignSeparator();
			var ydesign = pvm.Items.Count(pf => pf != null && pf.ToShow && !pf.IsPicture) * cellHeight;
			CustomLayout.SetLayoutBounds(designSeparator, new Rectangle(0, ydesign, designSeparator.WidthRequest, designSeparator.HeightRequest));
			designSeparator.Layout(CustomLayout.GetLayoutBounds(designSeparator));
		}

		protected BoxView designSeparator
		{
			get;
			set;
		} = null;

		/// <summary>
		/// Acts only in the design app: it adds the separator when add is true and design mode is
		/// on, and removes it when add is false and design mode is off.
		/// </summary>
		private void addRemoveDesignSeparator(bool add)
		{
			var scrollContent = scrollView?.Content as CustomLayout;
			if (scrollContent != null)
			{
				if (add && App.IsDesignApp && IsDesignMode && !scrollContent.Children.Contains(designSeparator))
				{
					createDesignSeparator();
					scrollContent.Children.Add(designSeparator);
				}
				if (!add && App.IsDesignApp && !IsDesignMode && designSeparator != null && scrollContent.Children.Contains(designSeparator))
				{
					scrollContent.Children.Remove(designSeparator);
				}
			}
		}

		private void createDesignSeparator()
		{
			if (designSeparator == null)
			{
				designSeparator = new BoxView
				{
					WidthRequest = DependencyService.Get<ISystemMethods>().ScreenWidth,
					HeightRequest = 4,
					BackgroundColor = Color.Black
				};
			}
		}

		internal void ResetDesignSeparatorsBackgrounColor(bool reset = false)
		{
			ResetDesignButtonsColor();
			foreach (var child in getPageCells)
			{
				var cell = child as PageCellView;
				cell?.ResetDesignBoxBackgroundColor(reset);
			}
		}

		/// <summary>
		/// In edit mode outside UWP, pads the list so at least half the screen height minus the bar
		/// remains after the last editable row. A screen height of 800 and a bar of 60 give 340;
		/// with 100 of trailing rows, 240 is added.
		/// </summary>
		private double calculateAdditionalSpace(double heightAfterLastEditableField)
		{
			if (Device.RuntimePlatform == Device.UWP)
			{
				return 0;
			}
			var minHeightAfterLastEditableField = DependencyService.Get<ISystemMethods>().ScreenHeight / 2 - okCancelBar.HeightRequest;
			if (IsEditMode && heightAfterLastEditableField < minHeightAfterLastEditableField)
			{
				return minHeightAfterLastEditableField - heightAfterLastEditableField;
			}
			return 0;
		}
		/// <summary>
		/// True when any column of the bound page is a picture; it decides whether pageImage is
		/// shown and placed.
		/// </summary>
		public bool HasImage
		{
			get
			{
				var vm = BindingContext as PageViewModel;
				if (vm == null)
					return false;
				return vm.myPage?.Columns?.Any(item => item?.IsPicture??false)??false;
			}
		}

        /// <summary>
        /// Small, Normal and Big map to 2, 4 and 6 cell heights, and any other value to 0; Normal
        /// with cellHeight 50 gives 200.
        /// </summary>
        public double ImageSize {
			get
			{
				var scale = GalleryImageState == ImageViewMode.Small ? 2
				    : GalleryImageState == ImageViewMode.Normal ? 4
				    : GalleryImageState == ImageViewMode.Big ? 6 : 0;
				return cellHeight * scale;
			}
		}
		/// <summary>
		/// Centers a square at the top of the list with its side capped at 80% of the width: width
		/// 300 caps it at 240, so an ImageSize of 300 becomes 240 at x 30.
		/// </summary>
		private double allocatePageImage(double width)
		{
			if (!HasImage)
				return 0;
			double height = 0;
			var elem = itemsList?.Children?.FirstOrDefault(ch => ch is PageImage);
			if (elem != null)
			{
				var size = ImageSize < (width * maxImageWidthScale) ? ImageSize : (width * maxImageWidthScale);
				height = size;
				CustomLayout.SetLayoutBounds(elem, new Rectangle((width - size) / 2, 0, size, size));
			}
			return height;
		}
		 
		/// <summary>
		/// Rows bound to anything other than a PageField get zero height, which collapses them in
		/// the list.
		/// </summary>
		private double calculateItemRowHeight(PageCellView cell)
		{
			if (cell == null || !(cell.BindingContext is PageField))
			{
				return 0;
			}
			//test if the cell height must exceed one line
			var height = cellHeight * ((cell.BindingContext as PageField).FieldFormat == PageFieldFormats.TextMultiline ? TwoLinesMultiplier : 1);
			return height;
		}

		/// <summary>
		/// Binds cells to items by index, creates any missing cells, and hides extra cells instead
		/// of removing them so they can be reused. After an edit ends on a page that ignores fast
		/// layouts, all cells are cleared and rebuilt. When a binding changed and the page already
		/// has a width, the cells are laid out at once.
		/// </summary>
		private void updateItemsList(bool fromStopEdit)
		{
			itemsList.BindingContext = BindingContext;
			var vm = BindingContext as PageViewModel;
			if (vm == null)
			{
				foreach (var child in itemsList.Children)
				{
					child.BindingContext = null;
				}
				return;
			}
			if (vm.Items == null || vm.Items.Count == 0)
			{
				itemsList.HeightRequest = 0;
				return;
			}
			var itemsCount = vm.Items.Count;
			// The image counts toward the needed children only if it is already in the list,
			// because addRemovePageImage inserts it at the end of this method.
			var imageItems = HasImage && itemsList.Children.Contains(pageImage) ? 1 : 0;
			// the + 1 is for the Page Image at the top of the list
			var neededChildrenCount = itemsCount + imageItems;
			if (fromStopEdit && vm.myPage.IgnoreFastLayouts)
			{
				foreach (var child in itemsList.Children)
				{
					child.BindingContext = null;
				}
				itemsList.Children.Clear();
			}
			if (itemsList.Children.Count < neededChildrenCount)
			{
				for (int i = itemsList.Children.Count; i < neededChildrenCount; i++)
				{
					var pageCell = new PageCellView(this, itemsCount > i ? vm.Items[i] : null, vm.IsEditMode,true);
					itemsList.Children.Add(pageCell);
				}
			}
			bool changed = false;
			var pageCells = getPageCells?.ToList();
			if (pageCells != null)
			{
				for (int i = 0; i < pageCells.Count; i++)
                {
					var child = pageCells[i];
					if (i < neededChildrenCount)
					{
						child.IsVisible = true;
						// changed stays true once set, so every later cell is rebound too,
						// including cells whose item already matched.
						changed = changed || (child.BindingContext != null && itemsCount > i && child.BindingContext != (object)vm.Items[i]);
						if (itemsCount > i && (child.BindingContext == null || changed))
						{
							child.BindingContext = vm.Items[i];
						}
                        // In design mode a cell that is not yet draggable is switched to
                        // drag-and-drop and skips its background update on this pass.
                        if (vm.DesignModeEnabled)
                        {
                            var pageCell = child as PageCellView;
                            if (pageCell != null && !pageCell.DesignModeEnabled)
                            {
                                pageCell.EnableDragNDrop(true);
                                changed = true;
                                continue;
                            }
                        }
                        var pCell = child as PageCellView;
                        pCell?.updateBackgroundColor(true);
                    }
					else
					{
						child.IsVisible = false;
					}
				}
			}
			if (changed && prevWidth > 0)
			{
				updateChildrensLayouts((int)prevWidth, vm.UseFastLayouts);
				forceLayoutCells();
			}
			addRemovePageImage();
		}

	    /// <summary>
	    /// Applies the i-th cached rectangle list to the i-th PageCellView; cells beyond the cache
	    /// length keep their current layout.
	    /// </summary>
	    private void layoutFastLayouts(int width)
		{
            var pageCellChildIdx = 0;
			var children = itemsList?.Children;
			if (pageFastLayouts == null || children == null)
				return;
			foreach (var child in children)
			{
				var pageCell = child as PageCellView;
				if (pageCell != null && pageFastLayouts.Count > pageCellChildIdx)
				{
					var currentCellHeight = calculateItemRowHeight(child as PageCellView);
					pageCell.FastLayout(pageFastLayouts[pageCellChildIdx], width, currentCellHeight, true);
                    pageCellChildIdx ++;
                }
			}
		}

		private IEnumerable<View> getPageCells
        {
            get
            {
                return itemsList?.Children?.Where(ch => ch is PageCellView);
            }
        }

		/// <summary>
		/// Inserts the image at index 0 when the page has a picture column and removes it
		/// otherwise; the image is bound to the view model's PageImage in both cases.
		/// </summary>
		private void addRemovePageImage()
		{
			if (pageImage == null)
				return;

			var hasImage = HasImage;
			var pgImage = (BindingContext as PageViewModel)?.PageImage;
			if (hasImage)
			{
				pageImage.BindingContext = pgImage;
			}
			if (hasImage && !itemsList.Children.Contains(pageImage))
			{
				itemsList.Children.Insert(0, pageImage);
			}
			else if (!hasImage && itemsList.Children.Contains(pageImage))
			{
				itemsList.Children.Remove(pageImage);
			}
			if (!hasImage)
			{
				pageImage.BindingContext = pgImage;
			}
		}
		/// <summary>
		/// Acts only on Android. ContentPage.IsScrolling is held true for the duration of the
		/// scroll that centers the field's cell.
		/// </summary>
		public async Task ScrollFieldToCenter(PageField field)
		{
			if (scrollView == null || field == null || itemsList == null || Device.RuntimePlatform != Device.Android)
				return;
			var cell = itemsList.Children?.FirstOrDefault(c => c is PageCellView && c.BindingContext == field) as PageCellView;
			if (cell != null)
            {
                ContentPage.IsScrolling = true;
				await scrollView.ScrollToAsync(cell, ScrollToPosition.Center, false);
                ContentPage.IsScrolling = false;
			}
		}

		/// <summary>
		/// Re-evaluates visibility for only the cell bound to this field, using the page's current
		/// edit mode.
		/// </summary>
		internal void UpdateCellVisibility(PageField field)
		{
			if (field == null)
				return;
			var cell = getPageCells?.FirstOrDefault(pc => pc.BindingContext == field) as PageCellView;
			if (cell != null)
			{
				cell.updateVisibility(field, IsEditMode, true);
			}
		}
        /// <summary>
        /// Created on first use and then reused for the title bar's status binding.
        /// </summary>
        private IValueConverter recordColorConverter
        {
            get
            {
                if (_recordColorConverter == null)
                {
                    _recordColorConverter = new RecordColorFromStatus();
                }
                return _recordColorConverter;
            }
        }
		private IValueConverter _recordColorConverter;
        #endregion
    }
}
