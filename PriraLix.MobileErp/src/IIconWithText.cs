/*
 * Holds the text that an icon view draws, readable and settable.
 */
namespace PriraLix.MobileErp {
    public interface IIconWithText {
        string TextToDraw { get; set; }
    }
}
