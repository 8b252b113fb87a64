/*
 * Names two floating-command states with the fixed values 0 and 1.
 */
namespace PriraLix.MobileErp
{
    public enum FloatCommandState
    {
        SingleCommand = 0,
        SingleToMulti = 1
    }
}
