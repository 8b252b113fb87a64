/*
 * Lists where an icon sits relative to its content, including Start and End.
 */
using Xamarin.Forms;

namespace PriraLix.MobileErp
{
    public enum IconPosition
    {
        Top,
        Bottom,
        Right,
        Left,
        Start,
        End
    }
    
}
