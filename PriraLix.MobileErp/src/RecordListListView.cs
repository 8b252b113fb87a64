/*
 * A list tied to one RecordListView parent and created with RecycleElement caching, taking its row
 * height, gallery image size and gallery flag from that parent. On UWP it forwards scroll events
 * to the parent's view model, and on iOS a width change schedules ResizeCells on the main thread.
 * DisposeList detaches the scroll handler and the parent before the base disposal.
 */
using System;
using System.Linq;
using Xamarin.Forms;

namespace PriraLix.MobileErp
{
    public class RecordListListView : ListView
    {
        private RecordListView parentView { get; set; }
        public RecordListView ParentList
        {
            get { return parentView; }
        }

        public RecordListListView(RecordListView parent) : base(ListViewCachingStrategy.RecycleElement)
        {
            parentView = parent;
            if (Device.RuntimePlatform == Device.UWP)
                Scrolled += listViewScrolled; 
        }

        public override int CellHeight
        {
            get
            {
                // Asks the parent for the height of row 0 under the current view model.
                return parentView.RowCellHeight(BindingContext as RecordListViewModel, 0);
            }
        }

        public override double ImageSize
        {
            get
            {
                return parentView == null ? 0 : parentView.GalleryModeImageSize;
            }
        }

        /// <summary>
        /// Bindable scroll target index, -1 by default.
        /// </summary>
        public int ScrollToPosition
        {
            get { return (int)GetValue(ScrollToPositionProperty); }
            set { SetValue(ScrollToPositionProperty, value); }
        }

        public bool IsGallery
        {
            get { return parentView == null ? false : parentView.IsGalleryMode; }
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (Device.RuntimePlatform == Device.iOS && WidthProperty.PropertyName.Equals(propertyName))
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ResizeCells();
                });
            }
        }

        /// <summary>
        /// Row cells are resized only while ItemsSource is set; table cells always are.
        /// </summary>
        public void ResizeCells()
        {
            if (ItemsSource != null && ListCells != null)
            {
                foreach (var c in ListCells.Where(c => c is ListCell))
                {
                    (c as ListCell)?.ResizeCell(0, 0);
                }
            }

            if (TableListCells != null)
            {
                foreach (var tlc in TableListCells)
                {
                    tlc?.ResizeCell(0, 0);
                }
            }
        }

        private void listViewScrolled(object sender, ScrolledEventArgs e)
        {
            (parentView?.BindingContext as RecordListViewModel)?.ListScrollEvent();
        }

        /// <summary>
        /// Unsubscribing first stops scroll events from reaching the view model once the parent is
        /// cleared; removing a handler never added, as off UWP, does nothing.
        /// </summary>
        public override void DisposeList()
        {
            Scrolled -= listViewScrolled;
            parentView = null;
            base.DisposeList();
        }

        public static BindableProperty ScrollToPositionProperty =
            BindableProperty.Create("ScrollToPosition", typeof(int), typeof(RecordListListView), -1);
    }
}
