/*
 * Lists the image display sizes, from NoImage up to Big.
 */
namespace PriraLix.MobileErp
{
    public enum ImageViewMode
    {
        NoImage, Small, Normal, Big
    }
    
}
