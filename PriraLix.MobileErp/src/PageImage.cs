/*
 * Extends the Xamarin.Forms image with a tap handler that opens an image popup and with source
 * loading that follows the bound PageField. Tapping opens a catalog image popup when the current
 * page view model has a page name, otherwise a plain image popup. Each binding context change
 * requests the image location asynchronously and drops the result if the context changed
 * meanwhile.
 */
using PriraLix.MobileErp.Models;

namespace PriraLix.MobileErp
{
	/// <summary>
    /// this imageview template class holds 
    /// 1. support of popup image displayer on image tap gesture
    /// 2. support of remote image loading on images of pageview type (spreadsheet view)
	/// </summary>
	public class PageImage : Xamarin.Forms.Image, System.IDisposable
    {
        public PageImage()
        {
            addTapGesture();
        }

        public void addTapGesture()
        {
            Xamarin.Forms.TapGestureRecognizer tapGestureRecognizer = new Xamarin.Forms.TapGestureRecognizer
            {
                Command = new Xamarin.Forms.Command(async (r)=> 
                {
                    var binding = this.BindingContext as PageField;
                    // Nothing opens when the context is not a PageField or has no display text,
                    // since that text is the image to show.
                    if (binding == null || string.IsNullOrEmpty(binding.DisplayText))
                        return;
                    var pageViewModel = App.INSTANCE.CurrentViewModel as PageViewModel;
					if (pageViewModel?.myPage != null)
					{
                        var myPageName = pageViewModel.myPage.Rec?.PageName;
						if (!string.IsNullOrEmpty(myPageName))
						{
							// A new Page with CommandType.BrowseImage is built from the current
							// page record and its Rec is handed to the catalog popup; the early
							// return keeps the plain popup from also opening.
							await new PopupCatalogImageModel(new Page(pageViewModel.myPage.Rec.PageName, CommandType.BrowseImage, null, pageViewModel.myPage.Rec, default(PageType), false, null)?.Rec,
								title: pageViewModel.Title,
								img: binding.DisplayText
							).Present();
                            return;
						}
                    }
					// The image description is used as the popup title, falling back to the field
					// title when it is null.
					await new PopupImageModel(binding.ImageDescription ?? binding.Title, binding.DisplayText).Present();
				}
            ) 
            };
            GestureRecognizers.Add(tapGestureRecognizer);
        }

        protected async override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            //load image
                var requestedContext = BindingContext;
                string base64Image = await WebServiceClient.buildServerUriAsync((requestedContext as PageField)?.DisplayText);
                if (!ReferenceEquals(requestedContext, BindingContext))
                    return;
                // The string becomes an image source through Xamarin.Forms' implicit string
                // conversion.
                Source = base64Image;
        }

        public void Dispose()
        {
            // Disposal only removes the tap recognizer; the image source stays set.
            GestureRecognizers.Clear();
        }

    }
}
