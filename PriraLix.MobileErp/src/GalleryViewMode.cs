/*
 * Three gallery layouts, with or without an image, numbered 0 to 2.
 */
namespace PriraLix.MobileErp
{
    public enum GalleryViewMode
    {
        NoImage = 0,
        ImageOnSide = 1,
        ImageUp = 2
    }
}
