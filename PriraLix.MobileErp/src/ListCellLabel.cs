/*
 * Provides a list-cell label that, in design mode, lets ListField items be rearranged by drag and
 * drop between cell lines and a scroll of hidden labels. AddRemoveGestures attaches or detaches a
 * drag and a drop recognizer. dragStarting checks design mode and swipe state, then stores the
 * field in the drag data under "dragSourceProperty". dragOver records the target either in the
 * view model's CurrentDropTarget or under "dragDestinationProperty". drop reads both entries and
 * defers labelDropHandle, which updates the hidden-label scroll and calls DesignExchangeItems. A
 * static dragDestination is shared by every instance and is cleared by ResetDragDestination.
 */
using System;
using PriraLix.MobileErp.Models;
using Xamarin.Forms;

namespace PriraLix.MobileErp
{
    public class ListCellLabel : Label
    {
        /// <summary>
        /// The setter skips writing an equal non-null value, while null is always written; bindings
        /// set the BindableProperty directly and bypass this check.
        /// </summary>
        public static BindableProperty CustomFormattedTextStringProperty = BindableProperty.Create("CustomFormattedTextString", typeof(string), typeof(ListCellLabel), null, BindingMode.OneWay);
        public string CustomFormattedTextString
        {
            get { return (string)GetValue(CustomFormattedTextStringProperty); }
            set
            {
                if (value == null || !value.Equals(CustomFormattedTextString))
                {
                    SetValue(CustomFormattedTextStringProperty, value);
                }
            }
        }
        public static BindableProperty CustomFormattedTextProperty = BindableProperty.Create("CustomFormattedText", typeof(FormattedString), typeof(ListCellLabel), null, BindingMode.OneWay);
        public FormattedString CustomFormattedText
        {
            get { return (FormattedString)GetValue(CustomFormattedTextProperty); }
            set
            {
                if (value == null || !value.Equals(CustomFormattedTextProperty))
                {
                    SetValue(CustomFormattedTextProperty, value);
                }
            }
        }
        public static BindableProperty FactorProperty = BindableProperty.Create("Factor", typeof(double), typeof(ListCellLabel), (double)1, BindingMode.OneWay);
        public double Factor
        {
            get { return (double)GetValue(FactorProperty); }
            set
            {
                SetValue(FactorProperty, value);
            }
        }
        public static BindableProperty ForceFormattedUpdateProperty = BindableProperty.Create("ForceFormattedUpdate", typeof(bool), typeof(ListCellLabel), false, BindingMode.OneWay);
        public bool ForceFormattedUpdate
        {
            get { return (bool)GetValue(ForceFormattedUpdateProperty); }
            set
            {
                SetValue(ForceFormattedUpdateProperty, value);
            }
        }

        public bool IsBold { get; set; }

        public double Padding { get; internal set; }

        public ListCellLabel()
        {
            // An empty theme font family becomes null, leaving the platform default font.
            FontFamily = !string.IsNullOrEmpty(Theme.DefaultFontFamily) ? Theme.DefaultFontFamily : null;
            VerticalTextAlignment = TextAlignment.Center;
            LineBreakMode= LineBreakMode.WordWrap;
            // Android always aligns text to the start and returns early; other platforms align to
            // the end when Translate.RTL is set.
            if (Device.RuntimePlatform == "Android")
            {
                HorizontalTextAlignment=TextAlignment.Start;
                return;
            }
            HorizontalTextAlignment = Translate.RTL ? TextAlignment.End : TextAlignment.Start;
        }

        private DragGestureRecognizer dragGesture;
        private DropGestureRecognizer dropGesture;

        /// <summary>
        /// Static, so a single value is shared across all labels; when set, drop prefers it over
        /// the drag data's destination entry.
        /// </summary>
        private static ListField dragDestination = null;
        /// <summary>
        /// This is a cache for the mainList lookup and is filled on first use.
        /// </summary>
        private RecordListView _mainList = null;
        public void OpenLabelSettings()
        {
            // Settings open only when the label sits directly in a ListCellLayout whose cell
            // resolves a list bound to a RecordListViewModel with design mode on.
            var vm = (Parent as ListCellLayout)?.Cell?.mainList?.BindingContext as RecordListViewModel;
            if (vm != null && vm.DesignModeEnabled)
            {
                vm.OpenFieldSettings(BindingContext as ListField);
            }
        }

        /// <summary>
        /// Removing nulls both fields, so a later add creates fresh recognizers; adding when both
        /// already exist returns at once, so handlers are not subscribed twice.
        /// </summary>
        public void AddRemoveGestures(bool add)
        {
            if (!add)
            {
                if (dragGesture != null)
                {
                    dragGesture.DragStarting -= dragStarting;
                    GestureRecognizers.Remove(dragGesture);
                    dragGesture = null;
                }
                if (dropGesture != null)
                {
                    dropGesture.Drop -= drop;
                    dropGesture.DragOver -= dragOver;
                    GestureRecognizers.Remove(dropGesture);
                    dropGesture = null;
                }
            }
            else
            {
                if(dragGesture!=null && dropGesture!=null)
                    return;
                dragGesture ??= new DragGestureRecognizer { CanDrag = true };
                dragGesture.DragStarting += dragStarting;
                dropGesture ??= new DropGestureRecognizer { AllowDrop = true };
                dropGesture.Drop += drop;
                dropGesture.DragOver += dragOver;
                GestureRecognizers.Add(dragGesture);
                GestureRecognizers.Add(dropGesture);
            }
        }

        private void doubleTapTapped(object sender, EventArgs e)
        {
            OpenLabelSettings();
        }

        /// <summary>
        /// A label in a ListCellLayout resets only its own cell's boxes; otherwise the reset is
        /// delegated to the enclosing RecordListView, if one is found.
        /// </summary>
        private void resetDesignBoxColors()
        {
            var cell = (Parent as ListCellLayout);
            if (cell != null)
            {
                cell.Cell?.ResetDesignBoxColors();
                return;
            }
            mainList?.ResetDesignBoxColors();
        }

        /// <summary>
        /// Walks up the parents to the first RecordListView and caches it; a null result is not
        /// cached, so the walk repeats on the next call.
        /// </summary>
        private RecordListView mainList
        {
            get
            {
                if (_mainList == null)
                {
                    var parent = Parent;
                    while (parent != null && !(parent is RecordListView))
                    {
                        parent = parent?.Parent;
                    }
                    _mainList = parent as RecordListView;
                }
                return _mainList;
            }
        }

        private void dragOver(object sender, DragEventArgs e)
        {
            // During the animation cooldown, drag-over is ignored completely, including the menu
            // removal and color reset.
            if (ContentPage.AnimationCooldown)
                return;
            ContentPage.DesignRemoveDragMenu();
            var field = getGestureField(sender);
            resetDesignBoxColors();
            if (field != null)
            {
                // When the dragged image's parent is bound to a ListField, the target is handed to
                // the view model's CurrentDropTarget, and nothing is written to the drag data.
                if (e.Data?.Image?.Parent?.BindingContext is ListField )
                {
                    // The view model comes from the cell's main list for labels inside a cell, and
                    // otherwise from the binding context of a CustomLayout parent.
                    var vm = (Parent as ListCellLayout)?.Cell?.mainList?.BindingContext as RecordListViewModel ?? (Parent as CustomLayout)?.BindingContext as RecordListViewModel;
                    if (vm != null)
                    {
                        vm.CurrentDropTarget = field;
                    }
                    return;
                }
                var dragSource = e.Data != null && e.Data.Properties.ContainsKey("dragSourceProperty") ? e.Data.Properties["dragSourceProperty"] : null;
                // Sources that are CommandLink items, and drags without a source entry, leave the
                // destination unchanged.
                if ((dragSource is CommandLink) || dragSource == null)
                    return;
                if (e.Data == null)
                    dragDestination = field;
                else
                {
                    // The static destination is cleared so that drop reads the field stored in the
                    // drag data instead.
                    dragDestination = null;
                    e.Data.Properties["dragDestinationProperty"] = field;
                }
                // Only visible fields that are not EmptyLabel get the zoom feedback.
                if (field.ToShow && field.Type!=ColType.EmptyLabel && e.Data != null)
                    ContentPage.AnimateViewZoomInZoomOut((getGestureElement(sender) as View), 250);
            }
            
        }

        private void drop(object sender, DropEventArgs e)
        {
            // The drop is marked handled first, so it is consumed even when it is then ignored.
            e.Handled = true;

            resetDesignBoxColors();

            // A drop proceeds only when a source entry exists and a destination is available,
            // either from the drag data or from the static field.
            if (!e.Data.Properties.ContainsKey("dragSourceProperty") ||
                (!e.Data.Properties.ContainsKey("dragDestinationProperty") && dragDestination == null))
                return;
            var source = e.Data.Properties["dragSourceProperty"];
            var destination = dragDestination != null ? dragDestination : e.Data.Properties["dragDestinationProperty"];

            if (source == null || destination == null)
                return;

            // The exchange itself runs later through BaseViewModel.RunAfterDelay, with the
            // resolved source and destination passed along.
            BaseViewModel.RunAfterDelay(labelDropHandle, source, destination);
        }

        /// <summary>
        /// Two layouts are handled: a label inside a list cell, or a label inside a CustomLayout
        /// within a DesignLabelsScroll. Source and destination are compared by reference, so
        /// dropping an item on itself does nothing.
        /// </summary>
        private void labelDropHandle(object source, object destination)
        {
            //label exchange in main list
            var cell = (Parent as ListCellLayout)?.Cell;
            if (cell != null)
            {
                var parentType = cell.mainList;
                if (parentType != null && source != destination)
                {
                    var sourceLabel = source as ListField;
                    // A hidden field dragged into a line leaves the hidden scroll, and a hidden
                    // destination takes its place there. For example, dropping hidden A on visible
                    // B removes A from the scroll, adds nothing, then exchanges A and B.
                    if(sourceLabel != null && !sourceLabel.ToShow)
                        cell.DesignRemoveLabelScrollItem(source);
                    var destLabel = destination as ListField;
                    if(destLabel != null && !destLabel.ToShow)
                        cell.DesignAddLabelScrollItem(destination);
                    ContentPage.DesignRemoveDragMenu();
                    parentType.DisplayDesignFloatButton(false);
                    (parentType.BindingContext as RecordListViewModel)?.DesignExchangeItems(source, destination);
                    return;
                }
            }
            //label add from parent list to label list
            var parent = (Parent as CustomLayout)?.Parent as DesignLabelsScroll;
            if (parent != null)
            {
                var parentType = mainList;
                if (parentType != null && source != destination)
                {
                    var sourceLabel = source as ListField;
                    // Here only a visible source dropped on a hidden label is acted on: the source
                    // joins the hidden scroll and the two are exchanged, and any other combination
                    // is ignored.
                    if (sourceLabel != null && sourceLabel.ToShow)
                    {
                        var destLabel = destination as ListField;
                        if (destLabel != null && !destLabel.ToShow)
                        {
                            parent.AddLabelScrollItem(sourceLabel);
                            ContentPage.DesignRemoveDragMenu();
                            parentType.DisplayDesignFloatButton(false);
                            (parentType.BindingContext as RecordListViewModel)?.DesignExchangeItems(source, destination);
                        }
                    }
                }
            }
        }

        public static void ResetDragDestination()
        {
            dragDestination = null;
        }

        private void dragStarting(object sender, DragStartingEventArgs e)
        {
            ContentPage.StartAnimationCooldown();
            var cell = (Parent as ListCellLayout)?.Cell;
            // For a label in the hidden scroll, the list is found three parents above the
            // ScrollView that holds its CustomLayout.
            var parentList = cell?.mainList ?? (((Parent as CustomLayout)?.Parent as ScrollView)?.Parent?.Parent?.Parent as RecordListView);
            
            // A swipe counts as in progress if either the shared ListCell.ParentList reports one
            // or this label's own cell does.
            var swiped = (ListCell.ParentList?.Swiped ?? false) || (cell?.SwipeInProgress ?? false);
            // When no RecordListViewModel is found, the drag is neither cancelled nor given a
            // source entry.
            if (parentList?.BindingContext is RecordListViewModel vm)
            {
                if ((ContentPage.IsScrolling || !vm.DesignModeEnabled) || swiped)
                {
                    e.Cancel = true;
                    return;
                }
                // The design menu is not shown on UWP.
                if (Device.RuntimePlatform != "UWP" && !swiped)
                {
                    ContentPage.DesignShowMenu(getGestureElement(sender) as View);
                }
                var field = getGestureField(sender);
                if (field != null)
                {
                    // The float button is shown with an argument of true for hidden fields and
                    // false for visible ones.
                    parentList?.DisplayDesignFloatButton(!field.ToShow, true);
                    e.Data.Properties["dragSourceProperty"] = field;
                }
            }
        }

        private ListField getGestureField(object sender)
        {
            return (getGestureElement(sender) as BindableObject)?.BindingContext as ListField;
        }

        /// <summary>
        /// Returns the element that the sending recognizer is attached to, or null when the sender
        /// is neither a drag nor a drop recognizer.
        /// </summary>
        private Element getGestureElement(object sender)
        {
            var dragGestureRecognizer = sender as DragGestureRecognizer;
            if (dragGestureRecognizer == null)
            {
                var dropGestureRecognizer = sender as DropGestureRecognizer;
                if (dropGestureRecognizer == null)
                    return null;
                return dropGestureRecognizer.Parent;
            }
            return dragGestureRecognizer.Parent;
        }

        /// <summary>
        /// A cell view model with design mode on gives true; otherwise a CustomLayout parent's view
        /// model decides, and any other parent gives false.
        /// </summary>
        public bool IsDesignMode
        {
            get
            {
                var parent = Parent as ListCellLayout;
                if (parent != null)
                {
                    var viewModel = parent.Cell.getBindingContext;
                    if (viewModel != null && viewModel.DesignModeEnabled)
                        return true;
                }
                var containerParent = Parent as CustomLayout;
                if (containerParent != null)
                {
                    var viewModel = containerParent.BindingContext as RecordListViewModel;
                    if (viewModel != null)
                        return viewModel.DesignModeEnabled;
                }
                return false;
            }
        }

        internal double DesignCalculatedWidth { get; set; }
        internal bool AloneInLine { get; set; }

        /// <summary>
        /// When both constraints are positive, the label requests exactly the available space
        /// regardless of its text; for example, 120 × 40 gives 120 × 40. Otherwise it uses the
        /// normal Label measurement.
        /// </summary>
        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            if (widthConstraint > 0 && heightConstraint>0)
                return new SizeRequest(new Size(widthConstraint, heightConstraint));
            return base.OnMeasure(widthConstraint, heightConstraint);
        }
    }
}
