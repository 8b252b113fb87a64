/*
 * Shows a menu item title as a draggable label. When a drag starts, it turns on ContentPage's
 * animation cooldown and stores the Command bound to the label in the drag data under
 * "dragSourceProperty". When the binding context becomes null, the label disposes itself,
 * detaching its handlers and clearing its gesture recognizers.
 */
using System;
using Xamarin.Forms;
using System.Linq;
using PriraLix.MobileErp.Models;

#pragma warning disable 4014
namespace PriraLix.MobileErp
{
    public class DesignListLabel : Label, IDisposable
    {
        public DesignListLabel()
        {
            // The text comes from the binding context's MenuItemTitle, so the label shows nothing
            // until a context is set.
            this.SetBinding(TextProperty, "MenuItemTitle");
            var drag = new DragGestureRecognizer() { CanDrag = true };
            drag.DragStarting += swipeDragStarting;
            GestureRecognizers.Add(drag);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            if (BindingContext == null)
            {
                // The drag recognizer is added only in the constructor, so after this call the
                // label cannot be dragged even if a new binding context arrives later.
                Dispose();
            }
        }

        private void swipeDrop(object sender, DropEventArgs e)
        {
            var dragSource = e.Data.Properties.ContainsKey("dragSourceProperty") ? e.Data.Properties["dragSourceProperty"] : null;
            var dragDestination = ((sender as DropGestureRecognizer)?.Parent?.BindingContext) ?? (e.Data.Properties.ContainsKey("dragDestinationProperty") ? e.Data.Properties["dragDestinationProperty"] : null);
            if (dragSource != null && dragDestination != null && dragSource != dragDestination)
            {
                var vm = parentBindingContext();
                vm?.DesignExchangeCommands((dragSource as Command), dragDestination as Command);
            }
        }

        /// <summary>
        /// Walks up the parent chain to the nearest element bound to a RecordListViewModel and
        /// returns that view model, or null when no ancestor has one.
        /// </summary>
        private RecordListViewModel parentBindingContext()
        {
            var element = Parent;
            while (element != null &&
                   !(element.BindingContext is RecordListViewModel))
            {
                element = element?.Parent;
            }
            return element?.BindingContext as RecordListViewModel;
        }

        private void swipeDragOver(object sender, DragEventArgs e)
        {
            var dragDestination = ((sender as DropGestureRecognizer)?.Parent?.BindingContext as Command);
            var dragSource = e.Data.Properties.ContainsKey("dragSourceProperty") ? e.Data.Properties["dragSourceProperty"] : null;
            if (dragDestination != null && dragDestination != dragSource)
            {
                var expander = (sender as DropGestureRecognizer)?.Parent as DesignSwipeUpperLayout;
                if (expander != null)
                {
                    ContentPage.AnimateViewZoomInZoomOut(expander, 250);
                }
                e.Data.Properties["dragDestinationProperty"] = dragDestination;
            }
        }

        private void swipeDragStarting(object sender, DragStartingEventArgs e)
        {
            ContentPage.StartAnimationCooldown();
            // The source is taken from the recognizer's parent binding context, so a context that
            // is not a Command leaves the drag data without a source entry.
            var dragSource = (sender as DragGestureRecognizer)?.Parent?.BindingContext as Command;
            if (dragSource != null)
                e.Data.Properties["dragSourceProperty"] = dragSource;
        }

        public void Dispose()
        {
            // Only the first drag recognizer found is unsubscribed; Clear below then removes every
            // recognizer regardless of type.
            var rec2 = GestureRecognizers?.FirstOrDefault(p => p is DragGestureRecognizer);
            var rec = rec2 as DragGestureRecognizer;
            if (rec != null)
            {
                rec.DragStarting -= swipeDragStarting;
            }
            var recDrop2 = GestureRecognizers?.FirstOrDefault(p => p is DropGestureRecognizer);
            var recDrop = recDrop2 as DropGestureRecognizer;
            if (recDrop != null)
            {
                recDrop.DragOver -= swipeDragOver;
                recDrop.Drop -= swipeDrop;
            }
            GestureRecognizers?.Clear();
        }
    }
}
#pragma warning restore 4014
