/*
 * Shows the bound TilesMenuViewModel's Items as a scrollable grid of MenuButton tiles and, in
 * design mode, lets the user rearrange, add and remove them by drag and drop.
 * OnBindingContextChanged keeps the buttons list aligned with Items by index. LayoutChildren runs
 * when the size changes and calls updateView, which sizes and places each button in mainLayout and
 * then lays overlays over them: WebViews for items that need one, or, in design mode,
 * DesignUpperLayout views showing a screenshot of each button. MessagingCenter messages trigger
 * badge recounts, rebuilds and design-mode switches, and the drag/drop handlers pass the user's
 * moves to the view model's design methods. DisposeResources undoes the subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace PriraLix.MobileErp
{
    public class TilesMenuView : ContentPage
    {

        #region Layout fields

        /// <summary>
        /// Last laid-out size, truncated to int. LayoutChildren skips a pass when the size is
        /// unchanged, so setting these to 0 forces the next pass to rebuild.
        /// </summary>
        private int prevWidth;
        private int prevHeight;
        /// <summary>
        /// With exactly this many items, a button made on a non-tablet device gets PushIconUp false
        /// in createMenuButton.
        /// </summary>
        private const int maxItemsForBigMenu = 6;
        /// <summary>
        /// Gap between tiles and the scroll padding. calculateButtonWidth and the height request in
        /// updateView use a literal 2 that matches this value.
        /// </summary>
        private const int viewSpacing = 2;

        #endregion

        /// <summary>
        /// Published with an object sender. Each message makes this page recount the new-records
        /// badge on every tile.
        /// </summary>
        public const string UpdateTilesNewRecordsNumberMessage = "UpdateTilesNewRecordsNumberMessage";

        #region fields

        /// <summary>
        /// Direction flags for the auto-scroll loop that runs while a drag hovers over the
        /// ok/cancel bar (down) or the toolbar (up). Clearing a flag stops that loop at its next
        /// check.
        /// </summary>
        bool scrollDown;
        bool scrollUp;
        /// <summary>
        /// Incremented each time a loop starts, so an older loop sees a different id and exits.
        /// </summary>
        int scrollLoopId;

        #endregion

        #region Properties

        /// <summary>
        /// buttons[i] belongs to vm.Items[i]; badge updates, highlighting and overlay placement all
        /// rely on this index match.
        /// </summary>
        List<MenuButton> buttons { get; set; }

        /// <summary>
        /// CustomLayout inside scroll that holds the buttons and their overlays, each placed with
        /// SetLayoutBounds.
        /// </summary>
        Layout<View> mainLayout { get; set; }

        ScrollView scroll { get; set; }

        bool toScrollContent { get; set; }

        #endregion

        #region Fields

        Dictionary<string, string> urlSvgsDictionary = new Dictionary<string, string>();
        /// <summary>
        /// Recognizers created by this page are recorded here so their handlers can be detached in
        /// teardown, after which both lists are set to null.
        /// </summary>
        List<DragGestureRecognizer> additionalDrag = new List<DragGestureRecognizer>();
        List<DropGestureRecognizer> additionalDrop = new List<DropGestureRecognizer>();

        #endregion

        /// <summary>
        /// Builds scroll around mainLayout as the page's child view and binds the toolbar colour to
        /// the context's RecordStatus through StatusToColor.
        /// </summary>
        public TilesMenuView()
        {
            scroll = new ScrollView()
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = ScrollOrientation.Vertical,
                Padding = new Thickness(0, viewSpacing, 0, viewSpacing),
            };

            mainLayout = new CustomLayout()
            {
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.Center,
            };

            buttons = new List<MenuButton>();

            scroll.Content = mainLayout;
            ChildView = scroll;
            Toolbar.SetBinding(BackgroundColorProperty, new Binding("RecordStatus", converter: StatusToColor, converterParameter: this));

            // Subscribes only to messages here; drop recognizers on the ok/cancel bar and the
            // toolbar are added later, by addDesignViews.
            addRemoveEvent(true);
        }

        #region Methods

        /// <summary>
        /// Reuses existing buttons where possible. Example: 5 buttons and 3 items update buttons
        /// 0–2 and remove 4 and then 3; 2 buttons and 4 items update 2 and create 2. A null or
        /// wrong context empties the list.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            TilesMenuViewModel vm = BindingContext as TilesMenuViewModel;
            // Zeroing the cached size makes the next LayoutChildren lay out the new buttons even
            // when the page size has not changed.
            prevHeight = 0;
            prevWidth = 0;

            if (vm == null)
            {
                buttons.Clear();
                return;
            }

            // The total count goes to createMenuButton, where it decides icon and circle
            // placement.
            int ic = vm.Items.Count;
            var newRecordsTableNames = NewRecordsList.NewRecordsTableNames();
            int i = 0;

            var designModeEnabled = vm.DesignModeEnabled;

            foreach (Command item in vm.Items)
            {
                var newRecordsQty = NewRecordsList.CountNewRecords(item, newRecordsTableNames);
                // The badge text is only set outside design mode and only for a positive count;
                // null shows no badge.
                string btnTextToDraw = designModeEnabled == false && newRecordsQty > 0 ? newRecordsQty.ToString() : null;

                if (i >= buttons.Count)
                {
                    buttons.Add(createMenuButton(item, ic, btnTextToDraw));
                    i++;
                    continue;
                }

                updateButtonInfo(buttons[i], item, btnTextToDraw);

                i++;
            }

            // Extra buttons are removed from the end so earlier indexes stay valid. They stay in
            // mainLayout until setChildrenInMainLayout removes every child that is not in buttons.
            for (int k = buttons.Count - 1; k >= i; k--)
            {
                buttons.RemoveAt(k);
            }
        }

        /// <summary>
        /// Copies an item's data onto a reused button. PushIconUp and PushCircleUp, which depend on
        /// the item count, are only set in createMenuButton.
        /// </summary>
        private void updateButtonInfo(MenuButton btn, Command item, string btnTextToDraw)
        {
            if (btn == null || item == null)
            {
                return;
            }

            btn.IconName = item.MenuItemIcon;
            btn.Command = item.MenuItemCommand;
            btn.CommandParameter = item.MenuItemCommandParameter;
            btn.CommandName = item.Name;
            btn.TextToDraw = btnTextToDraw;
            btn.Text = item.MenuItemTitle;
        }

        /// <summary>
        /// The default false is the teardown path. Adding wires only the message subscriptions,
        /// while removing also detaches the ok/cancel bar and toolbar drop recognizers.
        /// </summary>
        private void addRemoveEvent(bool add = false)
        {
            addRemoveUpdateItemsEvent(add);
            addRemoveDesignModeChanges(add);

            addRemoveRelayoutViewEvent(add);
            if (!add)
            {
                addRemoveOkCancelEvents(add);
                addRemoveTollbarEvents(add);
            }
        }

        private void addRemoveRelayoutViewEvent(bool add)
        {
            // Unsubscribing first means repeated calls never register the handler twice.
            MessagingCenter.Unsubscribe<TilesMenuViewModel>(this, "RelayoutViewMessage");

            if (add)
            {
                MessagingCenter.Subscribe<TilesMenuViewModel>(this, "RelayoutViewMessage",
                    (sender) =>
                    {
                        try
                        {
                            // Messages from any view model other than the bound one are ignored.
                            if (sender == null || sender != BindingContext)
                            {
                                return;
                            }
                            designResetView(sender);
                            resetButtonsColor();
                        }
                        catch (Exception ex)
                        {
                            Logger.AddErrorToLog(ex);
                        }
                    });
            }
        }

        /// <summary>
        /// Rebuilds the tiles at the current size. It saves the cached size, rebinds while
        /// RebuildingPage is set, and then forces a full layout with the saved size.
        /// </summary>
        private void designResetView(TilesMenuViewModel sender)
        {
            // Saved because this method and OnBindingContextChanged both zero the cached fields.
            int tempWidth = prevWidth;
            int tempHeight = prevHeight;
            prevHeight = 0;
            prevWidth = 0;
            // While this is true, LayoutChildren returns at once, so the buttons are not laid out
            // while they are half-synced.
            RebuildingPage = true;
            if (Device.RuntimePlatform == "UWP")
            {
                // On UWP every button and child is dropped, so OnBindingContextChanged recreates
                // all buttons instead of reusing them.
                clearButtons();
            }
            OnBindingContextChanged();
            DisplayDesignFloatButton();
            RebuildingPage = false;
            // Zeroed again so the equality check in LayoutChildren cannot skip the next call.
            prevWidth = 0;
            prevHeight = 0;
            // With the cache cleared and the flag off, this runs the full layout at the saved
            // size.
            LayoutChildren(0, 0, tempWidth, tempHeight);
            layoutFloatingButton(tempWidth, tempHeight);
            layoutDesignFloatinButtons();
        }

        /// <summary>
        /// Clearing both the list and the children makes the next rebinding create a fresh button
        /// for every item.
        /// </summary>
        private void clearButtons()
        {
            buttons.Clear();
            mainLayout.Children.Clear();
        }

        private void addRemoveUpdateItemsEvent(bool add = false)
        {
            // Unsubscribe first so a second add does not double the handler.
            MessagingCenter.Unsubscribe<object>(this, UpdateTilesNewRecordsNumberMessage);

            if (add)
            {
                MessagingCenter.Subscribe<object>(this, UpdateTilesNewRecordsNumberMessage,
                    (sender) =>
                    {
                        updateTilesNewRecordsNumberEvent();
                    });
            }
            else
            {
                // Detaches this page's handlers from every recorded recognizer, then drops the
                // lists.
                if (additionalDrag != null)
                {
                    foreach (var item in additionalDrag)
                    {
                        item.DragStarting -= designLayoutDragStarting;
                    }
                    additionalDrag = null;
                }
                if (additionalDrop != null)
                {
                    foreach (var item in additionalDrop)
                    {
                        item.DragOver -= designLayoutDragOver;
                        item.Drop -= designLayoutDrop;
                    }
                    additionalDrop = null;
                }
                // The floating delete and add drop recognizers get their drag-over and drop
                // handlers detached too, if set.
                if (designDeleteCommandDropGesture != null)
                {
                    designDeleteCommandDropGesture.DragOver -= dragOverDeleteButton;
                    designDeleteCommandDropGesture.Drop -= dropOnDeleteButton;
                    designDeleteCommandDropGesture = null;
                }
                if (designAddCommandDropGesture != null)
                {
                    designAddCommandDropGesture.DragOver -= dragOverDeleteButton;
                    designAddCommandDropGesture.Drop -= dropOnDeleteButton;
                    designAddCommandDropGesture = null;
                }
            }
        }

        /// <summary>
        /// The recount runs off the main thread: from the main thread it moves to Task.Run, and
        /// otherwise it runs inline.
        /// </summary>
        private void updateTilesNewRecordsNumberEvent()
        {
            if (App.IsMainThread)
            {
                Task.Run(() => { updateTilesNewRecordsNumberInner(); });
                return;
            }
            updateTilesNewRecordsNumberInner();
        }

        private void updateTilesNewRecordsNumberInner()
        {
            try
            {
                // Any exception here is logged and ends the pass.
                var newRecordsTableNames = NewRecordsList.NewRecordsTableNames();

                if (BindingContext is TilesMenuViewModel vm)
                {
                    for (int i = 0; i < vm.Items.Count; i++)
                    {
                        // -1 when new-record marking is off, which clears any badge below.
                        var newRecordsQty = NewRecordsList.MarkNewAddedRecords ? NewRecordsList.CountNewRecords(vm.Items[i], newRecordsTableNames) : -1;
                        // Relies on buttons[i] matching vm.Items[i].
                        var btn = buttons[i];

                        if (btn == null)
                        {
                            continue;
                        }

                        // Updates only when the shown text differs. Example: a qty of 3 with text
                        // "3" is skipped, and a qty of 5 with text "3" becomes "5". A qty of 0 or
                        // -1 always differs from non-numeric text and resolves to null, which
                        // hides the badge.
                        if ((string.IsNullOrEmpty(btn.TextToDraw) && newRecordsQty > 0) || (newRecordsQty < 0 && !string.IsNullOrEmpty(btn.TextToDraw)) || (!newRecordsQty.ToString().Equals(btn.TextToDraw)))
                        {
                            var newValue = newRecordsQty > 0 ? newRecordsQty.ToString() : null;
                            // TextToDraw is set directly on the main thread and marshalled to it
                            // otherwise.
                            if (App.IsMainThread)
                            {
                                btn.TextToDraw = newValue;
                            }
                            else
                            {
                                Device.BeginInvokeOnMainThread(() => { btn.TextToDraw = newValue; });
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.AddErrorToLog(ex);
            }
        }

        /// <summary>
        /// count is the total number of items. PushIconUp is true unless there are exactly six
        /// items on a non-tablet device.
        /// </summary>
        private MenuButton createMenuButton(Command item, int count, string textToDraw)
        {
            MenuButton button = new MenuButton()
            {
                IconName = item.MenuItemIcon,
                Text = item.MenuItemTitle,
                TextColor = Theme.IconButtonDefaultTextColor,
                Command = item.MenuItemCommand,
                CommandParameter = item.MenuItemCommandParameter,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                CornerRadius = 0,
                TintColor = Theme.IconButtonDefaultTintColor,
                PressedBackgroundColor = Theme.IconButtonDefaultPressedBackgroundColor,
                FontFamily = Theme.DefaultFontFamily,
                PushIconUp = count != maxItemsForBigMenu || Device.Idiom == TargetIdiom.Tablet,
                CommandName = item.Name,
                Padding = new Thickness(0, 5, 0, 5),
                TextToDraw = textToDraw,
            };
            // The circle is pushed up only with PushIconUp, at most 3 items and landscape
            // orientation.
            button.PushCircleUp = button.PushIconUp && (count <= 3 && !DependencyService.Get<ISystemMethods>().OrientationPortrait);
            return button;
        }

        /// <summary>
        /// Chooses a grid shape from the button count and the width/height ratio, then sizes and
        /// places the buttons and overlays.
        /// </summary>
        void updateView(double width, double height)
        {
            int ic = buttons.Count;
            if (ic <= 0)
            {
                return;
            }

            bool wider = width > height;
            // Examples: 5 items give 3 columns wide and 2 tall; 4 items give 2 either way; 3 items
            // give 3 wide and 1 tall; 7 or more always give 3.
            int columnsNumber = (wider && ic > 4) ? 3 : (ic <= 6 ? (ic > 3 ? 2 : (wider && ic > 0 ? ic : 1)) : 3);

            // Rows are rounded up: 5 items in 2 columns give 3 rows.
            int rowsNumber = ic / columnsNumber;
            if (ic % columnsNumber > 0)
            {
                rowsNumber += 1;
            }

            // Height less one spacing goes through calculateChildViewHeight before the rows are
            // sized.
            height = calculateChildViewHeight(height - viewSpacing);
            double oneButtonWidth = calculateButtonWidth(width, columnsNumber);
            // Row height assumes at most 3 rows, so a fourth row makes mainLayout taller than the
            // viewport and it scrolls.
            double oneButtonHeight = calculateButtonHeight(height, rowsNumber);
            const int maxRowsWithFixedRatio = 3;

            setChildrenInMainLayout(oneButtonWidth, oneButtonHeight, columnsNumber);

            // Rows plus the 2-pixel gaps between them. Example: 4 rows of 100 give 406.
            mainLayout.HeightRequest = rowsNumber * oneButtonHeight + 2 * ((rowsNumber > 0 ? rowsNumber - 1 : 0));
            mainLayout.WidthRequest = width;

            // Overlays copy button bounds, so they must be added after setChildrenInMainLayout has
            // placed the buttons.
            addViews();

            // For a grid taller than three rows, scrollContent runs on the main thread when
            // IsAnimated is set.
            if (IsAnimated && rowsNumber > maxRowsWithFixedRatio)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await scrollContent();
                });
            }
        }

        /// <summary>
        /// Adds an overlay for each item: in design mode every item, otherwise only items with
        /// NeedsWebView. Because setChildrenInMainLayout removes WebViews on every pass, they are
        /// recreated each time.
        /// </summary>
        private void addViews()
        {
            TilesMenuViewModel vm = BindingContext as TilesMenuViewModel;
            if (vm != null)
            {
                if (vm.Items?.Count > 0)
                {
                    int i = 0;
                    var cmds = vm.Items;
                    if (vm.DesignModeEnabled)
                    {
                        // Existing design overlays are reused. Any beyond the command count are
                        // removed, and the rest are refreshed.
                        var additionalChildren = mainLayout.Children.Where((c) => c is DesignUpperLayout)?.ToList();
                        int offset = cmds.Count;
                        if (additionalChildren != null && additionalChildren.Count > offset)
                        {
                            // offset indexes the snapshot list, which removal does not change.
                            // Example: 6 overlays and 4 commands remove overlays 4 and 5.
                            for (; offset < additionalChildren.Count; offset++)
                            {
                                mainLayout.Children.Remove(additionalChildren.ElementAt(offset));
                            }
                            additionalChildren = mainLayout.Children.Where((c) => c is DesignUpperLayout)?.ToList();
                        }
                        // Creation starts after the reused overlays, so only missing ones are
                        // added.
                        i += additionalChildren != null ? additionalChildren.Count : 0;
                        updateExistingLayouts(additionalChildren, cmds);
                    }
                    while (i < cmds.Count)
                    {
                        if (vm.DesignModeEnabled || cmds[i].NeedsWebView)
                        {
                            addAdditionalView(i, cmds[i], vm.DesignModeEnabled);
                        }
                        i++;
                    }
                }
            }
        }

        /// <summary>
        /// Steps through buttons (j) and overlays (i) together, giving each overlay its button's
        /// bounds, screenshot and command. A null button stops the whole walk.
        /// </summary>
        private void updateExistingLayouts(List<View> upperLayouts, List<Command> cmds)
        {
            if (upperLayouts == null || buttons == null)
                return;

            for (int i = 0, j = 0; i < upperLayouts.Count && j < buttons.Count; j++)
            {
                MenuButton btn = buttons[j];
                if (btn == null)
                {
                    return;
                }

                if (upperLayouts[i] is DesignUpperLayout layout)
                {
                    var rect = CustomLayout.GetLayoutBounds(btn);
                    // An icon-less button is an empty slot: its overlay is cleared and bound to a
                    // fresh empty command.
                    if (string.IsNullOrEmpty(btn.IconName))
                    {
                        layout.Children.Clear();
                        CustomLayout.SetLayoutBounds(layout, rect);
                        layout.BindingContext = BaseViewModel.CreateEmptyCommand();
                        i++;
                        continue;
                    }
                    if (layout.WidthRequest != rect.Width)
                    {
                        layout.WidthRequest = rect.Width;
                    }
                    if (layout.HeightRequest != rect.Height)
                    {
                        layout.HeightRequest = rect.Height;
                    }
                    CustomLayout.SetLayoutBounds(layout, rect);
                    addButtonsChildrenToView(layout, buttons.IndexOf(btn), rect);
                    // Binds cmds[i], or null when there are fewer commands than overlays.
                    layout.BindingContext = cmds != null && cmds.Count > i ? cmds[i] : null;

                    i++;
                }
            }
        }

        /// <summary>
        /// Adds additional view to the main layout
        /// </summary>
        private void addAdditionalView(int child, Command cmd, bool isDesign)
        {
            // child indexes the IconButton children of mainLayout. The overlay takes that child's
            // bounds, and an index past the end adds nothing.
            try
            {
                View view = null;

                var views = mainLayout?.Children?.Where((ch) => ch is IconButton).ToList();

                if (views == null || child >= views.Count)
                {
                    return;
                }

                Rectangle rect = CustomLayout.GetLayoutBounds(views[child]);

                if (isDesign)
                {
                    // The half-transparent overlay gets one drop and one drag recognizer, each
                    // recorded for teardown; its screenshot is filled in asynchronously.
                    DesignUpperLayout upperLayout = new DesignUpperLayout()
                    {
                        WidthRequest = rect.Width,
                        HeightRequest = rect.Height,
                        Opacity = 0.5,
                    };

                    if (upperLayout.GestureRecognizers != null)
                    {
                        // A recognizer of each kind is added only if none is present yet.
                        if (!upperLayout.GestureRecognizers.Any((c) => c is DropGestureRecognizer))
                        {
                            DropGestureRecognizer dropGestureRecognizer = new DropGestureRecognizer()
                            {
                                AllowDrop = true,
                            };
                            dropGestureRecognizer.DragOver += designLayoutDragOver;
                            dropGestureRecognizer.Drop += designLayoutDrop;

                            additionalDrop.Add(dropGestureRecognizer);
                            upperLayout.GestureRecognizers.Add(dropGestureRecognizer);
                        }
                    }

                    if (upperLayout.GestureRecognizers != null)
                    {
                        if (!upperLayout.GestureRecognizers.Any((c) => c is DragGestureRecognizer))
                        {
                            DragGestureRecognizer dragGestureRecognizer = new DragGestureRecognizer()
                            {
                                CanDrag = true,
                            };
                            dragGestureRecognizer.DragStarting += designLayoutDragStarting;
                            dragGestureRecognizer.DropCompleted += designLayoutDragCompleted;

                            additionalDrag.Add(dragGestureRecognizer);
                            upperLayout.GestureRecognizers.Add(dragGestureRecognizer);
                        }
                    }

                    addButtonsChildrenToView(upperLayout, child, rect);

                    view = upperLayout;

                    view.BindingContext = cmd;
                }
                else
                {
                    // A disabled WebView whose source is bound to cmd.Url. It is visible only when
                    // HasUrlConverter returns true for that Url.
                    WebView webview = new WebView()
                    {
                        VerticalOptions = LayoutOptions.Fill,
                        HorizontalOptions = LayoutOptions.Fill,
                        IsEnabled = false,
                    };
                    webview.SetBinding(WebView.SourceProperty, new Binding() { Path = "Url", Source = cmd });
                    webview.SetBinding(IsVisibleProperty, new Binding() { Path = "Url", Source = cmd, Converter = new Command.HasUrlConverter() });

                    view = webview;
                }

                CustomLayout.SetLayoutBounds(view, rect);

                // The design overlay is inserted one place before the first FloatingButton in the
                // children list, so the floating button stays later in order. Example: a button at
                // index 8 puts the overlay at 7. It is appended when there is no such button or
                // the index is not above 0.
                if (isDesign && view is DesignUpperLayout)
                {
                    var fb = mainLayout.Children.FirstOrDefault((c) => c is FloatingButton);
                    var index = fb != null ? mainLayout.Children.IndexOf(fb) - 1 : -1;
                    if (index > 0)
                    {
                        mainLayout.Children.Insert(index, view);
                    }
                    else
                    {
                        mainLayout.Children.Add(view);
                    }
                }
                else
                {
                    mainLayout.Children.Add(view);
                }
            }
            catch (Exception ex)
            {
                Logger.AddErrorToLog(ex);
            }
        }

        /// <summary>
        /// After a drag ends, restores the tile colours, the design buttons and the floating
        /// button.
        /// </summary>
        private void designLayoutDragCompleted(object sender, DropCompletedEventArgs e)
        {
            resetButtonsColor();
            changeDesignButtonUI();
            DisplayDesignFloatButton();
        }

        /// <summary>
        /// Fills an overlay with a screenshot of buttons[index], reusing its first Image child if
        /// there is one.
        /// </summary>
        private void addButtonsChildrenToView(CustomLayout view, int index, Rectangle rect)
        {
            if (view == null || index < 0 || buttons == null || index >= buttons.Count)
            {
                return;
            }
            // Runs on the main thread after 50 ms and re-reads buttons[index], because the list
            // may have changed in the meantime.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await Task.Delay(50);
                var btn = index >= 0 && index < buttons.Count ? buttons[index] : null;
                if (btn == null || string.IsNullOrEmpty(btn.IconName))
                {
                    return;
                }
                var screenShot = await DependencyService.Get<ISystemMethods>().TakeScreenShot(btn);
                var screenshotArr = screenShot;
                // The screenshot is awaited, so design mode may have ended by now; the image is
                // then dropped.
                if (isDesignMode == false)
                {
                    return;
                }
                if (screenshotArr != null && view != null)
                {
                    var img = view.Children?.FirstOrDefault() as Image;
                    bool isNewImage = img == null;
                    if (isNewImage)
                    {
                        // The factory opens a new MemoryStream over the same bytes on each call,
                        // so the source can be read more than once.
                        ImageSource imageSrc = ImageSource.FromStream(() => { return new System.IO.MemoryStream(screenshotArr); });
                        img = new Image()
                        {
                            Source = imageSrc,
                            WidthRequest = view.WidthRequest,
                            HeightRequest = view.HeightRequest,
                        };
                    }
                    else
                    {
                        if (img.WidthRequest != rect.Width)
                        {
                            img.WidthRequest = rect.Width;
                        }
                        if (img.HeightRequest != rect.Height)
                        {
                            img.HeightRequest = rect.Height;
                        }
                        img.Source = ImageSource.FromStream(() => { return new System.IO.MemoryStream(screenshotArr); });
                    }
                    CustomLayout.SetLayoutBounds(img, new Rectangle(0, 0, rect.Width, rect.Height));

                    if (isNewImage)
                    {
                        view.Children.Add(img);
                    }
                }
            });
        }

        /// <summary>
        /// Applies a drop using the source command set in designLayoutDragStarting and the
        /// destination set in designLayoutDragOver.
        /// </summary>
        private void designLayoutDrop(object sender, DropEventArgs e)
        {
            TilesMenuViewModel vm = BindingContext as TilesMenuViewModel;
            if (vm != null)
            {
                e.Handled = true;
                resetButtonsColor();

                object cmd = e.Data.Properties.ContainsKey("dragSourceProperty") ? e.Data.Properties["dragSourceProperty"] : null;
                object destinationCmd = e.Data.Properties.ContainsKey("dragDestinationProperty") ? e.Data.Properties["dragDestinationProperty"] : null;
                // Different commands: the source is deleted when the destination lies past
                // VisibleItemsCount, or is an empty slot that is disabled; it is added on any
                // other empty slot; otherwise the two commands are swapped.
                if (cmd != null && destinationCmd != null && cmd != destinationCmd)
                {
                    var dragParentView = getDragParentView(sender);
                    // Disabled here means the overlay is bound to the destination and painted
                    // DesignDisabledColor.
                    bool destinationIsDisabled = dragParentView.BindingContext == destinationCmd && dragParentView.BackgroundColor == BaseViewModel.DesignDisabledColor;
                    if (vm.Items.IndexOf(destinationCmd as Command) >= vm.VisibleItemsCount || (BaseViewModel.isEmptyCommand(destinationCmd as Command) && (destinationIsDisabled || vm.DesignDisabledItem(destinationCmd as Command))))
                    {
                        vm.DesignDeleteCommand(cmd, true);
                    }
                    else if (BaseViewModel.isEmptyCommand(destinationCmd as Command))
                    {
                        vm.DesignAddCommand(cmd, true);
                    }
                    else
                    {
                        vm.DesignExchangeItems(cmd as Command, destinationCmd as Command);
                    }
                }
                else if (cmd == destinationCmd)
                {
                    var dragParentView = getDragParentView(sender);
                    if (dragParentView.BackgroundColor == BaseViewModel.DesignDisabledColor && dragParentView.BindingContext == null)
                    {
                        vm.DesignDeleteCommand(cmd, true);
                    }
                }
            }
            changeDesignButtonUI();
        }

        /// <summary>
        /// Records the tile under the drag as the destination and highlights it. Nothing happens
        /// during the animation cooldown or when the payload has no source.
        /// </summary>
        private void designLayoutDragOver(object sender, DragEventArgs e)
        {
            if (AnimationCooldown)
            {
                return;
            }
            DesignRemoveDragMenu();

            if (e?.Data?.Properties == null || !e.Data.Properties.ContainsKey("dragSourceProperty"))
            {
                return;
            }
            var dragSource = e.Data.Properties["dragSourceProperty"];
            if (BindingContext == null || dragSource == null)
            {
                return;
            }

            // Stops any edge auto-scroll once the pointer is over a tile.
            disableDesignScroll();

            resetButtonsColor();

            var dragParentView = getDragParentView(sender);
            if (dragParentView != null)
            {
                Command cmd = dragParentView.BindingContext as Command;
                if (cmd == null)
                {
                    return;
                }
                // Highlighting and the zoom animation run only when the destination changes, not
                // on every DragOver event.
                if (!e.Data.Properties.ContainsKey("dragDestinationProperty") || e.Data.Properties["dragDestinationProperty"] != cmd)
                {
                    e.Data.Properties["dragDestinationProperty"] = cmd;

                    designHightLightButton(cmd);
                    AnimateViewZoomInZoomOut(dragParentView, 250);
                }

            }
        }

        /// <summary>
        /// Paints the button at cmd's index in Items with DesignDisabledColor; an index outside
        /// buttons is ignored.
        /// </summary>
        private void designHightLightButton(Command cmd)
        {
            if (cmd == null)
            {
                return;
            }
            TilesMenuViewModel vm = BindingContext as TilesMenuViewModel;

            if (vm != null)
            {
                int i = vm.Items.IndexOf(cmd);

                if (i >= 0 && i < buttons.Count)
                {
                    buttons[i].BackgroundColor = BaseViewModel.DesignDisabledColor;
                }
            }
        }

        /// <summary>
        /// The first VisibleItemsCount buttons cycle through the theme backgrounds and the rest get
        /// DesignDisabledColor. Example: 4 backgrounds, 5 visible and 7 buttons give colours 0–3
        /// and 0, then two disabled.
        /// </summary>
        private void resetButtonsColor(bool isActive = false, bool isAddAction = false)
        {
            if (buttons == null)
            {
                return;
            }

            int backgroundsNumber = Theme.IconButtonBackgrounds.Count();

            int visibleButtonsNumber;

            if (BindingContext is TilesMenuViewModel vm)
            {
                visibleButtonsNumber = vm.VisibleItemsCount;
            }
            else
            {
                // Without a TilesMenuViewModel, every button counts as visible.
                visibleButtonsNumber = buttons.Count;
            }

            for (int i = 0; i < buttons.Count; i++)
            {
                buttons[i].BackgroundColor = (i < visibleButtonsNumber) ? Color.FromHex(Theme.IconButtonBackgrounds.ElementAt(i % backgroundsNumber)) : BaseViewModel.DesignDisabledColor;
            }

            int j = 0;

            // Overlays are coloured by the same rule, in the order they appear in children.
            foreach (var item in mainLayout.Children.Where((c) => c is DesignUpperLayout))
            {
                item.BackgroundColor = (j < visibleButtonsNumber) ? Color.FromHex(Theme.IconButtonBackgrounds.ElementAt(j % backgroundsNumber)) : BaseViewModel.DesignDisabledColor;
                j++;
            }
        }

        /// <summary>
        /// Starts a design drag. It is cancelled during scrollContent (IsScrolling) and for empty
        /// slots, which have no icon.
        /// </summary>
        private void designLayoutDragStarting(object sender, DragStartingEventArgs e)
        {
            if (IsScrolling)
            {
                e.Cancel = true;
                return;
            }

            var dragParentView = getDragParentView(sender);

            if (dragParentView != null)
            {
                Command cmd = dragParentView.BindingContext as Command;
                if (cmd != null)
                {
                    if (string.IsNullOrEmpty(cmd.MenuItemIcon))
                    {
                        e.Cancel = true;
                        return;
                    }
                    StartAnimationCooldown();
                    // The drag menu is not shown on UWP.
                    if (Device.RuntimePlatform != "UWP")
                    {
                        DesignShowMenu(dragParentView);
                    }
                    bool destinationIsDisabled = BindingContext is TilesMenuViewModel vm && vm.DesignDisabledItem(cmd);
                    DisplayDesignFloatButton(destinationIsDisabled, true);
                    // The payload key is read by the drag-over and drop handlers.
                    e.Data.Properties["dragSourceProperty"] = cmd;
                }
            }
        }

        /// <summary>
        /// Walks up from the recognizer's parent to the nearest DesignUpperLayout, or returns null.
        /// </summary>
        private DesignUpperLayout getDragParentView(object sender)
        {
            Element parent = (sender as GestureRecognizer)?.Parent;
            for (; parent != null && !(parent is DesignUpperLayout); parent = parent.Parent)
            {

            }
            return parent as DesignUpperLayout;
        }

        /// <summary>
        /// When the bound view model sends DesignModeActionMessage, shows or hides the ok/cancel
        /// bar, rebuilds the tiles, forces layout and recolours.
        /// </summary>
        protected override void addRemoveDesignModeChanges(bool add)
        {
            MessagingCenter.Unsubscribe<TilesMenuViewModel>(this, "DesignModeActionMessage");

            if (add)
            {
                MessagingCenter.Subscribe<TilesMenuViewModel>(this, "DesignModeActionMessage",
                    (sender) =>
                    {
                        try
                        {
                            if (sender == null || sender != BindingContext)
                            {
                                return;
                            }
                            addDesignViews();
                            designResetView(sender);
                            mainLayout.ForceLayout();
                            resetButtonsColor();
                        }
                        catch (Exception ex)
                        {
                            Logger.AddErrorToLog(ex);
                        }
                    });
            }
        }

        /// <summary>
        /// Passes an add request to the bound view model, if there is one.
        /// </summary>
        private void designAddCommand()
        {
            TilesMenuViewModel vm = BindingContext as TilesMenuViewModel;

            if (vm != null)
            {
                vm.DesignAddCommand();
            }
        }

        /// <summary>
        /// Design mode:
        /// initializes and creates binded views
        /// to this content page.
        /// </summary>
        protected override void addDesignViews()
        {
            // The bar is created once. Drop recognizers on it and on the toolbar drive the
            // auto-scroll; its visibility and commands bind to the context's design properties.
            if (okCnacelDesignButtons == null)
            {
                okCnacelDesignButtons = new OkCancelBar() { Mode = OkCancelMode.OkCancelSave, HorizontalOptions = LayoutOptions.FillAndExpand };
                addRemoveOkCancelEvents(true);
                addRemoveTollbarEvents(true);

                okCnacelDesignButtons.SetBinding(IsVisibleProperty, "DesignModeEnabled");
                okCnacelDesignButtons.OkButton.SetBinding(Button.CommandProperty, "DesignOkCommand");
                okCnacelDesignButtons.CancelButton.SetBinding(Button.CommandProperty, "DesignCancelCommand");
            }

            TilesMenuViewModel vm = BindingContext as TilesMenuViewModel;

            if (vm != null)
            {
                CustomLayout currentContent = Content as CustomLayout;
                if (currentContent != null)
                {
                    // Entering design mode puts the bar at the bottom of prevHeight and shrinks
                    // scroll by its height; leaving restores the height and removes the bar.
                    // Example: prevHeight 800 with a bar of 60 puts the bar at y 740. The Contains
                    // checks stop either step from running twice.
                    if (vm.DesignModeEnabled && !currentContent.Children.Contains(okCnacelDesignButtons))
                    {
                        okCnacelDesignButtons.WidthRequest = prevWidth;
                        CustomLayout.SetLayoutBounds(okCnacelDesignButtons, new Rectangle(0, prevHeight - okCnacelDesignButtons.HeightRequest, okCnacelDesignButtons.WidthRequest, okCnacelDesignButtons.HeightRequest));
                        var rect = CustomLayout.GetLayoutBounds(scroll);
                        rect.Height -= okCnacelDesignButtons.HeightRequest;
                        CustomLayout.SetLayoutBounds(scroll, rect);
                        currentContent.Children.Add(okCnacelDesignButtons);
                    }
                    else if (!vm.DesignModeEnabled && currentContent.Children.Contains(okCnacelDesignButtons))
                    {
                        var rect = CustomLayout.GetLayoutBounds(scroll);
                        rect.Height += okCnacelDesignButtons.HeightRequest;
                        CustomLayout.SetLayoutBounds(scroll, rect);
                        currentContent.Children.Remove(okCnacelDesignButtons);
                    }

                    if (!vm.DesignModeEnabled)
                    {
                        DesignRemoveDragMenu();
                    }
                }
            }
        }

        /// <summary>
        /// Adding attaches a drop recognizer whose DragOver scrolls down. Removing detaches the
        /// first DropGestureRecognizer found on the bar.
        /// </summary>
        private void addRemoveOkCancelEvents(bool add)
        {
            if (okCnacelDesignButtons == null)
            {
                return;
            }

            if (add)
            {
                DropGestureRecognizer dropGestureRecognizer = new DropGestureRecognizer()
                {
                    AllowDrop = true,
                };
                dropGestureRecognizer.DragOver += okCanceDragOver;

                additionalDrop.Add(dropGestureRecognizer);
                okCnacelDesignButtons.GestureRecognizers.Add(dropGestureRecognizer);
            }
            else
            {
                DropGestureRecognizer dragOverGestRec = okCnacelDesignButtons.GestureRecognizers.FirstOrDefault((g) => g is DropGestureRecognizer) as DropGestureRecognizer;
                if (dragOverGestRec != null)
                {
                    dragOverGestRec.DragOver -= okCanceDragOver;
                    okCnacelDesignButtons.GestureRecognizers.Remove(dragOverGestRec);
                }
            }
        }

        /// <summary>
        /// Same as for the ok/cancel bar, but DragOver over the toolbar scrolls up.
        /// </summary>
        private void addRemoveTollbarEvents(bool add)
        {
            if (toolbarView == null)
            {
                return;
            }

            if (add)
            {
                DropGestureRecognizer dropGestureRecognizer = new DropGestureRecognizer()
                {
                    AllowDrop = true,
                };
                dropGestureRecognizer.DragOver += toolbarDragOver;

                additionalDrop.Add(dropGestureRecognizer);
                toolbarView.GestureRecognizers.Add(dropGestureRecognizer);
            }
            else
            {
                DropGestureRecognizer dragOverGestRec = toolbarView.GestureRecognizers.FirstOrDefault((g) => g is DropGestureRecognizer) as DropGestureRecognizer;
                if (dragOverGestRec != null)
                {
                    dragOverGestRec.DragOver -= toolbarDragOver;
                    toolbarView.GestureRecognizers.Remove(dragOverGestRec);
                }
            }
        }

        private void okCanceDragOver(object sender, DragEventArgs e)
        {
            scrollContiniuously(sender, down: true);
        }

        private void toolbarDragOver(object sender, DragEventArgs e)
        {
            scrollContiniuously(sender, down: false);
        }

        /// <summary>
        /// Scrolls in steps of three first-button heights until it reaches an edge, the flags are
        /// cleared, or a newer loop starts. Example: a height of 100 from ScrollY 0 going down
        /// targets 300, 600 and so on.
        /// </summary>
        private void scrollContiniuously(object sender, bool down)
        {
            if (AnimationCooldown)
            {
                return;
            }

            double height = buttons.FirstOrDefault()?.HeightRequest * 3 ?? 0;
            // A loop already running in this direction makes repeated DragOver events a no-op.
            if (down ? scrollDown : scrollUp)
            {
                return;
            }
            int loopId = ++scrollLoopId;
            // Setting the opposite flag false ends a loop running the other way.
            scrollUp = !down;
            scrollDown = down;

            double nextY = scroll.ScrollY + (down ? height : -height);

            Task.Run(async () =>
            {
                while ((down ? scrollDown : scrollUp) && loopId == scrollLoopId)
                {
                    await Device.InvokeOnMainThreadAsync(async () =>
                    {
                        await scroll.ScrollToAsync(scroll.ScrollX, nextY, true);
                    });
                    // Stops once the target reaches the top or the content height.
                    if (!down && nextY <= 0)
                    {
                        disableDesignScroll();
                        break;
                    }
                    if (down && nextY >= scroll.ContentSize.Height)
                    {
                        disableDesignScroll();
                        break;
                    }

                    nextY += (down ? height : -height);
                }
            });
        }

        /// <summary>
        /// Clearing both flags ends any running auto-scroll loop at its next check.
        /// </summary>
        private void disableDesignScroll()
        {
            scrollUp = scrollDown = false;
        }

        /// <summary>
        /// Handles a drop on the floating delete/add button when its icon differs from
        /// designButtonIconPlus: a disabled item is re-added, and any other item is deleted.
        /// </summary>
        private void dropOnDeleteButton(object sender, DropEventArgs e)
        {
            e.Handled = true;

            if (!designButtonIconPlus.Equals(designPlusButton.IconName))
            {
                TilesMenuViewModel vm = BindingContext as TilesMenuViewModel;

                if (vm != null && e.Data.Properties.ContainsKey("dragSourceProperty"))
                {
                    // The source is cast to CommandLink; any other type passes on as null.
                    var dragSource = e.Data.Properties["dragSourceProperty"] as CommandLink;

                    if (vm.DesignDisabledItem(dragSource))
                    {
                        vm.DesignAddCommand(dragSource, true);
                    }
                    else
                    {
                        vm.DesignDeleteCommand(dragSource,true);
                    }
                }
            }
            resetButtonsColor();
            DisplayDesignFloatButton();
        }

        /// <summary>
        /// Clears the recorded tile destination while the drag is over the floating button.
        /// </summary>
        private void dragOverDeleteButton(object sender, DragEventArgs e)
        {
            if (e.Data.Properties.ContainsKey("dragDestinationProperty"))
            {
                e.Data.Properties["dragDestinationProperty"] = null;
            }

            if (!designButtonIconPlus.Equals(designPlusButton.IconName))
            {
                AnimateViewZoomInZoomOut(designPlusButton, 250);
            }
        }

        /// <summary>
        /// Opens the settings of the CommandLink bound to the tapped view.
        /// </summary>
        void doubleTappedEvent(object sender, EventArgs e)
        {
            var dragSource = (sender as BindableObject)?.BindingContext as CommandLink;
            if (dragSource != null && BindingContext is TilesMenuViewModel vm)
            {
                vm.OpenSettingsForDesignCommand(dragSource, true);
            }
        }
        internal override void ResetPageSize()
        {
            base.ResetPageSize();
            // Forces the next LayoutChildren to rebuild.
            prevWidth = prevHeight = 0;
        }
        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            // Skips the pass while rebuilding or when the int size is unchanged; for example,
            // widths 400.3 and 400.9 both count as 400.
            if (RebuildingPage || ((int)width == prevWidth && (int)height == prevHeight) || RebuildingPage)
            {
                return;
            }
            // True when a size was already laid out and the new width is positive; layout is then
            // forced again after the base pass.
            var updateZIonAgain = prevWidth > 0 && width > 0;

            prevHeight = (int)height;
            prevWidth = (int)width;
            // Both flags stay set during updateView and are cleared before the base layout.
            CustomLayout.DoNotUpdateLayout = true;
            RebuildingPage = true;

            updateView(width, height);

            // 3 when there are at most 3 items, 2 on a phone in landscape, otherwise 3; the value
            // goes to each button's TextLinesToHideIcon.
            var columns = (BindingContext as TilesMenuViewModel)?.Items?.Count <= 3 ? 3 :
                Device.Idiom == TargetIdiom.Phone && width > height ? 2 : 3;
            foreach (var btn in buttons)
            {
                btn.TextLinesToHideIcon = columns;
            }

            CustomLayout.DoNotUpdateLayout = false;
            RebuildingPage = false;
            base.LayoutChildren(x, y, width, height);
            if (updateZIonAgain)
            {
                mainLayout.ForceLayout();
            }
        }

        /// <summary>
        /// Jumps to the last child without animation, then animates back to the top. IsScrolling
        /// stays true meanwhile, so design drags are cancelled.
        /// </summary>
        private async Task scrollContent()
        {
            await Task.Delay(10);
            IsScrolling = true;
            await scroll.ScrollToAsync(mainLayout.Children.Last(), ScrollToPosition.End, false);
            await scroll.ScrollToAsync(0, 0, true);
            IsScrolling = false;
        }

        /// <summary>
        /// Subtracts columns+1 gaps of 2. Example: width 360 with 2 columns gives (360-6)/2 = 177,
        /// so columns start at x 2 and 181.
        /// </summary>
        private double calculateButtonWidth(double width, int columnsNumber)
        {
            if (columnsNumber < 1)
            {
                columnsNumber = 1;
            }

            return (width - 2 * (columnsNumber + 1)) / columnsNumber;
        }

        /// <summary>
        /// Divides by at most 3 rows. Example: height 600 with 4 rows gives (600-6)/3 = 198 per
        /// row, and extra rows scroll.
        /// </summary>
        private double calculateButtonHeight(double height, int rowsNumber)
        {
            if (rowsNumber < 1)
            {
                rowsNumber = 1;
            }

            const int maxRowsWithFixedRatio = 3;

            int rowsToCountWith = rowsNumber > maxRowsWithFixedRatio ? maxRowsWithFixedRatio : rowsNumber;

            return (height - 2 * rowsToCountWith) / rowsToCountWith;
        }

        /// <summary>
        /// Sets each button's background index, icon and font sizes, badge height, padding and grid
        /// bounds. It then keeps only buttons, plus design overlays while in design mode.
        /// </summary>
        private void setChildrenInMainLayout(double width, double height, int columnsNumber)
        {
            int backgroundsNumber = Theme.IconButtonBackgrounds.Count();
            int childCount = buttons.Count;
            for (int i = 0; i < childCount; i++)
            {
                buttons[i].BackgroundIndex = i % backgroundsNumber;
                var child = buttons[i];

                if (child is IconButton iconBtn)
                {
                    // Text height is a tenth of the larger side times FontRatio, and font size is
                    // 80% of it with fewer than 6 buttons. The icon is a quarter of the larger
                    // side, less half the font size on wide tiles.
                    double textHeight = Math.Max(width, height) / 10 * ToolbarView.FontRatio;
                    double fontSize = childCount < 6 ? 0.8 * textHeight : textHeight;
                    int reqIconSize = (int)(Math.Max(width, height) / 4);

                    if (width > height)
                    {
                        reqIconSize -= (int)fontSize / 2;
                    }

                    // Badge height starts at a quarter of the smaller side. It is 0.8 of that with
                    // fewer than 6 buttons, and 0.64 in landscape with 2 or 3 buttons, where the
                    // icon also grows 1.6 times; with exactly 6 the icon grows 1.3 times.
                    var newRecordsTextHeight = Math.Min(width, height) / 4;
                    if (childCount < 6)
                    {
                        newRecordsTextHeight = (int)(newRecordsTextHeight * 0.8);
                        if (!DependencyService.Get<ISystemMethods>().OrientationPortrait && (childCount == 2 || childCount == 3))
                        {
                            reqIconSize = (int)(reqIconSize * 1.6);
                            newRecordsTextHeight = (int)(newRecordsTextHeight * 0.8);
                        }
                    }
                    else if (childCount == 6)
                    {
                        reqIconSize = (int)(reqIconSize * 1.3);
                        newRecordsTextHeight = (int)(newRecordsTextHeight * 0.8);
                    }

                    child.NewRecordsTextHeight = newRecordsTextHeight > 0 ? newRecordsTextHeight : 0;

                    // On UWP, wide tiles cap icon and font size at a quarter of the tile height.
                    if (Device.RuntimePlatform == "UWP" && width > height)
                    {
                        if (reqIconSize > height / 4)
                        {
                            reqIconSize = (int)(height / 4);
                        }
                        if (fontSize > height / 4)
                        {
                            fontSize = height / 4;
                        }
                    }

                    if (iconBtn.IconSize != reqIconSize)
                    {
                        iconBtn.IconSize = reqIconSize;
                    }
                    if (iconBtn.FontSize != fontSize)
                    {
                        iconBtn.FontSize = fontSize;
                    }
                }

                if (child.WidthRequest != width)
                {
                    child.WidthRequest = width;
                }

                // On Android in portrait, the top padding is the icon size if that is at most a
                // third of the height, otherwise a sixth of the height; landscape uses
                // PaddingFromTop with side spacing.
                if (Device.RuntimePlatform == "Android")
                {
                    if (DependencyService.Get<ISystemMethods>().OrientationPortrait)
                    {
                        var topPad = child.IconSize <= height / 3 ? child.IconSize : height / 6;
                        child.Padding = new Thickness(0, topPad, 0, 0);
                    }
                    else
                    {
                        child.Padding = new Thickness(viewSpacing, child.PaddingFromTop, viewSpacing, 0);
                    }
                }

                if (child.HeightRequest != height)
                {
                    child.HeightRequest = height;
                }

                // RTL swaps only the first and last columns. Example: i 4 with 2 columns is row 2,
                // column 0, which becomes column 1.
                int row = i / columnsNumber;
                int column = i % columnsNumber;
                if (Translate.RTL)
                {
                    column = column == 0 ? columnsNumber - 1 : column == (columnsNumber - 1) ? 0 : column;
                }

                // x = column*(width+2)+2 and y = row*(height+2).
                CustomLayout.SetLayoutBounds(child, new Rectangle(column * (child.WidthRequest + viewSpacing) + viewSpacing, row * (child.HeightRequest + viewSpacing), child.WidthRequest, child.HeightRequest));
            }

            // Iterates over a copied list, so children can be removed inside the loop.
            foreach (var child in mainLayout.Children.Except(buttons).ToList())
            {
                if (child is DesignUpperLayout == false || isDesignMode == false)
                {
                    mainLayout.Children.Remove(child);
                }
            }

            // Buttons not yet in mainLayout are appended.
            foreach (var btn in buttons)
            {
                if (mainLayout.Children.Contains(btn) == false)
                {
                    mainLayout.Children.Add(btn);
                }
            }
        }

        public override void DisposeResources()
        {
            // The default false argument removes the subscriptions and detaches the recognizers.
            addRemoveEvent();
            base.DisposeResources();
        }

        #endregion // Methods
    }
}
