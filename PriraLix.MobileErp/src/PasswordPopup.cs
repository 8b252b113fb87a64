/*
 * Declares two placement enums: one for top or bottom, one for popup anchoring.
 */
using Xamarin.Forms;
namespace PriraLix.MobileErp
{
    public enum ViewPosition
    {
        Bottom ,
        Top 
    }
    public enum PopupPosition
    {
        Center,
        TopLeft,
        TopRight,
        Top,
        TopCenter,
        Custom
    }
}
