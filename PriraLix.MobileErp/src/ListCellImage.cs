/*
 * An image that fills its bounds, with no regard to aspect ratio.
 */
using Xamarin.Forms;

namespace PriraLix.MobileErp
{
    public class ListCellImage : Image
    {
        public ListCellImage()
        {
            Aspect = Aspect.Fill;
        }
    }
}
