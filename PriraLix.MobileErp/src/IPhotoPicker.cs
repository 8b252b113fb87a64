/*
 * Media contract built on Plugin.Media's MediaFile. It reports camera and gallery availability,
 * picks or takes one photo, picks several photos or videos under a title, and scans a barcode into
 * a string.
 */
using Plugin.Media.Abstractions;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PriraLix.MobileErp
{
	public interface IPhotoPicker
	{
		bool IsCameraAvailable { get; }
		bool IsPhotoGalleryAvailable { get; }

		Task<MediaFile> PickPhoto();
		Task<MediaFile> TakePhoto();
        Task<string> ScanBarcode();

        Task<IList<MediaFile>> PickPhotosMulti(string title);
        Task<IList<MediaFile>> PickVideos(string title);
	}
}
