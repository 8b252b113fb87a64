/*
 * Image subclass whose constructor adds no behavior of its own.
 */
using Xamarin.Forms;

namespace PriraLix.MobileErp
{
    public class LogoLabel : Image
    {
        public LogoLabel()
        {

        }
    }
}
