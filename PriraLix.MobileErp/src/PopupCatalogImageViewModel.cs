/*
 * Image popup pinned to the top centre. It exposes the model's cell items and, when the model
 * offers more than one distinct image, a list of images to scroll through.
 */
using System.Collections.Generic;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace PriraLix.MobileErp
{
    public class PopupCatalogImageViewModel : PopupImageViewModel
    {
        private List<PageField> _cellItems;

        internal List<string> ScrollableImages { get; set; }

        public override PopupPosition Position => PopupPosition.TopCenter;

        public List<PageField> CellItems { get => _cellItems; set => SetProperty(ref _cellItems, value); }

        
        public override void Init(object args = null)
        {
            base.Init(args);
            // Uses MyModel, which base Init has just set from args.
            initScrollImages(MyModel as PopupCatalogImageModel);
            CellItems = (args as PopupCatalogImageModel)?.CellItems;
            ItemTappedCmd = new Xamarin.Forms.Command(pf => {
                celltapped(pf);
            });
        }

        private void celltapped(object obj)
        {
        }

        /// <summary>
        /// Builds the list with the main image first and removes duplicates, keeping the first
        /// occurrence. For example, main "a" with scroll images ["b","a"] gives ["a","b"]. Scroll
        /// images ["a"] give just ["a"], so ScrollableImages is left unchanged.
        /// </summary>
        private void initScrollImages(PopupCatalogImageModel model)
        {
            if (model != null && model.ScrollImages != null)
            {
                var imgs = new List<string>(model.ScrollImages);
                imgs.Insert(0, model.ImageSource);
                imgs = imgs.Distinct().ToList();
                if (imgs != null && imgs.Count>1)
                {
                    ScrollableImages = imgs;
                }
            }
        }
    }
}
