/*
 * Shows one PageField as a self-laid-out row in Xamarin.Forms. The row holds a title, exactly one
 * value view (a switch, a read-only label or an entry), a bottom separator, up to two action
 * buttons, and in design mode a drag marker bar with drag-and-drop gestures. Binding-context
 * changes and the field's FieldTextUpdated event run updateVisibility, updateText and
 * updateActionButtons. These set the private visibility flags, create subviews lazily and sync
 * Children through addRemoveViews. LayoutPageCell turns those flags into twelve bounds in a fixed
 * index order and applies them through FastLayout. The static command cache, title-width cache and
 * semaphore are shared by every cell.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows.Input;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using Xamarin.Forms;
using PriraLix.MobileErp.Models;
using System.Threading; 
using System.IO;
using XamSvg;

namespace PriraLix.MobileErp
{
    /// <summary>
    /// Layout for one field row. Its invalidation overrides mean that sizing mostly comes from
    /// explicit LayoutPageCell or FastLayout calls, not from child measure changes.
    /// </summary>
    public class PageCellView : CustomLayout, INotifyPropertyChanged
    {
        #region Private Properties
        /// <summary>
        /// Subviews are created on first need and then kept, even while hidden, so each stays null
        /// until its visibility flag first turns on.
        /// </summary>
        private PageCellTitleLabel titleLabel { get; set; }
        private PageCellValueLabel valueLabel { get; set; }
        private PageEntry valueEditor { get; set; }
        private BoxView valueSeparator { get; set; }
        /// <summary>
        /// In edit mode the switch sits on a background box with four one-pixel border boxes around
        /// it, all created together by createSwitchAndElements.
        /// </summary>
        private PageSwitch valueSwitch { get; set; }
        private BoxView valueSwitchBackground { get; set; }
        private BoxView valueSwitchUpBorder { get; set; }
        private BoxView valueSwitchDownBorder { get; set; }
        private BoxView valueSwitchLeftBorder { get; set; }
        private BoxView valueSwitchRightBorder { get; set; }
        private IconButton actionButton { get; set; }
        private IconButton action2Button { get; set; }
        /// <summary>
        /// Kept so createTapGesture can tell that a recognizer already exists and never adds a
        /// second one.
        /// </summary>
        private TapGestureRecognizer tapGesture { get; set; }
        #endregion

        #region Internal Properties
        /// <summary>
        /// Used to reach the page's view model for taps, increments, switches and design actions.
        /// dispose sets it back to null.
        /// </summary>
        public ContentPage ParentPage { get; set; }
        #endregion

        #region Constructor
        /// <summary>
        /// The cell is built from a prototype field. When setContext is false, BindingContext is
        /// left to come later through binding, but visibility is still computed from the prototype.
        /// </summary>
        public PageCellView(ContentPage parent, PageField prototype, bool isEditMode = false, bool setContext = false)
        {
            // Set before any child is created, so the invalidation overrides return early while
            // the initial views are added.
            rebuilding = true;
            // Creates the static command and title-width dictionaries on the first construction;
            // later calls return at once.
            initCommands();
            this.VerticalOptions = LayoutOptions.Fill;
            this.HorizontalOptions = LayoutOptions.Fill;
            ParentPage = parent;
            if (App.IsDesignApp)

            {
                addDesignGestures();
            }
            if (setContext)
            {
                // IsEditMode is assigned before BindingContext because OnBindingContextChanged
                // reads IsEditMode to decide which views to show.
                IsEditMode = isEditMode;
                BindingContext = prototype;
            }
            // When setContext is true, OnBindingContextChanged has already run updateVisibility
            // with this same field and mode. This call then returns early on the
            // prevBindingContext and prevMode check.
            updateVisibility(prototype, isEditMode, false);
            // Taps open the item only in view mode. Edit-mode cells get no tap recognizer here;
            // AddTap can attach one later.
            if (!isEditMode)
            {
                createTapGesture();
            }
        }

        /// <summary>
        /// While true, InvalidateLayout, InvalidateMeasure and OnChildMeasureInvalidated do
        /// nothing. LayoutPageCell clears it only while it computes bounds.
        /// </summary>
        bool rebuilding=false;
        /// <summary>
        /// Idempotent, and a no-op in the design app. The recognizer's command closes the design
        /// drag menu, then forwards the bound Field to the page view model's ItemTappedCmd, but
        /// only when that view model is not in edit mode.
        /// </summary>
        void createTapGesture()
        {
            if (tapGesture != null || App.IsDesignApp)
                return;
            tapGesture = new TapGestureRecognizer
            {
                Command = new Xamarin.Forms.Command(() => 
                {
                    ContentPage.DesignRemoveDragMenu();
                    PageViewModel viewModel = this.ParentPage == null ? null : this.ParentPage.BindingContext as PageViewModel;
                    if (viewModel != null && !viewModel.IsEditMode && BindingContext is Field)
                    {
                        viewModel.ItemTappedCmd.Execute(BindingContext as Field);
                    }
                })
            };
            this.GestureRecognizers.Add(tapGesture);
        }

        /// <summary>
        /// The label takes the current FontSize at creation; later font changes reach it through
        /// FontSizeChanged.
        /// </summary>
        private void createValueLabel()
        {
            if (valueLabel == null)

            {
            valueLabel = new PageCellValueLabel
            {
                    FontSize = FontSize
                };
            }
        }

        private void createValueEditor()
        {
            if (valueEditor != null)

            {
                return;
            }

            // The entry is given this cell. Its HasUndo and ForceFocus bindings resolve against
            // the binding context it inherits once it is added as a child.
            valueEditor = new PageEntry(this)
            {
                TextColor = Theme.FieldValueTextColor,
                BorderSize = 1,
                FontSize = FontSize,
            };

            valueEditor.SetBinding(PageEntry.HasUndoProperty, new Binding("HasUndo"));
            valueEditor.SetBinding(PageEntry.FieldForceFocusProperty, new Binding("ForceFocus"));
        }

        private void createValueSeparator()

        {
            if (valueSeparator == null)

            {
                valueSeparator = new BoxView
                {
                    HeightRequest = SeparatorHeight,
                    Color = Theme.ListSeparatorColor
                };
            }
        }

        private void createSwitchAndElements()

        {
            if (valueSwitch != null)

            {
                return;
            }

            valueSwitch = new PageSwitch
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill
            };

            // This handler is removed in dispose; it routes every toggle through toggleCommand.
            valueSwitch.Toggled += switchToggled;
            // The five boxes have no color yet; updateVisibility paints them when the switch
            // background becomes visible.
            valueSwitchBackground = createBlankBoxView();
            valueSwitchUpBorder = createBlankBoxView();
            valueSwitchDownBorder = createBlankBoxView();
            valueSwitchLeftBorder = createBlankBoxView();
            valueSwitchRightBorder = createBlankBoxView();
        }

        private BoxView createBlankBoxView()
        {
            return new BoxView
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill
            };
        }

        /// <summary>
        /// Android only. It copies DisplayText straight into the value label without rebuilding
        /// spans or title text. It depends on valueLabelIsVisible having already caused the label
        /// to be created.
        /// </summary>
        internal void RefreshLabels()

        {
            if (!(BindingContext is PageField field) || Device.RuntimePlatform != Device.Android)

            {
                return;
            }

            if (valueLabelIsVisible)

            {
                valueLabel.Text = field.DisplayText;
            }
        }

        protected override void InvalidateLayout()

        {
            // Skips invalidation while rebuilding is true, which is most of the cell's life, so
            // bound-property changes on children do not start layout passes.
            if (rebuilding)
                return;
            base.InvalidateLayout();
        }

        protected override void OnChildMeasureInvalidated()

        {
            if (rebuilding)
                return;
            base.OnChildMeasureInvalidated();
        }

        protected override void InvalidateMeasure()

        {
            if (rebuilding)
                return;
            base.InvalidateMeasure();
        }

        #endregion

        #region Size Calculations
        /// <summary>
        /// Size calculations
        /// </summary>

        private double horizontalPadding

        {
            // Inside a list cell it is half of that cell's left padding; elsewhere it is half the
            // font size. With FontSize 16 outside a list this gives 8.
            get

            {
                return this.Parent is ListCellLayout listCell 
                    ? listCell.Cell.leftPadding / 2 
                    : FontSize / 2;
            }
        }

        private bool isListPage

        {
            get
            {
                return this.Parent is ListCellLayout;
            }
        }

        /// <summary>
        /// Computes bounds for the twelve slots (title, separator, switch, switch background, top,
        /// bottom, left and right borders, value label, entry, second button, first button) and
        /// applies them without re-running updateViews. With retvalue it returns the applied bounds
        /// for reuse; otherwise it returns null.
        /// </summary>
        public  List<Rectangle> LayoutPageCell(double width, double height, bool checkLineBreaks = false, bool retvalue = false)

        {
            // Slots for hidden views keep the default empty rectangle. FastLayout reads only the
            // slots whose view is visible.
            var rectangles = new Rectangle[pageCellLayoutsNumber];
            var pf = BindingContext as PageField;

            // horizonatal and vertical padding spaces - not to inclued it is a performance killer
            bool oneLine = fieldFormat != PageFieldFormats.TwoLines;
            // In a list the vertical padding is a flat 1; elsewhere it is 5% of the height, so a
            // row 40 high gets 2.
            var verticalPadding = isListPage ? 1 : height * paddingMultiplier;
            // With height 40, padding 2 and one line: 40 - 1 - 4 = 35. In two-line format each
            // line gets 35 × 0.333 ≈ 11.7. When the design marker bar is shown, its requested
            // height (8) is taken off as well.
            var elementHeight = (height - SeparatorHeight - verticalPadding * 2.0) * (oneLine ? 1.0 : elementMultiplier) 
                -(designBoxViewIsVisible && designDragBoxView!=null ? designDragBoxView.HeightRequest:0);
            // Halved for two-line rows that are not RTL, after elementHeight is fixed. Only
            // positions change, not element heights.
            verticalPadding *= !oneLine && !Translate.RTL ? 0.5 : 1;
            // In two-line format the title box is made taller by twice the (possibly halved)
            // vertical padding.
            var singleLineSeparatorSpace = !oneLine ? verticalPadding * 2.0 : 0;
            var cellWidth = width - horizontalPadding * 2.0;
            // The two-line entry spans two element heights, for example 2 × 11.7 ≈ 23.3.
            var valueEditorHeight = elementHeight * (oneLine ? 1 : 2);
            // Calling Equals on the constant with a null DeviceCmd gives false, so fields without
            // a command never count as plus/minus. Read-only fields never do either.
            bool isPlusMinus = plusMinusString.Equals(pf?.DeviceCmd?.ToLower()) && pf != null && !pf.IsReadonly;
            var buttonSize = calculateButtonSize(pf, isPlusMinus, oneLine, valueEditorHeight, elementHeight, height, cellWidth);

            // Title text and button sizes are refreshed before calculateTitleWidth, because that
            // method measures the title label's current text.
            updateViews(buttonSize, isPlusMinus);

            bool bxVisible = designBoxViewIsVisible;
            // Add max button size - to create max padding choice in case all of them are visible
            var buttonsWidth = (actionButtonIsVisible ? buttonSize : 0) + (action2ButtonIsVisible ? buttonSize : 0);
            // A hidden title takes 0. A one-line title in edit mode takes its measured width,
            // capped at the space left by the buttons. Otherwise the title takes all the width
            // left of the buttons.
            var maxTitleWidth = !titleLabelIsVisible ? 0 : oneLine && IsEditMode ? calculateTitleWidth(cellWidth, buttonsWidth) : cellWidth - buttonsWidth;

            // Invalidation is allowed again until bounds are applied below, so adding the design
            // bar can still trigger layout.
            rebuilding = false;

            // With cellWidth 300, two 35-wide buttons, a one-line title of 100, no list and
            // padding 8: 300 - 70 - 100 + 4 = 134.
            double maxEntryWidth = cellWidth - buttonsWidth - (oneLine ? maxTitleWidth : 0) - (isListPage ? horizontalPadding * 2.0 : 0.0) + horizontalPadding / 2.0;
            // In design mode the entry is capped at a quarter of the row, which leaves room for
            // the marker bar layout.
            if (bxVisible && maxEntryWidth > cellWidth / 4)
            {
                maxEntryWidth = cellWidth / 4;
            }

            // In a catalog list in edit mode the entry keeps its minimum width by taking the
            // shortfall from the title. Example: entry 20 and minimum 45 means the title shrinks
            // by 25.
            if(App.INSTANCE.CurrentViewModel is CatalogListViewModel && IsEditMode && maxEntryWidth < entryMinWidth)
            {
                maxTitleWidth -= entryMinWidth - maxEntryWidth;
                maxEntryWidth = entryMinWidth;
            }

            // Title
            if (titleLabelIsVisible)

            {
                // The title box starts at 0 inside list cells and at the horizontal padding
                // elsewhere. In RTL it moves to the right end, and two-line titles start at half
                // the padding.
                rectangles[0] = new Rectangle((this.Parent is ListCellLayout ? 0 : horizontalPadding) + (Translate.RTL ? cellWidth - maxTitleWidth : 0), verticalPadding/(oneLine ? 1 : 2), maxTitleWidth, elementHeight + singleLineSeparatorSpace);
            }
            var x = 0.0;
            var y = 0.0;
            var designBoxViewSpace = bxVisible && designDragBoxView != null ? designDragBoxView.HeightRequest + horizontalPadding : 0;

            // For plus/minus in a catalog list, the entry moves right by a quarter button and
            // loses half a button of width, which leaves a gap next to each button.
            var shift = isPlusMinus && App.INSTANCE.CurrentViewModel is CatalogListViewModel ? buttonSize / 4 : 0;

            if (valueSeparatorIsVisible)

            {
                // The separator is a one-pixel strip along the bottom edge across the padded
                // width.
                rectangles[1] = new Rectangle(horizontalPadding, height - SeparatorHeight, cellWidth, SeparatorHeight);
            }

            if (valueSwitchIsVisible)

            {
                // Android uses the full element height. iOS uses 0.8 of it. Other platforms use
                // 0.7 on one line and 1.0 on two lines. With element height 35, iOS gives 28.
                double switchSize = Device.RuntimePlatform == Device.Android ? elementHeight : elementHeight * (Device.RuntimePlatform == Device.iOS ? SwitchIOSMultilplier : oneLine ? SwitchUWPMultilplier : 1);

                double titleWidth = oneLine && IsEditMode ? maxTitleWidth : calculateTitleWidth(cellWidth, buttonsWidth);
                // The switch is twice its size wide, except on iOS where it is 1.5 times, so 28
                // high on iOS gives 42 wide.
                double switchWidth = switchSize * (Device.RuntimePlatform != Device.iOS ? 2 : 1.5);
                // For two-line rows this pushes the switch down toward the second line; one-line
                // rows get no trim.
                double switchVerticalTrim = !oneLine ? (height - elementHeight) / 2.0 + switchSize / 2.0 - verticalPadding : 0;

                // On one line, Android gets only the padding offset. Other platforms add part of
                // the free height: an eighth on catalog pages and half elsewhere.
                var shiftDown = verticalPadding + (oneLine ? Device.RuntimePlatform == Device.Android ? 0 : (height - switchSize) / (ParentPage is CatalogListView ? 8 : 2) : switchVerticalTrim);
                var additionalShift = Device.RuntimePlatform == Device.Android ? switchWidth / 4 : 0;

                // LTR puts the switch after a one-line title. RTL measures back from the right
                // edge, with an extra quarter-width shift on Android.
                x = horizontalPadding + (Translate.RTL ? cellWidth  - switchWidth + additionalShift - (oneLine ? titleWidth : 0) : oneLine ? titleWidth : 0);
                
                // On catalog pages, and on every platform except iOS, the switch moves a further
                // third of its width away from the title.
                if (ParentPage is CatalogListView || Device.RuntimePlatform != Device.iOS) 
                {
                    x += Translate.RTL ? -switchWidth / 3 : switchWidth / 3;
                }

                rectangles[2] = new Rectangle(x, shiftDown, switchWidth, switchSize);

                x = horizontalPadding + (Translate.RTL ? buttonsWidth : oneLine ? titleWidth : 0);

                // The background fills the space between the title and the buttons. In design mode
                // it is narrowed to a quarter of the row.
                if (valueSwitchBackgroundIsVisible)
                {
                    var switchBackgroundWidth = cellWidth - buttonsWidth - (oneLine ? titleWidth : 0);
                    if (bxVisible)
                    {
                        switchBackgroundWidth = cellWidth / 4;
                        x = horizontalPadding + (Translate.RTL ? cellWidth - maxTitleWidth - switchBackgroundWidth : oneLine ? titleWidth : 0);
                    }
                    shiftDown = oneLine ? verticalPadding + switchVerticalTrim : verticalPadding * 2.0 + elementHeight;
                    rectangles[3] = new Rectangle(x, shiftDown, switchBackgroundWidth, valueEditorHeight);
                    // The borders are one-pixel strips on the background's edges. A background at
                    // (100, 2) sized 150×35 gives a top at y 2, a bottom at y 36, a left at x 100
                    // and a right at x 249.
                    rectangles[4] = new Rectangle(x, shiftDown, switchBackgroundWidth, 1);
                    rectangles[5] = new Rectangle(x, shiftDown + valueEditorHeight - 1, switchBackgroundWidth, 1);
                    rectangles[6] = new Rectangle(x, shiftDown, 1, valueEditorHeight);
                    rectangles[7] = new Rectangle(x + switchBackgroundWidth - 1, shiftDown, 1, valueEditorHeight);
                }
            }
            else if (valueLabelIsVisible)

            {
                // The value label sits below the title line and spans the width left after the
                // buttons, and is shifted past them in RTL.
                rectangles[8] = new Rectangle(horizontalPadding + (Translate.RTL ? buttonsWidth : 0), verticalPadding + elementHeight, cellWidth - buttonsWidth, valueEditorHeight);
            }
            else if (valueEditorIsVisible)

            {
                // In plus/minus mode the entry begins one button width in, after a one-line LTR
                // title. Otherwise it follows the title in LTR, or starts after the buttons in
                // RTL.
                x = horizontalPadding + (isPlusMinus ? buttonSize + (oneLine && !Translate.RTL ? maxTitleWidth : 0) : Translate.RTL ? buttonsWidth : oneLine ? maxTitleWidth : 0) + shift;

                if (bxVisible)
                {
                    x = Translate.RTL ? cellWidth - maxTitleWidth - maxEntryWidth - horizontalPadding : maxTitleWidth + horizontalPadding;
                }

                // A two-line entry sits on the second line, below the title and another padding.
                y = verticalPadding + (oneLine ? 0.0 : elementHeight + verticalPadding);
                rectangles[9] = new Rectangle(x, y, maxEntryWidth - shift * 2.0, valueEditorHeight);
            }

            // Action buttons
            double y1 = (height - buttonSize) / 2.0 - verticalPadding;

            y = (y1 > 0 ? y1 : verticalPadding * 2.0) + (oneLine ? 0 : elementHeight + (Translate.RTL ? 0 : verticalPadding));
            // The second button sits at the far right, or at the left edge in RTL.
            x = horizontalPadding + (Translate.RTL ? 0 : cellWidth - buttonSize);
            if (action2ButtonIsVisible)

            {
                rectangles[10] = new Rectangle(x, y, buttonSize, buttonSize);
            }

            // For plus/minus the first button sits right after a one-line title, or past the entry
            // in RTL. Otherwise it sits just left of the second button.
            x = horizontalPadding + (isPlusMinus ? Translate.RTL ? maxEntryWidth + buttonSize : oneLine ? maxTitleWidth : 0 : Translate.RTL ? (action2ButtonIsVisible ? buttonSize : 0) : cellWidth - buttonsWidth);

            if (actionButtonIsVisible)
            {
                rectangles[11] = new Rectangle(x, y, buttonSize, buttonSize);
            }

            if (designBoxViewIsVisible)
            {
                CustomLayout.SetLayoutBounds(designDragBoxView, new Rectangle(0, 0, designDragBoxView.WidthRequest, designDragBoxView.HeightRequest));
                addRemoveView(designDragBoxView, designBoxViewIsVisible);
            }

            // Turned back on before bounds are applied, so the SetLayoutBounds calls in FastLayout
            // do not cause more invalidation.
            rebuilding = true;
            FastLayout(rectangles.ToList(), width, height,false);
            if (!retvalue)
                return null;
            return createFastLayouts(width, height, checkLineBreaks);
        }

        /// <summary>
        /// The factor is MaxWidth + 1, clamped to the range 1 to 3.5, times FontSize over the
        /// platform font ratio. With FontSize 14, ratio 1 and MaxWidth 1 this is 28; with MaxWidth
        /// 10, or with no field, it is 49.
        /// </summary>
        private int entryMinWidth {
            get {
                PageField pf = BindingContext as PageField;
                var factorMultiplier = pf != null && pf.MaxWidth + 1 < 3.5 ? pf.MaxWidth + 1 : 3.5;
                if (factorMultiplier < 1)
                    factorMultiplier = 1;
                return (int)((double)FontSize / DependencyService.Get<ISystemMethods>().FontRatio * factorMultiplier);
            }
        }

        private double calculateButtonSize(PageField pf, bool isPlusMinus, bool oneLine, double valueEditorHeight, double elementHeight, double height, double cellWidth)
        {
            // Plus/minus buttons are as tall as the entry and one-line buttons as tall as one
            // element. Two-line buttons are 0.66 of the row, so 26.4 for height 40.
            var buttonSize = isPlusMinus ? valueEditorHeight : oneLine ? elementHeight : height * buttonSizeMultiplier;
            var buttonsWidth2 = (actionButtonIsVisible ? buttonSize : 0d) + (action2ButtonIsVisible ? buttonSize : 0d);
            // Buttons can not occupy the entire row
            if (buttonsWidth2 >= cellWidth || pf?.IgnoreTitles == true)
            {
                buttonSize *= buttonMultiplier;
            }
            return buttonSize;
        }

        /// <summary>
        /// FontSize over the font ratio, times 7 on UWP and 3 elsewhere; FontSize 14 with ratio 1
        /// gives 42 outside UWP.
        /// </summary>
        private int titleMinWidth {
            get {
                return (int)((double)FontSize / DependencyService.Get<ISystemMethods>().FontRatio  * (Device.RuntimePlatform == Device.UWP ? 7 : 3));
            }
        }

        /// <summary>
        /// Adds the minimum share of each visible view. At height 40 in edit mode, a title, an
        /// entry and one button give 42 + 28 + 28 = 98; the separator is hidden in edit mode.
        /// </summary>
        internal double CellMinimumWidth(double height)

        {
            return (titleLabelIsVisible ? titleMinWidth : 0) +
                   (valueSeparatorIsVisible ? SeparatorHeight : 0) +
                   (valueSwitchIsVisible ? height * 2.5 : 0) +
                   (valueLabelIsVisible ? titleMinWidth : 0) +
                   (valueEditorIsVisible ? entryMinWidth : 0) +
                   (action2ButtonIsVisible ? height * SwitchUWPMultilplier : 0) +
                   (actionButtonIsVisible ? height * SwitchUWPMultilplier : 0);
        }

        /// <summary>
        /// Takes the minimum width and swaps the title's minimum for its measured width, giving the
        /// width at which the whole title fits.
        /// </summary>
        internal double DesiredWidth(double maxWidth, double height)
        {
            double width = titleWidthForCell(maxWidth, height);
            double minWidth = CellMinimumWidth(height);
            double staticHolder = minWidth - (titleLabelIsVisible ? titleMinWidth : 0);
            double desiredMaxWidth = staticHolder + (titleLabelIsVisible ? width : 0);
            return desiredMaxWidth;
        }

        /// <summary>
        /// Reads the applied bounds back in the same twelve-slot order LayoutPageCell uses. Returns
        /// null when checkLineBreaks is set and the width is below the cell minimum.
        /// </summary>
        private List<Rectangle> createFastLayouts(double width, double height, bool checkLineBreaks)
        {
            double minWidth = CellMinimumWidth(height);
            if(width < minWidth && checkLineBreaks)
            {
                return null;
            }
            return new List<Rectangle>(pageCellLayoutsNumber)
            {
                CustomLayout.GetLayoutBounds(titleLabel),
                CustomLayout.GetLayoutBounds(valueSeparator),
                CustomLayout.GetLayoutBounds(valueSwitch),
                CustomLayout.GetLayoutBounds(valueSwitchBackground),
                CustomLayout.GetLayoutBounds(valueSwitchUpBorder),
                CustomLayout.GetLayoutBounds(valueSwitchDownBorder),
                CustomLayout.GetLayoutBounds(valueSwitchLeftBorder),
                CustomLayout.GetLayoutBounds(valueSwitchRightBorder),
                CustomLayout.GetLayoutBounds(valueLabel),
                CustomLayout.GetLayoutBounds(valueEditor),
                CustomLayout.GetLayoutBounds(action2Button),
                CustomLayout.GetLayoutBounds(actionButton)
            };
        }

        /// <summary>
        /// Applies a bounds list, possibly one taken from another cell of the same shape. With
        /// update true it first resizes buttons and refreshes texts for the given size. Switch,
        /// label and entry are tried in that order, so at most one value view is placed.
        /// </summary>
        internal void FastLayout(List<Rectangle> layouts, double width, double height, bool update = true)
        {
            if(update)
                updateViews(width, height);
            if (layouts == null)
            {
                return;
            }
            if (titleLabelIsVisible)
            {
                CustomLayout.SetLayoutBounds(titleLabel, getFastLayoutRectangle(0, layouts));
            }
            if (valueSeparatorIsVisible)
            {
                CustomLayout.SetLayoutBounds(valueSeparator, getFastLayoutRectangle(1, layouts));
            }
            if (valueSwitchIsVisible)
            {
                CustomLayout.SetLayoutBounds(valueSwitch, getFastLayoutRectangle(2, layouts));
                if (valueSwitchBackgroundIsVisible)
                {
                    CustomLayout.SetLayoutBounds(valueSwitchBackground, getFastLayoutRectangle(3, layouts));
                    CustomLayout.SetLayoutBounds(valueSwitchUpBorder, getFastLayoutRectangle(4, layouts));
                    CustomLayout.SetLayoutBounds(valueSwitchDownBorder, getFastLayoutRectangle(5, layouts));
                    CustomLayout.SetLayoutBounds(valueSwitchLeftBorder, getFastLayoutRectangle(6, layouts));
                    CustomLayout.SetLayoutBounds(valueSwitchRightBorder, getFastLayoutRectangle(7, layouts));
                }
            }
            else if (valueLabelIsVisible)
            {
                CustomLayout.SetLayoutBounds(valueLabel, getFastLayoutRectangle(8, layouts));
            }
            else if (valueEditorIsVisible)
            {
                CustomLayout.SetLayoutBounds(valueEditor, getFastLayoutRectangle(9, layouts));
            }
            if (action2ButtonIsVisible)
            {
                CustomLayout.SetLayoutBounds(action2Button, getFastLayoutRectangle(10, layouts));
            }
            if (actionButtonIsVisible)
            {
                CustomLayout.SetLayoutBounds(actionButton, getFastLayoutRectangle(11, layouts));
            }
        }

        /// <summary>
        /// A list that is null or too short gives an empty rectangle instead of failing.
        /// </summary>
        private Rectangle getFastLayoutRectangle(int i, List<Rectangle> layouts)
        {
            if(layouts == null || layouts.Count <= i)
            {
                return Rectangle.Zero;
            }
            return layouts[i];
        }

        private double titleWidthForCell(double width, double height)
        {
            // Repeats LayoutPageCell's height and button arithmetic, without the design bar, only
            // to learn the buttons' width before measuring the title.
            bool oneLine = fieldFormat != PageFieldFormats.TwoLines;
            var verticalPadding = isListPage ? 1 : height * paddingMultiplier;
            var elementHeight = (height - SeparatorHeight - verticalPadding * 2.0) * (oneLine ? 1.0 : elementMultiplier);
            double valueEditorHeight = elementHeight * (oneLine ? 1 : 2);
            bool isPlusMinus = plusMinusString.Equals((BindingContext as PageField)?.DeviceCmd?.ToLower()) && BindingContext is PageField field && !field.IsReadonly;
            double cellWidth = width - horizontalPadding * 2.0;

            double buttonSize = calculateButtonSize(BindingContext as PageField, isPlusMinus, oneLine, valueEditorHeight, elementHeight, height, cellWidth);

            updateViews(buttonSize, isPlusMinus);
            double buttonsWidth = (actionButtonIsVisible ? buttonSize : 0) + (action2ButtonIsVisible ? buttonSize : 0);
            // The full width, not the padded cell width, is passed as the cap here.
            return calculateTitleWidth(width, buttonsWidth);
        }

        #endregion

        #region Title Size Calculations

        /// <summary>
        /// Returns -1 when there is no title label or no ISystemMethods service. Plain text is
        /// measured once per text and FontSize pair and cached in the static dictionary; spanned
        /// text is measured on every call. The result is capped at width minus buttonsWidth, so 250
        /// measured against 300 - 70 gives 230.
        /// </summary>
        private double calculateTitleWidth(double width, double buttonsWidth)
        {
            double titleWidth = -1;
            ISystemMethods sys = DependencyService.Get<ISystemMethods>();
            if (titleLabel == null || sys == null) {
                return titleWidth;
            }
            if (titleLabel.LabelText != null && titleLabel.FormattedSpans == null)
            {
                // The key uses the cell's FontSize while the measurement uses the label's.
                // FontSizeChanged keeps the two equal.
                var tupleStr = new Tuple<string, int>(titleLabel.LabelText, FontSize);
                if (titleWidthDict != null && !titleWidthDict.TryGetValue(tupleStr, out titleWidth))
                {
                    titleWidth = sys.MeasureString(titleLabel.LabelText, titleLabel.FontFamily, titleLabel.FontSize);
                    titleWidthDict[tupleStr] = titleWidth;
                }
            }
            else if (titleLabel.FormattedSpans != null)
            {
                titleWidth = sys.MeasureSpannedString(titleLabel.FormattedSpans, titleLabel.SpannedText, titleLabel.FontFamily, titleLabel.FontSize);
            }
            titleWidth = titleWidth > width - buttonsWidth ? width - buttonsWidth : titleWidth;
            return titleWidth;
        }

        #endregion

        #region Visual Updates
        /// <summary>
        /// Visual updates according to requested size
        /// </summary>
        /// <param name="width"></param>
        /// <param name="height"></param>
        private void updateViews(double width, double height)
        {
            // Unlike LayoutPageCell, this always uses 5% padding, even inside lists, when deriving
            // the button size from a requested size.
            bool oneLine = fieldFormat != PageFieldFormats.TwoLines;
            var elementHeight = (height - SeparatorHeight - height * paddingMultiplier * 2.0) * (oneLine ? 1.0 : elementMultiplier);
            var valueEditorHeight = elementHeight * (oneLine ? 1 : 2);
            bool isPlusMinus = plusMinusString.Equals((BindingContext as PageField)?.DeviceCmd?.ToLower()) && BindingContext is PageField field && !field.IsReadonly;
            var cellWidth = width - horizontalPadding * 2.0;
            var buttonSize = calculateButtonSize(BindingContext as PageField, isPlusMinus, oneLine, valueEditorHeight, elementHeight, height, cellWidth);
            updateViews(buttonSize, isPlusMinus);
        }

        /// <summary>
        /// Updates the label texts and the action buttons size
        /// </summary>
        /// <param name="buttonSize"></param>
        /// <param name="isPlusMinusButtons"></param>
        private void updateViews(double buttonSize, bool isPlusMinusButtons)
        {
            // Texts are refreshed before button sizes; both layout paths then read the refreshed
            // title.
            updateLabelsText();
            setActionButtonsSize(buttonSize, isPlusMinusButtons);
        }

        private void setActionButtonsSize(double h, bool isPlusMinusButtons)
        {
            if (actionButtonIsVisible)
            {
                setButtonSize(actionButton, h, actionButtonIsVisible, isPlusMinusButtons);
            }

            if (action2ButtonIsVisible)
            {
                setButtonSize(action2Button, h, action2ButtonIsVisible, isPlusMinusButtons);
            }

            // With both plus/minus buttons shown, their icons are aligned toward opposite sides,
            // and the sides swap in RTL.
            if (isPlusMinusButtons && actionButtonIsVisible && action2ButtonIsVisible)
            {
                actionButton.IconPosition = Translate.RTL ? IconPosition.Left : IconPosition.Right;
                action2Button.IconPosition = Translate.RTL ? IconPosition.Right : IconPosition.Left;
            }
        }

        private double plusMinusMultiplier {
            get {
                // Icon fraction for plus/minus buttons in catalog lists: 0.8 on Android and 0.9
                // elsewhere.
                return Device.RuntimePlatform == Device.Android ? plusMinusMultiplierAndroid : plusMinusMultiplierIos;
            }
        }

        private void setButtonSize(IconButton b, double h, bool isVisible, bool isPlusMinusButtons)
        {
            if (isVisible)
            {
                // Buttons are square. The icon is 0.6 of the side, or the plus/minus fraction in
                // catalog lists, truncated to int, so a side of 35 gives an icon of 21.
                b.WidthRequest = b.HeightRequest = h;
                b.IconSize = (int)(h * (isPlusMinusButtons && App.INSTANCE.CurrentViewModel is CatalogListViewModel ? plusMinusMultiplier : buttonMultiplier));
            }
        }
        #endregion

        #region Inner Views Managment
        /// <summary>
        /// Inner views managment
        /// </summary>
        private void addRemoveViews()
        {
            // Brings Children in line with the visibility flags. Views are created on first show
            // and only removed when hidden, so they can be reused. Switch views are handled last,
            // so they come after the others in child order.
            if (titleLabelIsVisible)

            {
                createTitleLabel();
                addRemoveView(titleLabel, true);
            }
            else if (titleLabel != null)

            {
                addRemoveView(titleLabel, false);
            }

            if (valueEditorIsVisible)

            {
                createValueEditor();
                addRemoveView(valueEditor, true);
            }
            else if (valueEditor != null)

            {
                addRemoveView(valueEditor, false);
            }

            if (valueLabelIsVisible)

            {
                createValueLabel();
                addRemoveView(valueLabel, true);
            }
            else if (valueLabel != null)

            {
                addRemoveView(valueLabel, false);
            }

            if (valueSeparatorIsVisible)

            {
                createValueSeparator();
                addRemoveView(valueSeparator, true);
            }
            else if (valueSeparator != null)

            {
                addRemoveView(valueSeparator, false);
            }

            if (actionButtonIsVisible)

            {
                if (actionButton == null)

                {
                    createActionButton();
                }

                addRemoveView(actionButton, true);
            }
            else if (actionButton != null)

            {
                addRemoveView(actionButton, false);
            }

            if (action2ButtonIsVisible)

            {
                if (action2Button == null)

                {
                    createAction2Button();
                }

                addRemoveView(action2Button, true);
            }
            else if (action2Button != null)

            {
                addRemoveView(action2Button, false);
            }

            // addRemoveView ignores a null view, so this is harmless before the design bar exists.
            addRemoveView(designDragBoxView, designBoxViewIsVisible);

            addRemoveSwitchViews();
        }

        private void addRemoveSwitchViews()

        {
            if (valueSwitchIsVisible)
            {
                createSwitchAndElements();
            }

            // Recomputed from the IsEditMode property, so the switch background follows the cell's
            // current mode.
            valueSwitchBackgroundIsVisible = valueSwitchIsVisible && IsEditMode;

            if (valueSwitchBackgroundIsVisible)

            {
                // When the background is about to be added for the first time, the switch is taken
                // out first. It is re-added after the background and borders, which puts it after
                // them in child order.
                if (!this.Children.Contains(valueSwitchBackground))

                {
                    addRemoveView(valueSwitch, false);
                }

                addRemoveView(valueSwitchBackground, true);
                addRemoveView(valueSwitchUpBorder, true);
                addRemoveView(valueSwitchDownBorder, true);
                addRemoveView(valueSwitchLeftBorder, true);
                addRemoveView(valueSwitchRightBorder, true);
            }
            else if (valueSwitch != null)

            {
                addRemoveView(valueSwitchBackground, false);
                addRemoveView(valueSwitchUpBorder, false);
                addRemoveView(valueSwitchDownBorder, false);
                addRemoveView(valueSwitchLeftBorder, false);
                addRemoveView(valueSwitchRightBorder, false);
            }

            if (valueSwitchIsVisible)

            {
                addRemoveView(valueSwitch, true);
            }
            else if (valueSwitch != null)

            {
                addRemoveView(valueSwitch, false);
            }
        }

        /// <summary>
        /// Returns true only when Children actually changed; a null view or a collection already in
        /// the wanted state gives false.
        /// </summary>
        private bool addRemoveView(View v, bool isVisible)

        {
            if (v == null || this.Children == null)

            {
                return false;
            }

            if (isVisible && !this.Children.Contains(v))

            {
                this.Children.Add(v);
                return true;
            }
            else if (!isVisible && this.Children.Contains(v))

            {
                this.Children.Remove(v);
                return true;
            }

            return false;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Properties
        /// </summary>
        private double prevWidth { get; set; }
        private double prevHeight { get; set; }

        /// <summary>
        /// Bound two-way and false by default. Setting the same value again does nothing.
        /// </summary>
        public bool IsEditMode
        {
            get { return (bool)GetValue(IsEditModeProperty); }
            set

            {
                if (IsEditMode != value)

                {
                    SetValue(IsEditModeProperty, value);
                }
            }
        }

        /// <summary>
        /// Bound two-way with a default of 12. Changes reach existing labels and the entry through
        /// FontSizeChanged.
        /// </summary>
        public int FontSize
        {
            get { return (int)GetValue(FontSizeProperty); }
            set

            {
                if (FontSize != value)

                {
                    SetValue(FontSizeProperty, value);
                }
            }
        }

        /// <summary>
        /// Without a PageField binding context, the theme's default format decides one-line or
        /// two-line layout.
        /// </summary>
        private PageFieldFormats fieldFormat

        {
            get

            {
                if (BindingContext is PageField)

                {
                    return (BindingContext as PageField).FieldFormat;
                }
                else

                {
                    return Theme.DefaultPageFormat;
                }
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Sets the entry's bound ForceFocus flag; it does nothing before an entry exists.
        /// </summary>
        public void EntryFocus()

        {
            if (valueEditor != null)

            {
                valueEditor.ForceFocus = true;
            }
        }
        #endregion

        #region Bindings Changed
        /// <summary>
        /// Bindings changed
        /// </summary>

        private static void FontSizeChanged(BindableObject obj, object o, object n)

        {
            // A value that is not an int is logged and applied as size 0. Only subviews that
            // already exist are updated; ones created later read FontSize themselves.
            var pageCellView = obj as PageCellView;

            if(!(n is int))
            {
                Logger.AddMessageToLog("PageCellView FontSizeChanged received not integer value", false);
            }

            var fontSize = n is int ? (int)n : 0;

            if (pageCellView.valueEditor != null)

            {
                pageCellView.valueEditor.FontSize = (double)fontSize;
            }

            if (pageCellView.titleLabel != null)

            {
                pageCellView.titleLabel.FontSize = (double)fontSize;
            }

            if (pageCellView.valueLabel != null)

            {
                pageCellView.valueLabel.FontSize = (double)fontSize;
            }
        }

        /// <summary>
        /// Texts
        /// </summary>

        private void updateLabelsText(bool updateTitle = true)

        {
            // Builds the title either from styled spans or from plain text, then refreshes the
            // value label and the entry's font style. With no PageField it returns before anything
            // is touched.
            var f = BindingContext as PageField;
            // One-line formats end the title with the ":  " suffix, preceded in RTL by a
            // right-to-left mark; two-line titles get no suffix.
            var delimiter = fieldFormat != PageFieldFormats.TwoLines ? (Translate.RTL ? "\u200F" : string.Empty) + pageCellSufix : string.Empty;
            if (f == null)

            {
                return;
            }
            // An extended title (one-line, not editing) contains the value, so it is rebuilt even
            // when the caller asked to skip the title.
            updateTitle = updateTitle || extendedTitle;
            List<SpanStyle> spans = new List<SpanStyle>();
            // True only for an extended RTL title where neither the title nor the value text
            // starts with RTL characters. On iOS it adds a right-to-left mark before both parts.
            bool extendTitleUwp = extendedTitle && Translate.RTL && !string.IsNullOrEmpty(f.Title) &&
                !string.IsNullOrEmpty(f.DisplayText) && !f.Title.StartsWithRTL() && !f.DisplayText.StartsWithRTL();
            if (updateTitle)
            {
                // Spans are used for a mandatory field in edit mode, or for an extended title on a
                // non-switch row, or whenever the title style is not plain. The && binds tighter
                // than ||.
                if ((f.IsMandatory && IsEditMode) ||
                    (extendedTitle && !valueSwitchIsVisible || !isRegularText(titleStyle)))
                {
                    if (!string.IsNullOrEmpty(f.Title))
                    {
                        if (Device.RuntimePlatform == Device.iOS)
                        {
                            spans.Add(getSpanStyle(((!f.Title.StartsWithRTL() && Translate.RTL) || extendTitleUwp ? "\u200F" : string.Empty) + f.Title, true));
                        }
                        else
                        {
                            spans.Add(getSpanStyle(f.Title, true));
                        }
                        if (f.IsMandatory && IsEditMode)
                        {
                            // Mandatory fields in edit mode get a red asterisk right after the
                            // title.
                            spans.Add(new SpanStyle(FontStyle.RedFont, "*", false, false));
                        }
                    }
                    if (!string.IsNullOrEmpty(delimiter))
                    {
                        spans.Add(getSpanStyle(delimiter, true));
                    }
                    // In an extended title the value follows the suffix on the same label; switch
                    // rows keep the value out.
                    if (extendedTitle && !valueSwitchIsVisible && !string.IsNullOrEmpty(f.DisplayText))
                    {
                        if (Device.RuntimePlatform == Device.iOS)
                        {
                            spans.Add(getSpanStyle((f.DisplayText.StartsWithRTL()|| extendTitleUwp ? "\u200F" : "\u200E") + f.DisplayText, false));
                        }
                        else
                        {
                            spans.Add(getSpanStyle(f.ConvertHebrewText(true), false));
                        }
                    }
                    createTitleLabel();
                    string text = spans != null ? string.Join(string.Empty, spans.Select(style => style.Text)) : string.Empty;
                    // Outside edit mode the spans are always rewritten. In edit mode they are
                    // rewritten only when the joined text differs. LabelText is cleared so plain
                    // and spanned text never both apply.
                    if (!IsEditMode || text?.Equals(titleLabel.SpannedText) == false)
                    {
                        if (titleLabel.LabelText != null)
                        {
                            titleLabel.LabelText = null;
                        }
                        titleLabel.SpannedText = text;
                        titleLabel.FormattedSpans = spans;
                    }
                }
                else if (updateTitle)
                {
                    string labelText = f.Title + delimiter;
                    // On UWP in RTL, a title that is not RTL text is wrapped in right-to-left and
                    // left-to-right marks before the suffix.
                    if (Device.RuntimePlatform == Device.UWP && Translate.RTL && !f.Title.IsRTLString())
                    {
                        labelText = "\u200F" + f.Title + "\u200E" + delimiter;
                    }
                    if (!IsEditMode || (labelText != null && !labelText.Equals(titleLabel?.LabelText)))
                    {
                        createTitleLabel();
                        if (titleLabel.FormattedSpans != null)
                        {
                            titleLabel.FormattedSpans = null;
                        }
                        // Clearing before assigning forces a property change even when the same
                        // text is set again.
                        titleLabel.LabelText = null;
                        titleLabel.LabelText = labelText;
                    }
                }
            }

            if (valueLabelIsVisible)

            {
                createValueLabel();
                if (Device.RuntimePlatform == Device.Android)
                {
                    // The Android label aligns to the end when the text direction differs from the
                    // app direction, for example Latin text in an RTL app.
                    valueLabel.HorizontalTextAlignment = Translate.RTL != (f.DisplayText?.IsRTLString() ?? false) ? TextAlignment.End : TextAlignment.Start;
                }
                if (isRegularText(valueStyle))
                {
                    if (valueLabel.FormattedSpans != null)
                        valueLabel.FormattedSpans = null;
                    clearValueLabelText();
                    valueLabel.LabelText = null;
                    valueLabel.LabelText = f.DisplayText;
                    if (valueLabel.TextColor != valueStyle.FontColor)
                        valueLabel.TextColor = valueStyle.FontColor;
                }
                else
                {
                    // The title span list is cleared and reused for the value's single span.
                    spans.Clear();
                    // Creating RTL
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        spans.Add(getSpanStyle((f.DisplayText.StartsWithRTL() ? "\u200F" : "\u200E") + f.DisplayText, false));
                    }
                    else
                    {
                        spans.Add(getSpanStyle(f.DisplayText, false));
                    }
                    if (valueLabel.LabelText != null)
                        valueLabel.LabelText = null;
                    clearValueLabelText();
                    // The joined text is set before the spans because the spans' background
                    // handling measures width against the alignment already set.
                    valueLabel.SpannedText = spans != null ? string.Join(string.Empty, spans.Select(style => style.Text)) : string.Empty;
                    // Since the bg validation involves width validation of HorizontalTextAlignment - must do after HorizontalTextAlignment  
                    valueLabel.FormattedSpans = spans;
                }
                if (valueLabel.FontSize != FontSize)
                {
                    valueLabel.FontSize = FontSize;
                }
            }
            updateEntryFontStyle();
        }

        private void updateEntryFontStyle()
        {
            // Color is copied when it differs. Bold and italic are assigned only when their flags
            // are set; nothing here resets attributes to None.
            if (valueEditor == null || valueStyle == null)
            {
                return;
            }
            if (valueEditor.TextColor != valueStyle.FontColor)
            {
                valueEditor.TextColor = valueStyle.FontColor;
            }
            if (valueStyle.IsBold)
            {
                valueEditor.FontAttributes = FontAttributes.Bold;
            }
            if (valueStyle.IsItalic)
            {
                valueEditor.FontAttributes = FontAttributes.Italic;
            }
        }

        private void clearValueLabelText()
        {
            if (valueLabel.Text != null)
            {
                valueLabel.Text = null;
            }
        }

        private SpanStyle getSpanStyle(string text, bool isTitle)
        {
            return new SpanStyle(isTitle ? titleStyle : valueStyle, text, false, false);
        }

        /// <summary>
        /// Cached per binding context; updateBindingContextChanges clears both caches so the next
        /// read uses the new field's style keys.
        /// </summary>
        FontStyle _titleStyle;
        private FontStyle titleStyle
        {
            get
            {
                if(_titleStyle == null)
                {
                    var field = BindingContext as PageField;
                    _titleStyle = field != null && !string.IsNullOrEmpty(field.TitleStyle) ? FontStyle.GetFontStyleByKey(field.TitleStyle) : Theme.DefaultTitleFontStyle;
                }
                return _titleStyle;
            }
        }

        FontStyle _valueStyle;
        private FontStyle valueStyle
        {
            get
            {
                if(_valueStyle == null)
                {
                    var field = BindingContext as PageField;
                    _valueStyle = field != null && !string.IsNullOrEmpty(field.FontStyle) ? FontStyle.GetFontStyleByKey(field.FontStyle) : Theme.DefaultTextFontStyle;
                }
                return _valueStyle;
            }
        }

        private bool isRegularText(FontStyle style)
        {
            // Plain means no style, or a transparent background with no font attributes; anything
            // else goes through spans.
            if (style == null || style.BackGroundColor == Color.Transparent && style.FontAttributes == FontAttributes.None) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Empty text gives no span. Only properties that differ from the defaults are copied, and
        /// on Android styled spans also get the cell's font size.
        /// </summary>
        private Span createSpan(SpanStyle style)
        {
            if (string.IsNullOrEmpty(style.Text))
            {
                return null;
            }
            var span = new Span
            {
                Text = style.Text
            };
            if (style.BackgroundColor != Color.Transparent)
            {
                span.BackgroundColor = style.BackgroundColor;
            }
            if (style.ForegroundColor != Color.Black)
            {
                span.ForegroundColor = style.ForegroundColor;
            }
            if (style.FontAttributes != FontAttributes.None)
            {
                span.FontAttributes = style.FontAttributes;
            }
            if (style.FontFamily != null)
            {
                span.FontFamily = style.FontFamily;
            }
            if (Device.RuntimePlatform == Device.Android && style.FontAttributes != FontAttributes.None)
            {
                span.FontSize = FontSize;
            }
            return span;
        }

        private bool extendedTitle

        {
            get
            {
                if (!(BindingContext is PageField))
                    return false;
                // Extended titles exist only for one-line formats in view mode, which is when the
                // value is shown inside the title.
                return fieldFormat != PageFieldFormats.TwoLines  && !IsEditMode;
            }
        }

        #endregion
        #region Visibility Updates

        /// <summary>
        /// The last field and mode handled by updateVisibility, so repeated calls with the same
        /// pair can be skipped.
        /// </summary>
        private object prevBindingContext { get; set; }
        private bool prevMode { get; set; }

        /// <summary>
        /// Visibility Updates
        /// </summary>
        internal void updateVisibility(PageField prototype, bool isEditMode, bool forced = false)
        {
            // The prototype takes priority over the current binding context. Nothing happens when
            // there is no field, or when the field and mode match the last call and forced is
            // false.
            var bindingContext = prototype ?? BindingContext as PageField;

            if(bindingContext == null || (bindingContext == prevBindingContext && isEditMode == prevMode && !forced))
            {
                return;
            }

            // Design drag-and-drop is switched on or off every time visibility is recomputed,
            // following the parent page's design mode.
            EnableDragNDrop((ParentPage as PageView)?.IsDesignMode == true);

            // The switch shows in both modes. The entry shows only in edit mode and only for
            // non-switch fields, so the two never show together.
            valueSwitchIsVisible = bindingContext.IsSwitch;
            valueSwitchBackgroundIsVisible = valueSwitchIsVisible && isEditMode;
            valueEditorIsVisible = isEditMode && !valueSwitchIsVisible;
            bool notEditable = bindingContext.IsReadonly;
            // Read-only fields get the theme's read-only background and a disabled entry; editable
            // ones get a transparent background.
            Color cl = notEditable ? Theme.ReadOnlyBackgroundColor : Color.Transparent;

            if (valueEditorIsVisible)

            {
                createValueEditor();
                if (valueEditor.BackgroundColor != cl)
                    valueEditor.BackgroundColor = cl;
                if (valueEditor.IsEnabled != !notEditable)
                    valueEditor.IsEnabled = !notEditable;
            }

            if (valueSwitchIsVisible)
            {
                createSwitchAndElements();
            }

            if (valueSwitchBackgroundIsVisible)
            {
                if (valueSwitchBackground.Color != cl)
                {
                    valueSwitchBackground.Color = cl;
                    // Border colors are set only when the background color changes, which covers
                    // the first paint of a new switch.
                    valueSwitchUpBorder.Color = valueSwitchDownBorder.Color = valueSwitchLeftBorder.Color = valueSwitchRightBorder.Color = Theme.CellBorderColor;
                }
            }

            // The value label shows only for two-line rows in view mode without a switch, and the
            // separator only in view mode.
            valueLabelIsVisible = fieldFormat == PageFieldFormats.TwoLines && !isEditMode && !valueSwitchIsVisible;
            valueSeparatorIsVisible = !isEditMode;

            // On iOS the switch is enabled only while editing a field that is not read-only.
            if (Device.RuntimePlatform == Device.iOS && valueSwitchIsVisible)

            {
                var en = isEditButtonValid(bindingContext);
                if (valueSwitch.IsEnabled != en)
                    valueSwitch.IsEnabled = en;
            }
            updateText(bindingContext, isEditMode);
            updateActionButtons(bindingContext, isEditMode);
            // Recorded before the views are synced, so the early-return check sees this pair on
            // the next call.
            prevBindingContext = bindingContext;
            prevMode = isEditMode;
            addRemoveViews();
        }

        /// <summary>
        /// Copies display text into the entry only when it differs, to avoid needless text-change
        /// events. Labels are refreshed for read-only or view-mode rows, and switch fields get
        /// their toggle state synced.
        /// </summary>
        void updateText(PageField f, bool isEditMode)

        {
            if (valueEditorIsVisible)

            {
                createValueEditor();
                if (!f.DisplayText.Equals(valueEditor.Text))

                {
                    valueEditor.Text = f.DisplayText;
                }
            }

            if (f.IsReadonly || !isEditMode)

            {
                updateLabelsText(false);
            }
            if(f.Type == ColType.Switch)
            {
                updateSwitch(f);
            }
        }

        /// <summary>
        /// Raised by the bound field; the work runs on the UI thread, and is posted there when the
        /// event arrives on another thread.
        /// </summary>
        void fieldTextUpdated(object sender, EventArgs e)
        {
            var pageField = sender as PageField;

            if (pageField == null)

            {
                return;
            }
            
            if(App.IsMainThread)
            {
                updateText(pageField, IsEditMode);
                updateActionButtons(pageField, IsEditMode);
            } 
            else
            {
                Device.InvokeOnMainThreadAsync(() =>
                {
                    updateText(pageField, IsEditMode);
                    updateActionButtons(pageField, IsEditMode);
                });
            }
        }

        /// <summary>
        /// Both buttons are hidden first, then the lower-cased device command decides which buttons
        /// show and which commands they get. In view mode a lookup zoom button then fills a free
        /// slot.
        /// </summary>
        private void updateActionButtons(PageField pf, bool isEditMode = false)
        {
            if (pf == null)

            {
                return;
            }

            action2ButtonIsVisible = actionButtonIsVisible = false;
            // No device command, and either no lookup command or edit mode: both buttons stay
            // hidden.
            if (string.IsNullOrEmpty(pf.DeviceCmd) && (string.IsNullOrEmpty(pf.LookupCmd) || IsEditMode))

            {
                return;
            }

            var validToEdit = isEditButtonValid(pf);
            // With a hardware scanner or device, the camera button turns into a keyboard button.
            var barcodeScanner = AdvancedSettings.IsBarcodeScannerOrDevice;

            switch (pf.DeviceCmd?.ToLower() ?? string.Empty) {

                case plusMinusString:

                    // Plus and minus both show only when the field is editable in edit mode. The
                    // plus command goes on the first button and minus on the second.
                    action2ButtonIsVisible = actionButtonIsVisible = validToEdit;

                    if (actionButtonIsVisible)

                    {
                        createActionButton();
                        updateActionButtonParameters(this.actionButton, plusIconName, plusCommand, this);
                    }

                    if (action2ButtonIsVisible)

                    {
                        createAction2Button();
                        updateActionButtonParameters(this.action2Button, minusIconName, minusCommand, this);
                    }

                    break;

                case "password":
                case "passwordhash":
                    action2ButtonIsVisible = false;
                    // Only the first button shows, as an eye toggle. The entry starts masked and
                    // the icon follows the field's IsPassword.
                    actionButtonIsVisible = validToEdit;

                    if (actionButtonIsVisible)

                    {
                        createActionButton();
                        setPasswordIcon(pf.IsPassword);
                        updateActionButtonParameters(this.actionButton, null, showPasswordCommand, this);
                        valueEditor.IsPassword = true;
                    }

                    break;

                case "barcode":
                case "autobarcode":
                case "barcodeonly":
                case "barcodecaps":
                    bool barcodeOnly = pf?.IsBarcodeOnlyCommand ?? false;
                    // With a camera, the first button scans (or opens the keyboard when a scanner
                    // exists). It is hidden for barcode-only fields on scanner devices. The second
                    // keyboard button shows only without a scanner and for fields that are not
                    // barcode-only.
                    actionButtonIsVisible = validToEdit && App.INSTANCE.PhotoPicker.IsCameraAvailable && !(barcodeScanner && barcodeOnly);
                    if (actionButtonIsVisible)

                    {
                        createActionButton();
                        updateActionButtonParameters(this.actionButton, barcodeScanner ? "keyboard" : "barcode", barcodeScanner ? activateKeyboardCommand : activateBarcodeCommand, this);
                    }

                    action2ButtonIsVisible = validToEdit && !barcodeScanner && !barcodeOnly;

                    if (action2ButtonIsVisible)
                    
                    {
                        createAction2Button();
                        updateActionButtonParameters(this.action2Button, "keyboard", activateKeyboardCommand, this);
                    }

                    break;

                case "fileopen":
                    actionButtonIsVisible = validToEdit;
                    if (actionButtonIsVisible)

                    {
                        createActionButton();
                        updateActionButtonParameters(this.actionButton, "file_explorer", activateFileOpenCommand, this);
                    }

                    break;

                case "keyboard":
                case "keyboardcaps":
                case "tapkeyboard":
                case "numerickeyboard":

                    // workaround - tap with editor - do not diplay keyboard buutons
                    if (pf.IsTapKeyboard && !barcodeScanner)
                    {
                        break;
                    }

                    actionButtonIsVisible = validToEdit;

                    if (actionButtonIsVisible)

                    {
                        createActionButton();
                        updateActionButtonParameters(this.actionButton, "keyboard", activateKeyboardCommand, this);
                    }

                    break;

                case "showfield":
                    // The eye button shows the full text in view mode or for read-only fields,
                    // when there is text. Editable fields in edit mode get a multi-line keyboard
                    // button instead.
                    actionButtonIsVisible = (!IsEditMode || pf.IsReadonly) && !string.IsNullOrEmpty(pf.DisplayText);
                    action2ButtonIsVisible = IsEditMode && !pf.IsReadonly;

                    if (actionButtonIsVisible)

                    {
                        createActionButton();
                        updateActionButtonParameters(this.actionButton, "eye", showFieldCommand, this);
                    }

                    if (action2ButtonIsVisible)

                    {
                        createAction2Button();
                        updateActionButtonParameters(this.action2Button, "keyboard", activateMultiLineKeyboardCommand, this);
                    }

                    break;

                case "web":
                    actionButtonIsVisible = !string.IsNullOrEmpty(pf.DisplayText);
                    action2ButtonIsVisible = false;

                    if (actionButtonIsVisible)

                    {
                        createActionButton();
                        // The icon comes from a Command built from the device command; the tap
                        // runs webCommand on the displayed text.
                        var webDeviceCommand = new Command(pf.DeviceCmd, false, null);
                        updateActionButtonParameters(this.actionButton, webDeviceCommand.MenuItemIcon, webCommand, this);
                    }

                    break;

                case "calculator":

                    // The entry is switched to the numeric keyboard; the calculator button shows
                    // only in edit mode.
                    if (valueEditorIsVisible && valueEditor.Keyboard != Keyboard.Numeric)

                    {
                        valueEditor.Keyboard = Keyboard.Numeric;
                    }
                    actionButtonIsVisible = IsEditMode;
                    action2ButtonIsVisible = false;

                    if (actionButtonIsVisible)
                    {
                        createActionButton();
                        updateActionButtonParameters(this.actionButton, "calc", calculatorCommand, this);
                    }
                    break;

                // Reached only with no device command but a lookup command in view mode; the zoom
                // step below handles it.
                case "":
                    break;

                default:

                    action2ButtonIsVisible = false;
                    actionButtonIsVisible = !string.IsNullOrEmpty(pf.DisplayText);

                    if (actionButtonIsVisible)
                    {
                        createActionButton();
                        Command c;
                        // Commands are cached by device command in the static dictionary and
                        // shared by every cell. Each call overwrites the shared parameter with
                        // this field before binding it to the button.
                        if (!deviceCommands.TryGetValue(pf.DeviceCmd, out c)) {
                            c = new Command(pf.DeviceCmd, false, null);
                            deviceCommands[pf.DeviceCmd] = c;
                            c.MenuItemCommand = PageField.DeviceCommand;
                        }
                        updateActionButtonParameters(this.actionButton, c.MenuItemIcon, c.MenuItemCommand, c.MenuItemCommandParameter = pf);
                    }

                    // SMS and WhatsApp fields also get a call button from the "tel" entry created
                    // in initCommands.
                    if (pf.DeviceCmd.Equals("sms") || pf.DeviceCmd.Equals("whatsapp"))
                    {
                        Command telCommand = null;
                        action2ButtonIsVisible = actionButtonIsVisible;
                        if (action2ButtonIsVisible && deviceCommands.TryGetValue("tel", out telCommand))
                        {
                            createAction2Button();
                            updateActionButtonParameters(this.action2Button, telCommand.MenuItemIcon, telCommand.MenuItemCommand, telCommand.MenuItemCommandParameter = pf);
                        }
                    }

                    break;
            }

            // In view mode, a field with a lookup command and text gets a zoom button in the first
            // free slot. When both slots are taken, no zoom button is added.
            if (!IsEditMode && !string.IsNullOrEmpty(pf.LookupCmd) && !string.IsNullOrEmpty(pf.DisplayText))
            {
                Command c = pf.CreateZoomCommand();
                IconButton zoomBtn = !actionButtonIsVisible ? this.actionButton : !action2ButtonIsVisible ? action2Button : null;
                if(c != null){
                    if (!actionButtonIsVisible)
                    {
                        actionButtonIsVisible = true;
                        createActionButton();
                        zoomBtn = this.actionButton;
                    }
                    else if (!action2ButtonIsVisible)
                    {
                        action2ButtonIsVisible = true;
                        createAction2Button();
                        zoomBtn = this.action2Button;
                    }
                    else
                    {
                        zoomBtn = null;
                    }
                    if (zoomBtn != null)
                    {
                        updateActionButtonParameters(zoomBtn, c.MenuItemIcon, c.MenuItemCommand, c.MenuItemCommandParameter);
                    }
                }
            }
        }

        /// <summary>
        /// Each property is assigned only when it differs, so re-binding the same cell does not
        /// restart icon loading. A null icon leaves the current one, which the password case relies
        /// on.
        /// </summary>
        private void updateActionButtonParameters(IconButton btn, string icon, ICommand cmd, object parameter)

        {
            if (btn != null)

            {
                if (btn.CommandParameter != parameter)
                    btn.CommandParameter = parameter;
                if (btn.Command != cmd)
                    btn.Command = cmd;
                // to prevent constant change
                if (icon != null && !icon.Equals(btn.IconName))
                    btn.IconName = icon;
            }
        }

        private bool isEditButtonValid(PageField pf)

        {
            // Buttons that edit are allowed only while editing a field that is not read-only.
            return IsEditMode && !pf.IsReadonly;
        }
        #endregion

        #region BindingContext Change managment
        /// <summary>
        /// BindingContext Change managment
        /// </summary>
        protected override void OnBindingContextChanged()

        {
            // Event wiring and style caches are updated before visibility, so the new field's
            // handlers and styles are used. A null binding context tears the cell down through
            // dispose.
            base.OnBindingContextChanged();
            updateBindingContextChanges();

            if (BindingContext != null)

            {
                updateVisibility(BindingContext as PageField, IsEditMode);
                updateEditorText();
            }
            else
            {
                dispose();
            }
        }

        private void updateEditorText()

        {
            // The entry gets the formatted FieldValue rather than DisplayText, and only while it
            // is visible.
            var f = BindingContext as PageField;

            if (f == null)

            {
                return;
            }

            if (valueEditorIsVisible)

            {
                createValueEditor();
                valueEditor.Text = f.ValueToString(f.FieldValue);
            }
        }

        private void updateBindingContextChanges()
        {
            // The previous field's handler is removed before the new one is added, so a reused
            // cell reacts only to its current field.
            if (currentPageField != null)
                currentPageField.FieldTextUpdated -= fieldTextUpdated;
            var f = BindingContext as PageField;
            updateSwitch(f);
            if (f != null)
            {
                f.FieldTextUpdated += fieldTextUpdated;
                currentPageField = f;
                if (valueEditorIsVisible)
                {
                    createValueEditor();
                    // Password masking follows the new field; without a field it is turned off.
                    if (valueEditor.IsPassword != f.IsPassword)
                        valueEditor.IsPassword = f.IsPassword;
                }
            }
            else
            {
                if (valueEditorIsVisible)
                {
                    createValueEditor();
                    if (valueEditor.IsPassword)
                        valueEditor.IsPassword = false;
                }
            }
            _valueStyle = null;
            _titleStyle = null;

        }

        #endregion

        #region Commands
        /// <summary>
        /// Commands
        /// </summary>
        private static ICommand plusCommand = new Command<PageCellView>(async (v) => { await v.incrementValue(true); });
        /// <summary>
        /// Static commands shared by every cell. updateActionButtonParameters passes the cell
        /// itself as the parameter, so each command acts on the cell whose button was tapped.
        /// </summary>
        private static ICommand minusCommand = new Command<PageCellView>(async (v) => { await v.incrementValue(false); });
        private static ICommand toggleCommand = new Command<PageCellView>(async (v) => { await v.toggleSwitch(); });
        private static ICommand showPasswordCommand = new Command<PageCellView>((v) => { v.hideShowPassword(); });
        private static ICommand activateBarcodeCommand = new Command<PageCellView>(async (v) => { await v.activateBarcode(); });
        private static ICommand activateKeyboardCommand = new Command<PageCellView>(async (v) => { await v.activateKeyboard(); });
        private static ICommand activateFileOpenCommand = new Command<PageCellView>(async (v) => { await v.activateFileOpen(); });
        private static ICommand activateMultiLineKeyboardCommand = new Command<PageCellView>(async (v) => { await v.activateKeyboard(false); });
        private static ICommand showFieldCommand = new Command<PageCellView>(async (v) => { await v.showField(); });
        internal const string plusMinusString = "plusminus";
        public const string plusIconName = "plus";
        public const string minusIconName = "minus";
        private static ICommand webCommand = new Command<PageCellView>(async (v) => { await v.showWeb(); });
        private static ICommand tapKeyboardCommand = new Command<PageCellView>(async(v) => { await v.showChooseForTapCommand(); });
        private static ICommand calculatorCommand = new Command<PageCellView>(async (v) => { await v.calculateExpression(); });
        static ICommand designSettings = new Command<PageCellView>(async (v) => { await showDesignSettings(v); });

        private async Task incrementValue(bool incr)

        {
            // Increments go ahead when one is already pending, a value assignment holds the
            // semaphore, or the view model allows it. Text that cannot be parsed counts as 0, so
            // it becomes "1" or "-1"; "5" with minus gives "4".
            if (valueEditor != null && ParentPage?.BindingContext is BaseViewModel vm && (valueEditor.IncrementInProgress || semaphoreInProgress || await vm.ContinueAfterPageFieldTaskAsync()))

            {
                Double.TryParse(valueEditor?.Text, out double value);
                await setNewValue((value + (incr ? 1 : -1)).ToString());
            }
        }
        /// <summary>
        /// One permit shared by all cells, so value assignments from plus/minus never overlap.
        /// </summary>
        static readonly SemaphoreSlim semaphore = new SemaphoreSlim(1);
        /// <summary>
        /// Set while AssignFieldText is running; any call that overlaps it returns at once.
        /// </summary>
        static bool settingNow = false;
        static bool semaphoreInProgress = false;
        /// <summary>
        /// Debounces repeated taps. The new text shows at once, then after 250 ms it is committed
        /// only if the entry still holds it. Taps from 5 to 6 to 7 inside that window commit only
        /// 7, because the wait for 6 finds "7".
        /// </summary>
        private async Task setNewValue(string newValue)

        {
            PageField pf = BindingContext as PageField;
            if (pf == null || valueEditor == null || newValue == null)
                return;

            App.INSTANCE.LastInputType = InputType.UserInput;
            valueEditor.IncrementInProgress = true;
            valueEditor.Text = newValue.ToString();
            pf.TaskInProgress = true;
            // The delay is skipped when another assignment already holds the semaphore, since this
            // one will queue behind it anyway.
            if (!semaphoreInProgress)
                await Task.Delay(250);
            // The cell may have been unbound or disposed during the delay.
            if (!(BindingContext is PageField))
                return;

            if (newValue.ToString().Equals(valueEditor.Text))
            {
                try
                {
                    semaphoreInProgress = true;
                    await semaphore.WaitAsync();
                    valueEditor.IncrementInProgress = false;
                    // After a commit, either catalog auto-search focus or the next-line jump
                    // follows.
                    if (await assignText(newValue))
                    {
                        continueWithAutos();
                    }
                }
                catch (Exception x)
                {
                    Logger.AddErrorToLog(x, false);
                }
                finally
                {
                    semaphoreInProgress = false;
                    semaphore.Release();
                    if (pf != null)
                    {
                        pf.TaskInProgress = false;
                    }
                }
            }

            // Clears the task flag on the path where a newer tap replaced this value and no commit
            // ran.
            if (pf != null)
            {
                pf.TaskInProgress = false;
            }
        }

        private void continueWithAutos()
        {
            // On a catalog page with auto-search on, focus goes to the search box; otherwise the
            // next line may receive focus.
            if (App.INSTANCE.CurrentPage is CatalogListView catalogPage && catalogPage.BindingContext is CatalogListViewModel vm && vm.IsAutoCatalogSearch)
            {
                catalogPage.AutoSearchFocus();
            }
            else
            {
                jumpNextLine();
            }
        }

        private void hideShowPassword()

        {
            // Toggles masking and keeps the eye icon in step; outside iOS the entry is refocused
            // so the change shows.
            valueEditor.IsPassword = !valueEditor.IsPassword;
            setPasswordIcon(valueEditor.IsPassword);
            if (Device.RuntimePlatform != Device.iOS)

            {
                // To show visual focused and update image correctly
                valueEditor.FocusEntry();
            }
        }

        private void setPasswordIcon(bool isPassword)

        {
            // A masked field shows the eye icon; an unmasked one shows the closed-eye icon.
            this.actionButton.IconName = isPassword ? "eye" : "closedeye";
        }

        private async Task activateBarcode()

        {
            // An empty or null scan result leaves the field unchanged.
            string text = await Peripherals.BarcodeScan();
            if (!string.IsNullOrEmpty(text))

            {
                App.INSTANCE.LastInputType = InputType.BarcodeScan;
                if (await assignText(text))
                {
                    jumpNextLine();
                }
            }
        }

        private void jumpNextLine()

        {
            // Moves focus on only when the page view model has auto-line turned on.
            if (ParentPage is PageView p && p.BindingContext is PageViewModel m && m.IsAutoLine)

            {
                p.FindNextFocus(BindingContext as PageField);
            }
        }

        private async Task activateFileOpen()

        {
            // File picking does nothing on iOS. Elsewhere the whole file is read as text and
            // assigned only when non-empty and no longer than MaxWidth characters. Any failure is
            // swallowed.
            if (Device.RuntimePlatform == Device.iOS)
            {
                return;
            }
            PageField pf = BindingContext as PageField;
            if (pf == null)
            {
                return;
            }
            try
            {
                var fileManagement = DependencyService.Get<IFileManagement>();
                var file = await Xamarin.Essentials.FilePicker.PickAsync();
                if (file == null || string.IsNullOrEmpty(file.FullPath))
                {
                    return;
                }
                var path = file.FullPath;
                if (string.IsNullOrEmpty(path))
                {
                    return;
                }
                using (var fs = File.Open(path, FileMode.Open))
                {
                    var str = new StreamReader(fs).ReadToEnd();
                    if (!string.IsNullOrEmpty(str) && str.Length <= pf.MaxWidth)
                    {
                        App.INSTANCE.LastInputType = InputType.UserInput;
                        if (await assignText(str))
                        {
                            jumpNextLine();
                        }
                    }
                }
            }
            catch (Exception)
            {
                // No exceptions should break the program
            }
        }

        private async Task activateKeyboard(bool isSingleLine = true)

        {
            PageField pf = BindingContext as PageField;
            if (pf == null)
            {
                return;
            }
            // The dialog starts from the pending value when there is one, otherwise from the
            // display text.
            PopupEntryDialogModel m = new PopupEntryDialogModel(pf.Title, pf.PendingValue!= null ?pf.PendingValue.ToString() : pf.DisplayText, isSingleLine) { Field = pf };
            // Newlines become spaces, and a null result (cancel) leaves the field unchanged.
            var text = (await m.Present())?.ToString()?.Replace('\n', ' ');
            if (text != null)

            {
                App.INSTANCE.LastInputType = InputType.UserInput;
                if (await assignText(text))
                {
                    jumpNextLine();
                }
            }
        }

        private async Task showField()

        {
            PageField pf = BindingContext as PageField;
            if (pf == null)
            {
                return;
            }
            // Shows the display text in a message dialog titled with the field title, treating
            // image and blob memo types as memo text.
            string m = Field.ConvertHebewText(pf.DisplayText, pf.IsNumeric, false, pf.Type == ColType.ImageMemo || pf.Type == ColType.BlobMemo);
            await App.INSTANCE.ShowErrorWithUrlAndWait(m, false, pf.Title);
        }

        private async Task showWeb()

        {
            PageField pf = BindingContext as PageField;
            if (pf == null || string.IsNullOrEmpty(pf.DisplayText))
            {
                return;
            }
            Exception lastException = null;
            try
            {
                // Text starting with "http" opens as-is; anything else becomes an http URI with
                // the text as host. Failures are logged and reported to the user.
                if (pf.DisplayText.ToLower().StartsWith("http"))
                    App.OpenrUriInBrowser(pf.DisplayText);
                else
                {
                    UriBuilder defaultHttp = new UriBuilder("http", pf.DisplayText);
                    App.OpenrUriInBrowser(defaultHttp.Uri);
                }
            }
            catch (Exception x)
            {
                lastException = x;
            }

            if (lastException != null)
            {
                Logger.AddErrorToLog(lastException, false);
                await App.INSTANCE.ShowErrorAndWait(string.Format(Translate.getTranslation("error_navigating_to_webpage"), pf.DisplayText), true, "message_title", default(Color), true);
            }
        }

        private async Task showChooseForTapCommand()

        {
            PageField field = BindingContext as PageField;
            if (field == null)
            {
                return;
            }

            // Hands the tap-command choice to the page view model.
            PageViewModel parent = (ParentPage as PageView)?.BindingContext as PageViewModel;
            if (parent != null)
            {
                await parent.ExecuteTap(field);
            }
        }
        /// <summary>
        /// Begin Calculator functionality
        /// Enter expression and click calc 
        /// </summary>
        /// <returns></returns>
        private async Task calculateExpression()

        {
            // Prompts for an expression. Empty input brings a warning, and the prompt repeats
            // while the user agrees; cancel (null) stops. An invalid expression shows an error and
            // re-prompts with the previous text. A valid one is evaluated and its result is
            // assigned as text.
            if (!(BindingContext is PageField field))
            {
                return;
            }
            try
            {
                string exp = await getExpression();
                while (string.IsNullOrEmpty(exp)){
                    if(exp == null || !await App.INSTANCE.ShowWarningAndWait(Translate.getTranslation("text_is_empty_error_message"))){
                        return;
                    }
                    exp = await getExpression();
                }
                var e = new org.mariuszgromada.math.mxparser.Expression(exp);
                while (!e.checkSyntax())
                {
                    await App.INSTANCE.ShowErrorAndWait(Translate.getTranslation("not_valid_expression"), true, "message_title", default(Color), false);
                    exp = await getExpression(exp);
                    if (exp == null)
                    {
                        return;
                    }
                    e = new org.mariuszgromada.math.mxparser.Expression(exp);
                }
                { 
                    //calculate result
                    double result = e.calculate();
                    App.INSTANCE.LastInputType = InputType.UserInput;
                    if (await assignText(result.ToString()))
                    {
                        jumpNextLine();
                    }
                }

            }
            catch (Exception x)
            {
                await App.INSTANCE.ShowErrorAndWait("Failed to execute expression", true, "message_title", default(Color), false);
                Logger.AddErrorToLog(x, false);
            }
        }

        private async Task<string> getExpression(string text = null)
        {
            string header = Translate.getTranslation("math_expression_label");
            // A null or empty starting text gives the dialog an empty value.
            string value = string.IsNullOrEmpty(text) ? string.Empty : text;
            return await new PopupEntryDialogModel(header, value, true)
                { Field = BindingContext as PageField }.Present() as string;
        }

        public static void CleanDeviceCommands()
        {
            // The dictionary stays allocated, so initCommands will not refill it; default-case
            // commands are rebuilt on demand.
            deviceCommands?.Clear();
        }
        /// <summary>
        /// Returns whatever pf.SetValue returned and shows the field's display text afterward. On a
        /// false result inside a list cell, the record is flagged for a UI update. Callers move to
        /// the next line only on a true result.
        /// </summary>
        private async Task<bool> assignText(string text)

        {
            PageField pf = BindingContext as PageField;
            if (pf == null || valueEditor == null)
            {
                return false;
            }
            bool valueNotAccepted = await pf.SetValue(text);
            if(valueEditor != null && pf != null)
            {
                valueEditor.Text = pf.DisplayText;
            }
            if(!valueNotAccepted)
            {
                var pcl = Parent as ListCellLayout;
                if(pcl != null)
                {
                    var lr = pcl.Cell?.BindingContext as ListRecord;
                    if(lr != null)
                    {
                        lr.UpdateRecordUI = true;
                    }
                }
            }
            return valueNotAccepted;
        }

        public static async Task<bool> AssignFieldText(PageEntry valueEditor, string text, PageField pf = null)

        {
            // Returns true without doing anything while another assignment is running, or for
            // search entries. Otherwise it writes only when the text differs from the display text
            // and its parsed value differs from the parsed current value.
            if (settingNow  || valueEditor is SearchEntry)
                return true;
            if(pf == null)
                pf = valueEditor?.BindingContext as PageField;
            if (pf == null || valueEditor == null)

            {
                return false;
            }

            settingNow = true;
            try
            {
                if (pf != null && text != null && !text.Equals(pf.DisplayText))
                {
                    if(pf.ShouldCheckParsing(text))
                    {
                        // Text that fails numeric parsing shows an error and is replaced by the
                        // field's previous or default value before conversion.
                        await App.INSTANCE.ShowErrorAndWait(string.Format(Translate.getTranslation("error_parsing_numeric_value"), text), true, "message_title", default(Color), false);
                        valueEditor.Text = text = pf.PreviousOrDefaultValue()?.ToString();
                    }
                    object val = Field.ValueFromString(text, pf.Type);
                    object test = Field.ValueFromString(pf.DisplayText, pf.Type);

                    if (pf.DisplayText == null || !pf.DisplayText.Equals(pf.ValueToString(val)))
                    {
                        if (!val.Equals(test))
                        {
                            await pf.SetValue(text);
                            var result = pf.DisplayText;
                            if (result != null && !result.Equals(valueEditor.Text))
                            {
                                // The entry is corrected to the field's formatted result when that
                                // differs from what was typed.
                                valueEditor.Text = result;
                            }
                        }
                    }
                }
                return true;
            }
            catch(Exception x)
            {
                Logger.AddErrorToLog(x, false);
                return false;
            }
            finally
            {
                // Released on every path so later assignments are not skipped.
                settingNow = false;
            }
        }

        #endregion

        #region Views initialization
        /// <summary>
        /// Views initializations
        /// </summary>
        private PageCellTitleLabel createTitleLabel()
        {
            // Android titles always align to the start; other platforms align to the end in RTL.
            if (titleLabel == null)
            {
                titleLabel = new PageCellTitleLabel()
                {
                    HorizontalTextAlignment = Device.RuntimePlatform == Device.Android ? TextAlignment.Start : Translate.RTL ? TextAlignment.End : TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.Fill,
                    HorizontalOptions = LayoutOptions.Fill,
                    TextColor = Theme.FieldTitleTextColor,
                    FontFamily = Theme.DefaultFontFamily,
                    FontSize = this.FontSize,
                };
            }
            return titleLabel;
        }

        private void createActionButton()
        {
            if (actionButton == null)

            {
                actionButton = createIconButton();
            }
        }

        private void createAction2Button()
        {
            if (action2Button == null)

            {
                action2Button = createIconButton();
            }
        }

        private IconButton createIconButton()

        {
            var b = new IconButton
            {
                TintColor = Theme.PageIconColorStr
            };

            // UWP buttons get a white background; other platforms keep the default.
            if (Device.RuntimePlatform == Device.UWP)

            {
                b.BackgroundColor = Color.White;
            }
            return b;
        }

        private async Task toggleSwitch()

        {
            PageField pf = BindingContext as PageField;
            if (pf == null || !IsEditMode)

            {
                return;
            }

            // Nothing happens when the switch already matches the stored value, so updateSwitch's
            // own programmatic toggles do not write the value again.
            if (valueSwitch.IsToggled == (pf.FieldValue != null && (bool)pf.FieldValue))

            {
                return;
            }

            var vm = ParentPage?.BindingContext as BaseViewModel;
            if (vm != null)
            {
                App.INSTANCE.LastInputType = InputType.UserInput;
                await vm.ContinueAfterPageFieldTaskAsync();
                // The value is stored as "1" or "0". If the view model then declines to continue,
                // the switch is put back from the field.
                await pf.SetValue(valueSwitch.IsToggled ? "1" : "0");
                if (!await vm.ContinueAfterPageFieldTaskAsync())
                {
                    updateSwitch(pf);
                }
            }
        }

        private void switchToggled(object sender, ToggledEventArgs e)

        {
            toggleCommand.Execute(this);
        }

        private void updateSwitch(PageField pf)

        {
            // Only switch-type fields with a visible switch are synced. A null FieldValue counts
            // as off.
            if (pf == null || pf.Type != ColType.Switch || !valueSwitchIsVisible)

            {
                return;
            }

            createSwitchAndElements();
            var val = (pf.FieldValue != null ? (bool)pf.FieldValue : false);
            if (valueSwitch.IsToggled != val)
            {
                if (App.IsMainThread)
                {
                    valueSwitch.IsToggled = val;
                    return;
                }
                // Off the UI thread the update is posted there and the caller blocks until it
                // finishes.
                Task<bool> t = Device.InvokeOnMainThreadAsync(() => { if (valueSwitch != null && valueSwitch.IsToggled != val) valueSwitch.IsToggled = val; return true; });
                var b = t.Result;
            }
        }
        #endregion

        #region Views visibility switches
        /// <summary>
        /// Views visibility switches
        /// </summary>
        private bool valueSwitchIsVisible { get; set; }
        /// <summary>
        /// Flags set by updateVisibility and updateActionButtons and read by layout, sizing and
        /// addRemoveViews; they say what should show, not what is in Children.
        /// </summary>
        private bool valueSwitchBackgroundIsVisible { get; set; }
        /// <summary>
        /// With no PageField the title counts as visible; with a field it is visible unless the
        /// field ignores titles.
        /// </summary>
        private bool titleLabelIsVisible
        {
            get
            {
                var f = this.BindingContext as PageField;
                if (f == null)
                    return true;
                return !f.IgnoreTitles;
            }
        }
        private bool valueLabelIsVisible { get; set; }
        private bool valueSeparatorIsVisible { get; set; }
        private bool valueEditorIsVisible { get; set; }
        private bool action2ButtonIsVisible { get; set; }
        private bool actionButtonIsVisible { get; set; }
        #endregion


        public const int SeparatorHeight = 1;
        public const double SwitchIOSMultilplier = 0.8;
        public const double SwitchUWPMultilplier = 0.7;
        private const double editorResize = 2; // It will save the cell from readjusting if the entry is 2 Px bigger than core cell's measurement

        #region Bindable Properties 

        /// <summary>
        /// Bindable Properties 
        /// </summary>
        public static BindableProperty IsEditModeProperty = BindableProperty.Create("IsEditMode", typeof(bool), typeof(PageCellView), false, BindingMode.TwoWay);
        /// <summary>
        /// FontSize changes run FontSizeChanged, which pushes the new size into existing subviews.
        /// </summary>
        public static BindableProperty FontSizeProperty = BindableProperty.Create("FontSize", typeof(int), typeof(PageCellView), 12, BindingMode.TwoWay, propertyChanged: FontSizeChanged);

        #endregion

        #region Statics and consts
        /// <summary>
        /// Statics amd Consts
        /// </summary>
        private const double paddingMultiplier = 0.05;
        /// <summary>
        /// Fractions of row height: 0.05 padding, 0.66 two-line button size, 0.333 line height in
        /// two-line rows, and 0.6 for shrunken buttons and icons.
        /// </summary>
        private const double buttonSizeMultiplier = 0.66;
        private const double elementMultiplier = 0.333;
        private const double buttonMultiplier = 0.6;
        private const double plusMinusMultiplierAndroid = 0.8;
        private const double plusMinusMultiplierIos = 0.9;

        private static Color designMarkedColor = Color.FromHex("dcdcdc");
        private static Color designUnmarkedColor = Color.White;

        /// <summary>
        /// Shared by all cells and created in initCommands: device commands by name, and measured
        /// title widths by text and font size.
        /// </summary>
        private static Dictionary<string, Command> deviceCommands;
        private static Dictionary<Tuple<string, int>, double> titleWidthDict;

        /// <summary>
        /// From start command
        /// </summary>
        private const int DefaultMaxIntegerValue = 1000000;
        /// <summary>
        /// Read from StartCommands on first access and then cached; InitMaxQuantityValue clears the
        /// cache so the next read queries again.
        /// </summary>
        private static int? maxQuantityValue;
        public static int MaxQuantityValue
        {
            get
            {
                if(!maxQuantityValue.HasValue)
                {
                    maxQuantityValue = getMaxQuantityValue();
                }
                return maxQuantityValue.Value;
            }
        }

        /// <summary>
        /// Runs once per process unless the dictionaries are replaced. The "tel" entry is what sms
        /// and whatsapp fields use for their call button.
        /// </summary>
        private static void initCommands()
        {
            if (deviceCommands != null)
            {
                return;
            }
            deviceCommands = new Dictionary<string, Command>();
            deviceCommands["tel"] = new Command("tel", false, null)
            {
                MenuItemCommand = PageField.PhoneCommand
            };
            titleWidthDict = new Dictionary<Tuple<string, int>, double>();
        }

        private static int getMaxQuantityValue()
        {
            int res = DefaultMaxIntegerValue;
            // A missing column or no active connection keeps the default. A value that does not
            // parse leaves res at 0, and any value of 0 or below gives 1000000; "500" gives 500.
            if (Connection.HasActiveConnection && BaseTable.StartCommandHasColumnName("MaxQuantityConst"))
            {
                var rows = Connection.ActiveConnection.ExecuteQuery("select MaxQuantityConst from StartCommands", typeof(string));
                var row = rows?.FirstOrDefault();
                int.TryParse(row?.FirstOrDefault() as string, out res);
            }
            return res <= 0 ? DefaultMaxIntegerValue : res;
        }

        public static void InitMaxQuantityValue()
        {
            maxQuantityValue = null;
        }

        private const int pageCellLayoutsNumber = 12;
        private const string pageCellSufix = ":  ";
        #endregion

        #region Logic

        public void AddTap()
        {
            createTapGesture();
        }
        /// <summary>
        /// Matches only the exact lower-case names.
        /// </summary>
        internal static bool IsPhoneNumber(string s)
        {
            return !string.IsNullOrEmpty(s) && ("whatsapp".Equals(s) || "sms".Equals(s) || "tel".Equals(s));
        }
        #endregion

        #region Drag n Drop items for Design Mode
        Xamarin.Forms.DragGestureRecognizer dragGesture;
        Xamarin.Forms.DropGestureRecognizer dropGesture;

        PageField lastMarkedDragItem = null;
        bool _designModeEnabled = false;
        /// <summary>
        /// Draw n Drop gesture recognizers
        /// </summary>
        /// 

        void addDesignGestures()
        {
            // Catalog list cells get the recognizers but with dragging and dropping turned off.
            bool addGestures = !(ParentPage is CatalogListView);
            dragGesture = new Xamarin.Forms.DragGestureRecognizer() { CanDrag = addGestures };
            dragGesture.DragStarting += cellDragStarting;
            dragGesture.DropCompleted += cellDragDropCompleted;
            dropGesture = new Xamarin.Forms.DropGestureRecognizer() { AllowDrop = addGestures };
            dropGesture.Drop += cellDrop;
            dropGesture.DragOver += cellDragOver;
            this.GestureRecognizers.Add(dragGesture);
            this.GestureRecognizers.Add(dropGesture);
            initDesignBoxView();
        }

        /// <summary>
        /// The marker bar is 8 high and as wide as the screen, painted in the cell's background
        /// color until a drag marks it.
        /// </summary>
        void initDesignBoxView()
        {
            if (designDragBoxView != null)
            {
                return;
            }
            designDragBoxView = new BoxView()
            {
                WidthRequest = DependencyService.Get<ISystemMethods>().ScreenWidth,
                HeightRequest = 8,
                Color = this.BackgroundColor
            };
        }

        void updateDragOverColor(object sender)
        {
            // Ignored during the animation cooldown, before the bar exists, or with no drag in
            // progress.
            var source = PageView.dragSource;
            if (ContentPage.AnimationCooldown || designDragBoxView == null || source == null)
            {
                return;
            }
            PageCellView target = getGestureParent(sender);
            (ParentPage as PageView)?.ResetDesignSeparatorsBackgrounColor();
            if (ParentPage?.BindingContext is PageViewModel viewModel)
            {
                // A view that is not in Items gives -1 from IndexOf; a non-field view gives 0.
                int sourceIndex = (source is PageCellView view && view.BindingContext is PageField fld) ? viewModel.Items.IndexOf(fld) : 0;
                int targetIndex = (target is PageCellView view1 && view1.BindingContext is PageField fld1) ? viewModel.Items.IndexOf(fld1) : 0;

                double boundWidth = CustomLayout.GetLayoutBounds(this).Height;

                // Dragging downward moves the bar to the bottom of the target. At source index 2,
                // target index 5 and a cell 40 high it moves by 32. Upward drags leave it at the
                // top, and a target at index 0 is not moved.
                double moveDown = (sourceIndex >= 0 && targetIndex >= 0 && sourceIndex < targetIndex) ? (boundWidth - designDragBoxView.HeightRequest) : 0;
                if (targetIndex > 0)
                {
                    designDragBoxView.TranslateTo(0, moveDown, 0, null);
                }
            }
            designDragBoxView.Color = designMarkedColor;
            lastMarkedDragItem = designDragBoxView.BindingContext as PageField;
        }

        /// <summary>
        /// With reset, the bar is removed and re-added, which puts it last in Children; without
        /// reset it is translated back to the top. Either way its color returns to the cell
        /// background.
        /// </summary>
        internal void ResetDesignBoxBackgroundColor(bool reset = false)
        {
            if (reset)
            {
                addRemoveView(designDragBoxView, false);
                addRemoveView(designDragBoxView, designBoxViewIsVisible);
            }
            else
            {
                designDragBoxView.TranslateTo(0, 0, 0, null);
            }
            designDragBoxView.Color = base.BackgroundColor;
        }


        /// <summary>
        /// Clears design highlights and the float button, then treats the drop as landing on the
        /// last recorded destination.
        /// </summary>
        private void cellDragDropCompleted(object sender, DropCompletedEventArgs e)
        {
            if (ParentPage is PageView pageView)
            {
                pageView.ResetDesignSeparatorsBackgrounColor(true);
                pageView.DisplayDesignFloatButton(false, false);
            }
            cellDrop(PageView.dragDestination, null);
        }

        private void cellDragOver(object sender, DragEventArgs e)
        {
            // Hover changes are ignored during the cooldown, over cells with no binding context,
            // and when both source and target are hidden in design mode and differ. Only a change
            // of destination animates the cell and marks its bar.
            if (ContentPage.AnimationCooldown || PageView.dragSource == null)
            {
                return;
            }
            ContentPage.DesignRemoveDragMenu();
            var cell = getGestureParent(sender);
            var source = PageView.dragSource;
            if (cell?.BindingContext == null || (source is PageCellView s && s.BindingContext is PageField scr && !scr.ToShowInDesignMode
                && cell.BindingContext is PageField trg && !trg.ToShowInDesignMode && scr != trg))
            {
                return;
            }
            (ParentPage as PageView)?.DisableDesignScroll();
            if (cell != null)
            {
                if (PageView.dragDestination == null || PageView.dragDestination != cell)
                {
                    bool shown = cell.BindingContext is PageField f && f.ToShowInDesignMode;
                    if (shown)
                    {
                        ContentPage.AnimateViewZoomInZoomOut(cell, 250, null);
                    }
                    cell.updateDragOverColor(sender);
                    lastMarkedDragItem = null;
                    PageView.dragDestination = cell;
                }
            }
        }

        private void cellDrop(object sender, DropEventArgs e)
        {
            // Needs both a drag source and a destination bound to different fields; the page view
            // model then swaps the two items and the drag state is reset.
            if (ContentPage.AnimationCooldown || PageView.dragSource == null || PageView.dragDestination == null)
            {
                return;
            }
            PageField source = (PageView.dragSource as PageCellView)?.BindingContext as PageField;
            PageField destination = (PageView.dragDestination as PageCellView)?.BindingContext as PageField;
            if (source == null || destination == null || source == destination)
            {
                return;
            }
            if (ParentPage is PageView pageView)
            {
                pageView.DisplayDesignFloatButton(false, false);
                (pageView.BindingContext as PageViewModel)?.DesignExchangeItems(source, destination);
                PageView.ResetDragCells();
                (ParentPage as PageView)?.ResetDesignSeparatorsBackgrounColor(true);
           }
        }

        private void cellDragStarting(object sender, DragStartingEventArgs e)
        {
            // Drags are refused during the animation cooldown or while the page scrolls; starting
            // one begins a new cooldown.
            if (ContentPage.AnimationCooldown || ContentPage.IsScrolling)
            {
                e.Cancel = true;
                return;
            }
            ContentPage.StartAnimationCooldown();
            if (ParentPage is PageView pageView)
            {
                if (ContentPage.IsScrolling || (pageView.BindingContext is PageViewModel bindingContext && !bindingContext.DesignModeEnabled))
                {
                    e.Cancel = true;
                    return;
                }
                PageView.dragSource = getGestureParent(sender);
                if (Device.RuntimePlatform != Device.UWP)
                {
                    ContentPage.DesignShowMenu(PageView.dragSource);
                }
                // The float button is shown when the dragged field is hidden in design mode.
                pageView.DisplayDesignFloatButton(false == (PageView.dragSource?.BindingContext as PageField)?.ToShowInDesignMode, true);
            }
        }

        internal static PageCellView getGestureParent(object sender)
        {
            // Climbs from the recognizer's parent until it reaches a PageCellView, or gives null
            // when there is none.
            Element parent = (sender as DragGestureRecognizer)?.Parent ?? (sender as DropGestureRecognizer)?.Parent;
            while (parent != null && !(parent is PageCellView))
            {
                parent = parent.Parent;
            }
            return parent as PageCellView;
        }

        internal bool DesignModeEnabled
        {
            get { return _designModeEnabled; }
        }

        /// <summary>
        /// Turns the marker bar and the hidden-field highlight on or off. When turned on, the bar
        /// is placed at the top-left and added to the cell.
        /// </summary>
        internal void EnableDragNDrop(bool value)
        {
            _designModeEnabled = value;
            designBoxViewIsVisible = value;
            updateBackgroundColor(_designModeEnabled);
            if (designBoxViewIsVisible)
            {
                CustomLayout.SetLayoutBounds(designDragBoxView, new Rectangle(0, 0, designDragBoxView.WidthRequest, designDragBoxView.HeightRequest));
                ResetDesignBoxBackgroundColor();
                addRemoveView(designDragBoxView, designBoxViewIsVisible);
            }
        }

        internal void updateBackgroundColor(bool designModeEnabled)
        {
            // In design mode, fields hidden in design mode get the drag highlight color; every
            // other case is transparent. The bar takes the same color.
            Color newColor = _designModeEnabled && (BindingContext as PageField)?.ToShowInDesignMode == false ? BaseViewModel.DragHightlightColor : Color.Transparent;
            if (newColor != this.BackgroundColor)
            {
                this.BackgroundColor = newColor;
                if (designDragBoxView != null)
                    designDragBoxView.Color = newColor;
            }
        }

        private bool designBoxViewIsVisible { get; set; }
        private BoxView designDragBoxView { get; set; }
        bool isDesignMode => (ParentPage as PageView)?.IsDesignMode == true;

        static async Task showDesignSettings(PageCellView v)
        {
            // Opens the settings only when the page is in design mode and the field is found in
            // its Items.
            if (v != null && (v.ParentPage as PageView) is PageView pageView && (pageView.BindingContext as PageViewModel) is PageViewModel viewModel &&
                (v.BindingContext is PageField fld) && viewModel.DesignModeEnabled)
            {
                int ind = viewModel.Items != null ? viewModel.Items.IndexOf(fld) : -1;
                if (ind >= 0)
                {
                    await viewModel.OpenSettingsForDesignItem(ind);
                }
            }
        }
        #endregion

        /// <summary>
        /// Detaches button commands, gesture and switch handlers and the field, disposes the
        /// current field and the entry, and clears Children and recognizers. It runs when the
        /// binding context becomes null.
        /// </summary>
        private void dispose()
        {
            try
            {
                if (actionButton != null)
                {
                    actionButton.Command = null;
                    actionButton.CommandParameter = null;
                    addRemoveView(actionButton, false);
                }
                if (action2Button != null)
                {
                    action2Button.Command = null;
                    action2Button.CommandParameter = null;
                    addRemoveView(action2Button, false);
                }
            }
            catch (Exception)
            {
                actionButton.WidthRequest = 0;
                action2Button.HeightRequest = 0;
            }

            PageView.ResetDragCells();
            if (dragGesture != null)
            {
                dragGesture.DragStarting -= cellDragStarting;
                dragGesture.DropCompleted -= cellDragDropCompleted;
            }

            if (dropGesture != null)
            {
                dropGesture.Drop -= cellDrop;
                dropGesture.DragOver -= cellDragOver;
            }

            dragGesture = null;
            dropGesture = null;
            dropGesture = null;
            actionButton = null;
            action2Button = null;
            prevBindingContext = null;

            if (valueSwitch != null)
            {
                valueSwitch.Toggled -= switchToggled;
            }

            Parent = null;
            if (currentPageField != null)
                currentPageField.Dispose();
            currentPageField = null;
            ParentPage = null;
            titleLabel = null;
            if(valueEditor != null)
                valueEditor.Dispose();
            valueLabel = null;
            valueEditor = null;

            tapGesture = null;
            if (Children != null)
            {
                Children.Clear();
            }
            if (GestureRecognizers != null)
            {
                GestureRecognizers.Clear();
            }
        }
        /// <summary>
        /// The field whose FieldTextUpdated event this cell is subscribed to, so the subscription
        /// can be removed when the binding context changes.
        /// </summary>
        PageField currentPageField = null;

    }
}
