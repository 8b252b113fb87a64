/*
 * Adds a design-mode editing layer to a list cell's swipe buttons and icons. When design mode is
 * on and the cell is swiped, designAddSwipeViews does two things. It puts a commands scroll into
 * the parent list's layout, and it covers each swipe button with a screenshot overlay that carries
 * drag and drop recognizers. Dragging one overlay onto another stores the source Command in the
 * drag data and marks the hovered target as the destination. On drop, both are handed to the view
 * model's DesignExchangeCommands. The page's shared animation cooldown, started by
 * swipeDragStarting, makes the drag-over and drop handlers ignore events while it runs; teardown
 * methods unsubscribe handlers and remove overlays, box views and scrolls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using System.Globalization;
using PriraLix.MobileErp.Models;

namespace PriraLix.MobileErp
{
    public partial class ListCell : ViewCell, IResizableCell
    {  
        /// <summary>
        /// Zooms an icon only when the dragged item is a ListField of type MenuButton. Any open
        /// drag menu is removed first, and nothing happens while the page's animation cooldown is
        /// active.
        /// </summary>
        void iconDropEventDragOver(object sender, DragEventArgs e)
        {
            if (ContentPage.AnimationCooldown)
                return;
            ContentPage.DesignRemoveDragMenu();

            // The drop recognizer's parent must be an Image and the drag data must carry a source
            // under the shared "dragSourceProperty" key.
            if (((DropGestureRecognizer)sender)?.Parent is Image iconImg && e?.Data?.Properties?.ContainsKey("dragSourceProperty") == true)
            {
                if (e.Data.Properties["dragSourceProperty"] is ListField dragSource && dragSource.Type == ColType.MenuButton)
                {
                    ContentPage.AnimateViewZoomInZoomOut(iconImg);
                }
            }
        }

        /// <summary>
        /// Unsubscribes the icon handlers from the first drag recognizer and the first drop
        /// recognizer on the image, and drops them from the additionalDrag and additionalDrop
        /// tracking lists. The recognizers themselves stay attached to the image.
        /// </summary>
        void disposeIconGesture(Image img)
        {
            if (img == null)
                return;
            var dragIcon = (img.GestureRecognizers?.FirstOrDefault(g => g is DragGestureRecognizer)) as DragGestureRecognizer;
            if (dragIcon != null)
            {
                dragIcon.DragStarting -= iconDragStarting;
                dragIcon.DropCompleted -= iconDragEventDropped;
                if (additionalDrag != null && additionalDrag.Contains(dragIcon))
                    additionalDrag.Remove(dragIcon);
            }
            var dropIcon = (img.GestureRecognizers?.FirstOrDefault(g => g is DropGestureRecognizer)) as DropGestureRecognizer;
            if (dropIcon != null)
            {
                dropIcon.Drop -= designIconDrop;
                dropIcon.DragOver -= iconDropEventDragOver;
                if (additionalDrop != null && additionalDrop.Contains(dropIcon))
                    additionalDrop.Remove(dropIcon);
            }
        }

        /// <summary>
        /// Bulk form of disposeIconGesture: unsubscribes every tracked recognizer and then empties
        /// both lists, so a second call finds nothing to do.
        /// </summary>
        void disposeIconsGestures()
        {
            if (additionalDrag != null)
            {
                foreach (DragGestureRecognizer dragIcon in additionalDrag)
                {
                    dragIcon.DragStarting -= iconDragStarting;
                    dragIcon.DropCompleted -= iconDragEventDropped;
                }
                additionalDrag.Clear();
            }
            if (additionalDrop != null)
            {
                foreach (DropGestureRecognizer dropIcon in additionalDrop)
                {
                    dropIcon.Drop -= designIconDrop;
                    dropIcon.DragOver -= iconDropEventDragOver;
                }
                additionalDrop.Clear();
            }
        }

        /// <summary>
        /// A missing binding context counts as commands not disabled.
        /// </summary>
        bool disbableDesign
        {
            get
            {
                return ( getBindingContext?.DisableDesignCommands ?? false)
                ;
            }
        }

        /// <summary>
        /// Read by designAddSwipeButtons and designUpdateScrollViews; a missing binding context
        /// counts as design mode off.
        /// </summary>
        public bool DesignModeEnabled
        {
            get
            {
                return (getBindingContext?.DesignModeEnabled ?? false);
            }
        }

        /// <summary>
        /// The commands scroll is placed or removed first, then the overlays are built for the
        /// current swipe side.
        /// </summary>
        async Task designAddSwipeViews()
        {
            addDesignCommandsScroll();
            await designAddSwipeButtons();
        }

        async Task designAddSwipeButtons()
        {
            // Picks the active side's stack: left for LeftSwipe, otherwise right. It is null only
            // when there is no swipe state and no swipe in progress, which ends the method.
            ItemStack swipeItems = SwipeState == SwipeState.None && !SwipeInProgress ? null : (SwipeState == SwipeState.LeftSwipe ? leftSwipeStack : rightSwipeStack);
            CustomLayout mainLayout = View as CustomLayout;
            if (swipeItems == null)
                return;

            if (!DesignModeEnabled)
            {
                return;
            }

            ContentPage.DesignRemoveDragMenu();
            // Existing overlays are counted so that only buttons past that index get new ones.
            // With 3 buttons and 1 overlay, indices 1 and 2 are added; equal counts return at
            // once.
            var curSwipeChildrenCount = mainLayout.Children.Count(ch => ch is DesignSwipeUpperLayout);

            if (swipeItems.Children.Count == curSwipeChildrenCount)
                return;

            // Button bounds are relative to the swipe stack, so the stack's X is added to place
            // each overlay over its button in mainLayout. For example, a stack at X 200 and a
            // button at X 60 give an overlay at X 260.
            double startX = CustomLayout.GetLayoutBounds(swipeItems).X;
            for (int i = curSwipeChildrenCount; i < swipeItems.Children.Count; i++)
            {
                View item = swipeItems.Children[i];
                Rectangle rect = CustomLayout.GetLayoutBounds(item);

                DesignSwipeUpperLayout designLayout = new DesignSwipeUpperLayout { WidthRequest = rect.Width, HeightRequest = rect.Height };

                Image img = new Image();
                img.WidthRequest = rect.Width;
                img.HeightRequest = rect.Height;
                // The screenshot makes the overlay look like the button beneath it. If no bytes
                // come back, the image stays empty but the overlay is still added and draggable.
                byte[] bytes = await DependencyService.Get<ISystemMethods>().TakeScreenShot(item);
                if (bytes != null)
                {
                    ImageSource source = ImageSource.FromStream(() => new MemoryStream(bytes));
                    img.Source = source;
                    CustomLayout.SetLayoutBounds(img, new Rectangle(0, 0, rect.Width, rect.Height));
                }
                designLayout.Children.Add(img);

                DragGestureRecognizer dragGest = new DragGestureRecognizer()
                {
                    CanDrag = true,
                };
                // These three handlers are the ones designDisposeSwipeLayout unsubscribes, so any
                // handler added here must also be removed there.
                dragGest.DragStarting += swipeDragStarting;
                designLayout.GestureRecognizers.Add(dragGest);


                DropGestureRecognizer dropgest = new DropGestureRecognizer()
                {
                    AllowDrop = true
                };
                dropgest.DragOver += swipeDragOver;
                dropgest.Drop += swipeDrop;
                designLayout.GestureRecognizers.Add(dropgest);

                CustomLayout.SetLayoutBounds(designLayout, new Rectangle(startX + rect.X, rect.Y, rect.Width, rect.Height));
                // The drag handlers read the Command from the overlay's BindingContext, so it must
                // match the underlying button's.
                designLayout.BindingContext = item.BindingContext;
                mainLayout.Children.Add(designLayout);
            }

            // New overlays were appended on top, so box views are raised again to stay above them.
            raiseDesignInserBoxToFront(mainLayout);

        }

        /// <summary>
        /// Each DesignSwipeBoxView is raised in its current order, so their order among themselves
        /// is kept.
        /// </summary>
        void raiseDesignInserBoxToFront(CustomLayout mainLayout)
        {
            if (mainLayout == null)
                return;
            List<View> boxChildren = mainLayout.Children.Where(c => c is DesignSwipeBoxView)?.ToList();
            if (boxChildren != null)
            {
                foreach (View child in boxChildren)
                    mainLayout.RaiseChild(child);
            }
        }

        /// <summary>
        /// Removes the swipe overlays without unsubscribing their handlers;
        /// designRemoveSwipeLayouts does both.
        /// </summary>
        void removeSwipeDesignLayouts()
        {
            if (!(View is CustomLayout mainLayout))
                return;
            // The ToList snapshot lets children be removed without enumerating the collection
            // being changed.
            foreach (DesignUpperLayout child in mainLayout.Children.Where(ch => ch is DesignSwipeUpperLayout).Cast<DesignUpperLayout>().ToList())
            {
                mainLayout.Children.Remove(child);
            }
        }

        private void addDesignCommandsScroll()
        {
            if ((mainList?.ChildView as CustomLayout) is CustomLayout customLayout)
            {
                if (mainList.BindingContext is RecordListViewModel vm)
                {
                    // While designing and swiped, the labels scroll gives way to the commands
                    // scroll. The commands scroll's content is refreshed only when it is newly
                    // added.
                    if (vm.DesignModeEnabled && (SwipeState != SwipeState.None || SwipeInProgress))
                    {
                        if (customLayout.Children.Contains(designLabelsScroll))
                            customLayout.Children.Remove(designLabelsScroll);
                        if (!customLayout.Children.Contains(designCommandsScroll))
                        {
                            customLayout.Children.Add(designCommandsScroll);
                            designCommandsScroll.UpdateCommandsScrollContent(CellWidth, leftPadding, borderWidth);
                        }

                    }
                    else if (!vm.DesignModeEnabled || SwipeState == SwipeState.None)
                    {
                        // The labels scroll is removed and disposed only while design mode is
                        // still on. The commands scroll is detached in both cases.
                        if (vm.DesignModeEnabled && customLayout.Children.Contains(designLabelsScroll))
                        {
                            customLayout.Children.Remove(designLabelsScroll);
                            designLabelsScroll.Dispose();
                        }
                        if (customLayout.Children.Contains(designCommandsScroll))
                            designCommandsScroll.RemoveFromParent(customLayout);
                    }
                }
            }
        }

        /// <summary>
        /// Full teardown of the swipe design layer: overlays and box views are unsubscribed or
        /// disposed, then removed, and the commands scroll is detached from the list layout.
        /// </summary>
        private void designRemoveSwipeLayouts()
        {
            List<View> list = ((View as CustomLayout)?.Children?.Where(ch => ch is DesignSwipeUpperLayout || ch is DesignSwipeBoxView)?.ToList());
            if (list != null)
            {
                foreach (View item in list)
                {
                    designDisposeSwipeLayout(item);
                    (View as CustomLayout).Children.Remove(item);
                }
            }
            if (designCommandsScroll != null && mainList?.ChildView is CustomLayout customLayout)
            {
                if (customLayout.Children.Contains(designCommandsScroll))
                    designCommandsScroll.RemoveFromParent(customLayout);
            }
        }

        /// <summary>
        /// Overlays lose the handlers attached in designAddSwipeButtons, so a removed overlay no
        /// longer calls back into this cell. Box views are disposed instead.
        /// </summary>
        private void designDisposeSwipeLayout(View item)
        {
            if (item is DesignSwipeUpperLayout branchLayout && branchLayout.GestureRecognizers != null)
            {
                if (branchLayout.GestureRecognizers.FirstOrDefault(c => c is DropGestureRecognizer) is DropGestureRecognizer drop)
                {
                    drop.DragOver -= swipeDragOver;
                    drop.Drop -= swipeDrop;
                }
                if (branchLayout.GestureRecognizers.FirstOrDefault(c => c is DragGestureRecognizer) is DragGestureRecognizer drag)
                    drag.DragStarting -= swipeDragStarting;
            }
            else if (item is DesignSwipeBoxView box)
            {
                box.Dispose();
            }
        }

        /// <summary>
        /// The destination is the drop target's binding context, falling back to the value
        /// swipeDragOver stored. Both are cast to Command, so a non-Command value is passed as
        /// null.
        /// </summary>
        void swipeDrop(object sender, DropEventArgs e)
        {
            if (ContentPage.AnimationCooldown)
                return;
            object source = e.Data?.Properties?.ContainsKey("dragSourceProperty") == true ? e.Data.Properties["dragSourceProperty"] : null;
            object destination = ((DropGestureRecognizer)sender)?.Parent?.BindingContext ?? (e.Data?.Properties?.ContainsKey("dragDestinationProperty") == true ? e.Data.Properties["dragDestinationProperty"] : null);

            // An exchange is requested only when source and destination both exist, differ and a
            // binding context is present.
            if (source != null && destination!= null && source!= destination && getBindingContext != null)
                BaseViewModel.RunAfterDelay(getBindingContext.DesignExchangeCommands, source as Command, destination as Command);
        }

        /// <summary>
        /// Each drag-over resets box colors and the drag menu. A target that holds a Command
        /// different from the source is zoomed and recorded under "dragDestinationProperty" for
        /// swipeDrop.
        /// </summary>
        void swipeDragOver(object sender, DragEventArgs e)
        {
            if (ContentPage.AnimationCooldown)
                return;

            Command destination = ((DropGestureRecognizer)sender)?.Parent?.BindingContext as Command;
            object source = e.Data?.Properties?.ContainsKey("dragSourceProperty") == true ? e.Data.Properties["dragSourceProperty"] : null;
            ResetDesignBoxColors();
            ContentPage.DesignRemoveDragMenu();
            if (destination != null && source != null && destination != source)
            {
                if (((DropGestureRecognizer)sender)?.Parent is DesignSwipeUpperLayout swipeLayout)
                    ContentPage.AnimateViewZoomInZoomOut(swipeLayout);
                e.Data.Properties["dragDestinationProperty"] = destination;
            }
        }

        /// <summary>
        /// Starting a drag starts the cooldown that the drag-over and drop handlers check, and
        /// opens the design menu for the dragged overlay.
        /// </summary>
        void swipeDragStarting(object sender, DragStartingEventArgs e)
        {
            ContentPage.StartAnimationCooldown();
            Command source = ((DragGestureRecognizer)sender)?.Parent?.BindingContext as Command;

            ContentPage.DesignShowMenu(((DragGestureRecognizer)sender)?.Parent as DesignSwipeUpperLayout);

            // A non-Command binding context stores no source, so drag-over and drop then ignore
            // this drag.
            if (source != null)
                e.Data.Properties["dragSourceProperty"] = source;
        }

        /// <summary>
        /// Clears the swipe design layer, then adds the labels scroll to the list layout once, only
        /// in design mode.
        /// </summary>
        void designUpdateScrollViews()
        {
            designRemoveSwipeLayouts();
            if (mainList?.ChildView is CustomLayout customLayout && DesignModeEnabled && !customLayout.Children.Contains(designLabelsScroll))
            {
                updateLabelsWidth = true;

                // The labels are filled only when the cell shows a ListRecord; otherwise the
                // scroll is still added with its previous content.
                if (BindingContext is ListRecord record)
                {
                    designLabelsScroll.UpdateBindingContext(getBindingContext);
                    designLabelsScroll.AddContentLabels(record, getRecordFields(record, false, true).Count, true);
                }
                customLayout.Children.Add(designLabelsScroll);
            }
        }

        /// <summary>
        /// Looks only in the stack matching the command's link type. The stack's BindingContext
        /// must be a List&lt;object&gt;, or the result is false.
        /// </summary>
        internal bool ExistingSwipeCommand(CommandLink cmd)
        {
            if (cmd == null)
                return false;
            if (cmd.LinkType.IsLeftSwipe())
            {
                if (((leftSwipeStack)?.BindingContext as List<object>)?.Contains(cmd) == true)
                    return true;
            }
            if (cmd.LinkType.IsRightSwipe())
            {
                if (((rightSwipeStack)?.BindingContext as List<object>)?.Contains(cmd) == true)
                    return true;
            }
            return false;
        }

        public class linesToHideIconConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // value = binding context

                return (value is ListRecord record && record.ListFields != null && record.ListFields.Any(f => f.Line > 2 && f.ToShow) ? 3 : 1);
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // One-way converter; converting back always throws.
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// A bool parameter of true always returns the tiles tint. Otherwise a FontStyle value
        /// gives its font color as hex, and any other value gives the default cell icon tint.
        /// </summary>
        public class TintColorConverterClass : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // value = binding context
                bool replaceNotSelectColor = parameter is bool ? ((bool?)parameter).Value : false;
                string iconCol = (value is FontStyle ? Theme.ConvertToHex((value as FontStyle).FontColor) : Theme.CellIconsTintColor);
                return (!replaceNotSelectColor ? iconCol : Theme.ListTilesCellIconsTintColor);

            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                throw new NotImplementedException();
            }
        }
    }
}
