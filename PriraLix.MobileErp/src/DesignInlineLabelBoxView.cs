/*
 * Provides a narrow, transparent drop target used in design mode to insert a dragged field into a
 * list cell line. During drag-over it reads the dragged item from the drag data's
 * "dragSourceProperty" entry, has the owning cell clear its design boxes, then zooms and
 * highlights itself. On drop it passes that source and the ListField bound to the recognizer to
 * the cell view model's DesignInsertToLineAfterOrder. ResetBackgroundColor lets the cell return
 * the box to transparent, and Dispose detaches both handlers.
 */
using System;
using PriraLix.MobileErp.Models;
using Xamarin.Forms;

namespace PriraLix.MobileErp
{
    public class DesignInlineLabelBoxView: BoxView, IDisposable, IResettableBackground
    {
        private DropGestureRecognizer dropGest;
        internal const int designBoxViewWidth = 35;
        internal const int DesignBoxViewExtaHeight = 10;
        /// <summary>
        /// On UWP this is 35 × 1.6 = 56; on other platforms it is 35 × 1.2 = 42.
        /// </summary>
        internal static double DesignBoxViewWidth => designBoxViewWidth * (Device.RuntimePlatform == "UWP" ? 1.6 : 1.2);

        public DesignInlineLabelBoxView()
        {
            WidthRequest = DesignBoxViewWidth;
            // The box is one line height plus the inner padding above and below, plus 10 extra on
            // each side, so it is 20 taller than the padded line.
            HeightRequest = Theme.ListCellViewLineHeightSize+2*Theme.ListInnerPadding+2*DesignBoxViewExtaHeight;
            ResetBackgroundColor();
            dropGest = new DropGestureRecognizer { AllowDrop = true };
            dropGest.Drop += dropped;
            dropGest.DragOver += dragOver;
            GestureRecognizers.Add(dropGest);
        }

        public void ResetBackgroundColor()
        {
            BackgroundColor = defaultColor;
        }

        private void dragOver(object sender, DragEventArgs e)
        {
            
            // No highlight or animation happens while ContentPage's animation cooldown is set;
            // ListCellLabel's drag start turns it on.
            if (e.Data == null || ContentPage.AnimationCooldown)
                return;

            var dragSource = e.Data.Properties.ContainsKey("dragSourceProperty") ? e.Data.Properties["dragSourceProperty"] as Field : null;
            // Sources that are not a Field, and fields of type EmptyLabel, are not highlighted.
            if (dragSource == null || dragSource.Type == ColType.EmptyLabel)
                return;

            ContentPage.AnimateViewZoomInZoomOut(this, 250);
            (Parent as ListCellLayout)?.Cell?.ResetDesignBoxColors();
            BackgroundColor = BaseViewModel.DragHightlightColor;
        }

        private static readonly Color defaultColor = Color.Transparent;

        private void dropped(object sender, DropEventArgs e)
        {
            // The drop is marked handled before any check, so it is consumed even when nothing is
            // inserted.
            e.Handled = true;

            var cell = (Parent as ListCellLayout)?.Cell;
            var dragSource = e.Data.Properties.ContainsKey("dragSourceProperty") ? e.Data.Properties["dragSourceProperty"] as ListField : null;
            if (cell != null && dragSource != null)
            {
                // The destination is the recognizer's binding context, and the source is placed
                // after it in the line order.
                var dragDestination = ((sender as DropGestureRecognizer)?.BindingContext) as ListField;
                if (dragDestination != null)
                {
                    var vm = cell.getBindingContext;
                    vm?.DesignInsertToLineAfterOrder(dragSource, dragDestination);
                }
            }
        }

        public void Dispose()
        {
            if (dropGest != null)
            {
                dropGest.Drop -= dropped;
                dropGest.DragOver -= dragOver;
            }
        }
    }
}
