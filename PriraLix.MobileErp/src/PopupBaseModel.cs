/*
 * Base model for popups, holding a menu item list, a flag named ExecuteAfterClose and a start
 * point.
 */
namespace PriraLix.MobileErp
{
    public class PopupBaseModel : Entity
    {
        public bool ExecuteAfterClose { get; internal set; }
        public System.Collections.Generic.IEnumerable<ICommandMenuItem> Items { get; internal set; }

        public Xamarin.Forms.Point StartCoordinates { get; set; }
    }
}
