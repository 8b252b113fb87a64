/*
 * A horizontal carousel whose pages are CarouselCell views built from the given ListView, with
 * ItemsSource bound to the "Items" property of the binding context. A list of used cells is kept
 * through AddUsedCell, RemoveUsedCell and ClearCells, and ResizeCells walks it. Clearing the
 * binding context, or calling Dispose, detaches each used cell by nulling its binding context and
 * then empties the list. In right-to-left languages a new binding context moves the carousel to
 * its last item.
 */
using System;
using System.Collections.Generic;
using CarouselView.FormsPlugin.Abstractions;
using Xamarin.Forms;

namespace PriraLix.MobileErp
{
    public class CustomCarouselView : CarouselViewControl, IDisposable
    {
        #region Properties
        /// <summary>
        /// Cells held here are resized by ResizeCells and released by disposeUsedCells; each public
        /// method recreates the list if it is ever null.
        /// </summary>
        internal List<CarouselCell> UsedCells { get; private set; } = new List<CarouselCell>();

        #endregion
        #region Constructor
        public CustomCarouselView(ListView listview)
        {
            // Every page gets a fresh CarouselCell that is given both the ListView and this
            // carousel.
            ItemTemplate = new DataTemplate(() =>
            {
                return new CarouselCell(listview, this);
            });

            // On UWP the platform value is one twelfth of the cell height, clamped to 30..65: a
            // height of 240 gives 20 and becomes 30, 1200 gives 100 and becomes 65, and 600 keeps
            // 50.
            if (Device.RuntimePlatform == "UWP")
            {
                var size = listview.CellHeight / 12;

                if (size < 30 || size > 65)
                {
                    size = size < 30 ? 30 : 65;
                }
                DependencyService.Get<ISystemMethods>().UpdateCarouselPlatformSpecific(this, size);
            }
            InterPageSpacing = 10;
            Orientation = CarouselViewOrientation.Horizontal;
            this.SetBinding(CarouselViewControl.ItemsSourceProperty, "Items");
        }
        #endregion

        protected override void OnBindingContextChanged()
        {
            // Right-to-left reading starts from the end, so the position jumps to the last item of
            // the new context.
            if (Translate.RTL)
                scrollToLastPosition();
            base.OnBindingContextChanged();
            // A null context means the carousel has been detached, so its cells are released.
            if (BindingContext == null)
            {
                disposeUsedCells();
            }
        }

        private void scrollToLastPosition()
        {
            // Only a RecordListViewModel with at least one item moves the position; with 5 items
            // it becomes 4, and in any other case it is left as it is.
            if (BindingContext is RecordListViewModel vm &&
                vm?.Items?.Count > 0)
            {
                Position = vm.Items.Count - 1;
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
        }

        #region Public Methods
        public void AddUsedCell(CarouselCell cell)
        {
            if (UsedCells == null)
            {
                UsedCells = new List<CarouselCell>();
            }

            if (cell != null)
            {
                UsedCells.Add(cell);
            }
        }

        public void RemoveUsedCell(CarouselCell cell)
        {
            if (UsedCells == null)
            {
                UsedCells = new List<CarouselCell>();
            }

            if (cell != null)
            {
                UsedCells.Remove(cell);
            }

        }

        public void ClearCells()
        {
            if (UsedCells == null)
            {
                UsedCells = new List<CarouselCell>();
            }
            else
            {
                UsedCells.Clear();
            }
        }

        public void ResizeCells()
        {
            if (UsedCells == null)
            {
                UsedCells = new List<CarouselCell>();
            }

            foreach (var cell in UsedCells)
            {
                // Every registered cell gets ResizeCell with zero width and height.
                cell.ResizeCell(0, 0);
            }
        }
        #endregion
        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            return base.OnMeasure(widthConstraint, heightConstraint);
        }

        public void Dispose()
        {
            disposeUsedCells();
            // Cells are released before ItemsSource is cleared.
            ItemsSource = null;
        }

        private void disposeUsedCells()
        {
            // Any exception raised while nulling cell contexts is swallowed, and the list is still
            // cleared afterwards; the null-conditional Clear covers a null list.
            try
            {
                foreach (var ch in UsedCells)
                {
                    ch.BindingContext = null;
                }
            }
            catch (Exception)
            {
            }

            UsedCells?.Clear();
        }
    }
}
