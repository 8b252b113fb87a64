/*
 * Lists how a value was entered; the explicit numbers stay fixed if members are reordered.
 */
namespace PriraLix.MobileErp
{
    public enum InputType
    {
        Auto = 0,
        UserInput = 1,
        Choose = 2,
        BarcodeScan = 3
    }
}
