/*
 * Image popup that adds a horizontal strip of thumbnails under the main image and a vertical
 * scroll of field cells below the strip. createPopupContent builds the layout and binds CellItems.
 * Each new binding context rebuilds the strip and the cells, while a null context releases them.
 * allocatePopup sizes the cells scroll through getContentHeight, then stacks image, strip and
 * cells from top to bottom. Tapping a thumbnail swaps the main image and scrolls the cells back to
 * the top.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using XamSvg;
using Xamarin.Forms;
using PriraLix.MobileErp.Models;

namespace PriraLix.MobileErp
{
    public class PopupCatalogImageView : PopupImageView
    {
        private NotEmptyConverter _notNullConverter;

        private ScrollView cellsScroll { get; set; } = new ScrollView
        {
            Orientation = ScrollOrientation.Vertical
        };

        protected ScrollView imagesScrollBar { get; set; }

        protected override void OnBindingContextChanged()
        {
            // Both steps run before base.OnBindingContextChanged. createImagesScrollContent does
            // nothing if createPopupContent has not yet created the strip.
            if (BindingContext != null)
            {
                createImagesScrollContent();
                updateContent();
            }
            else
            {
                // With no context, cells are unbound and removed through DisposeResources.
                DisposeResources();
            }
            base.OnBindingContextChanged();
        }


        public override void DisposeResources()
        {
            cleanCells();

            base.DisposeResources();
        }

        private void cleanCells()
        {
            // Acts only when the layout holds children: each PageCellView first loses its binding
            // context, then the whole layout is replaced by a fresh basic one rather than having
            // its Children cleared.
            if (cellsScroll?.Content is CustomLayout customLayout&& customLayout?.Children?.Count > 0)
            {
                foreach (var child in customLayout.Children)
                {
                    if (child is PageCellView c)
                    {
                        c.BindingContext = null;
                    }
                }
                cellsScroll.Content = getBasicLayout();
            }
        }

        private void updateContent()
        {
            // CellItems comes from the binding set in createPopupContent; without it there is
            // nothing to show.
            if (CellItems == null || cellsScroll == null)
            {
                return;
            }


            if (pageCellViews == null)
            {
                pageCellViews = new List<PageCellView>();
            }
            else
            {
                pageCellViews.Clear();
            }

            foreach (var item in CellItems)
            {
                pageCellViews.Add(new PageCellView(this, item, false, true)
                {
                    FontSize = (int)PageView.DefaultPageFontSize
                });
            }

            // Old cells are unbound and the layout is replaced before the new cells are added.
            cleanCells();

            var content = cellsScroll.Content as CustomLayout;
            foreach (var cell in pageCellViews)
            {
                content.Children.Add(cell);
            }

            // Binding contexts are assigned by index after the cells are in the layout, so
            // pageCellViews[i] shows CellItems[i].
            for (int i = 0; i < CellItems.Count(); i++)
            {
                pageCellViews[i].BindingContext = CellItems[i];
            }
        }


        /// <summary>
        /// The getter casts the stored value to List&lt;PageField&gt;, so the bound CellItems must
        /// be a list.
        /// </summary>
        public static BindableProperty CellItemsProperty
                     = BindableProperty.Create(nameof(CellItems), typeof(IEnumerable<PageField>), typeof(PopupCatalogImageView), defaultValue: null, defaultBindingMode: BindingMode.TwoWay);

        public List<PageField> CellItems
        {

            get { return (List<PageField>)GetValue(CellItemsProperty); }
            set { SetValue(CellItemsProperty, value); }
        }


        private List<PageCellView> pageCellViews { get; set; } =new List<PageCellView>();

        /// <summary>
        /// Total height of the cells. It is the sum of HeightRequest over all cells; if that sum is
        /// zero or less (for example, three cells left at -1 sum to -3), it becomes cell count
        /// times PageView.DefaultCellHeight. The result is never negative.
        /// </summary>
        private double fieldsHeight
        {
            get
            {

                var count = pageCellViews != null ? pageCellViews.Count : 0;
                var res = count> 0 ? pageCellViews.Sum((c) => c.HeightRequest) : 0;
                if (res <= 0)
                {
                    res = count * PageView.DefaultCellHeight;
                }

                return res > 0 ? res : 0;
            }
        }


        protected override View createPopupContent()
        {
            // Binds CellItems before any context arrives, so updateContent can read it once one
            // does.
            this.SetBinding(CellItemsProperty, "CellItems");
            var layout = base.createPopupContent() as CustomLayout;
            cellsScroll.Content = getBasicLayout();

            // Children are added in stacking order: the main image from the base, then the
            // thumbnail strip, then the cells scroll.
            layout.Children.Add(imagesScrollBar = createImagesBar());
            layout.Children.Add(cellsScroll);

            return layout;
        }

        protected override double getContentHeight(double usedHeight)
        {
            // The base sizes the square image, and the cells scroll gets whatever height is left.
            // Example: popupHeight 800, usedHeight 100, image 500 and a visible 50-unit strip give
            // cells 150 and a result of 700. With the strip hidden, the cells get 200, the sum is
            // 750, and it is clamped to 700.
            var res = base.getContentHeight(usedHeight);

            cellsScroll.HeightRequest = popupHeight - usedHeight - contentImage.HeightRequest - (imagesScrollBar.IsVisible ? imagesScrollBar.HeightRequest : 0);
            res += cellsScroll.HeightRequest + imagesScrollBar.HeightRequest;
            // The inner layout is as tall as all cells together, so the scroll can move whenever
            // that exceeds its own height.
            cellsScroll.Content.HeightRequest = fieldsHeight;
            if (res > popupHeight - usedHeight)
            {
                res = popupHeight - usedHeight;
            }
            return res;
        }

        protected override double popupHeight => heightScale * screenHeight;
        /// <summary>
        /// The popup takes 90 percent of the screen height on Android and 80 percent elsewhere,
        /// whatever the image size.
        /// </summary>
        protected override double heightScale => Device.RuntimePlatform == Device.Android ? 0.9 : 0.8;

        protected override void allocatePopup()
        {
            // getContentHeight runs first so that the image and the cells scroll have their sizes
            // before the base positions the popup.
            if (imagesScrollBar != null)
            {
                imagesScrollBar.WidthRequest = PopupWidth;
                getContentHeight(imagesScrollBar.HeightRequest + titleLabel.HeightRequest);
            }
            base.allocatePopup();

            double res = contentImage != null ? contentImage.HeightRequest : 0;

            if (imagesScrollBar != null && imagesScrollBar.IsVisible)
            {
                CustomLayout.SetLayoutBounds(imagesScrollBar, new Rectangle(0, res, PopupWidth, imagesScrollBar.HeightRequest));
                CustomLayout.SetLayoutBounds(imagesScrollBar.Content, new Rectangle(0, res, PopupWidth, imagesScrollBar.HeightRequest));
                if (imagesScrollBar.Content is StackLayout stack && stack.Children != null)
                {
                    var w = 0d;
                    foreach (var img in stack.Children)
                    {
                        CustomLayout.SetLayoutBounds(img, new Rectangle(w, res, img.WidthRequest, img.HeightRequest));
                        w += img.HeightRequest;
                    }
                }

                res += imagesScrollBar.HeightRequest;
            }

            if (cellsScroll != null)
            {
                cellsScroll.Content.WidthRequest = PopupWidth;
                cellsScroll.WidthRequest = PopupWidth;
                CustomLayout.SetLayoutBounds(cellsScroll, new Rectangle(0, res, PopupWidth, cellsScroll.HeightRequest));
                CustomLayout.SetLayoutBounds(cellsScroll.Content, new Rectangle(0, 0, PopupWidth, cellsScroll.Content.HeightRequest));
            }
            // Cell positions are relative to the inner scroll content, so they restart at zero.
            res = 0;
            foreach (var cell in pageCellViews)
            {
                if (cell == null)
                {
                    continue;
                }
                // Cells without a height use the default. NewLine fields keep that height; any
                // other format is scaled by floatButtonMult.
                var height = cell.HeightRequest > 0 ? cell.HeightRequest : PageView.DefaultCellHeight;
                height *= (cell.BindingContext as PageField).FieldFormat == PageFieldFormats.NewLine ? 1 : floatButtonMult;
                CustomLayout.SetLayoutBounds(cell, new Rectangle(0, res, PopupWidth, height));
                cell.LayoutPageCell(PopupWidth, height, false, false);
                res += height;
            }
        }

        private ScrollView createImagesBar()
        {
            // Strip height is the toolbar bar height scaled by floatButtonMult; the thumbnails
            // later size themselves from this value.
            var h = ToolbarView.BarHeight * floatButtonMult;

            var imgScroll = new ItemstackScrollView
            {
                Orientation = ScrollOrientation.Horizontal,
                Padding = 0,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = h,
            };

            imgScroll.SetBinding(ScrollView.IsVisibleProperty, "ScrollableImages", converter: notNullConverter);
            return imgScroll;
        }

        private void createImagesScrollContent()
        {
            var catalog = BindingContext as PopupCatalogImageViewModel;
            if (catalog == null || imagesScrollBar == null)
            {
                return;
            }

            // A null image list hides the strip and skips building it; an empty list still shows
            // the strip, with no thumbnails.
            imagesScrollBar.IsVisible = catalog.ScrollableImages != null;
            if (!imagesScrollBar.IsVisible)
            {
                return;
            }

            var height = imagesScrollBar.HeightRequest;

            // pad is an int, so pad / 2 is 1. That gives one unit of padding and spacing, and each
            // thumbnail is 2 units smaller than its slot.
            var pad = 2;
            var content = new StackLayout()
            {
                BackgroundColor = Color.FromHex("EEEEEE"),
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(pad / 2),
                Spacing = pad / 2,
                HeightRequest = height
            };

            // Any positive width other than exactly height * 1.2 is replaced by it. So with a
            // 40-unit strip, every slot is 48 wide whatever the image count.
            var width = catalog.ScrollableImages.Count > 0 ? (PopupWidth / catalog.ScrollableImages.Count) : 0d;
            if (width > 0)
            {
                if (width > height * 1.2 || width < height * 1.2)
                {
                    width = height * 1.2;
                }
            }

            // When the thumbnails do not fill the popup width, the strip background turns white to
            // match them.
            if (catalog.ScrollableImages.Count * width < PopupWidth)
            {
                content.BackgroundColor = Color.White;
            }

            foreach (var img in catalog.ScrollableImages)
            {
                var i = new ListCellImage()
                {
                    Source = img,
                    HeightRequest = height - pad,
                    WidthRequest = width - pad,
                    BackgroundColor = Color.White
                };
                i.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    CommandParameter = img,
                    Command = new Xamarin.Forms.Command(async (object str) =>
                    {
                        var url = str as string;
                        if (url != null && !string.IsNullOrEmpty(url))
                        {
                            if (WebServiceClient.IsServerFile(url))
                            {
                                url = await WebServiceClient.buildServerUriAsync(url);
                            }
                            var pop = BindingContext as PopupImageViewModel;
                            if (pop != null)
                            {
                                // Setting ImageSource on the view model updates the main image
                                // through its binding.
                                pop.ImageSource = url;

                            }
                            await cellsScroll.ScrollToAsync(0, 0, true);
                        }
                    })
                });
                content.Children.Add(i);
            }
            imagesScrollBar.Content = content;
        }

        private NotEmptyConverter notNullConverter
        {
            get
            {
                if (_notNullConverter == null)
                {
                    _notNullConverter = new NotEmptyConverter();
                }
                return _notNullConverter;
            }
        }


    }
}
