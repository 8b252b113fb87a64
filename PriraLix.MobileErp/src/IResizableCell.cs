/*
 * An internal contract, since no access modifier is given, for cells that accept a new width and
 * height.
 */
namespace PriraLix.MobileErp {
    interface IResizableCell {
        void ResizeCell(double width, double height);
    }
}
