/*
 * Lists orientation policies: follow the device, or lock to one orientation.
 */
namespace PriraLix.MobileErp
{
    public enum ScreenState
    {
        DefineByDevice,
        PortraitOnly,
        LandscapeOnly
    }
}
