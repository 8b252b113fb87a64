/*
 * A drag runs as TouchStarted with a start point, then TouchMoved with deltas, then TouchReleased.
 */
namespace PriraLix.MobileErp
{
    public interface IMoveableButton
    {
        void TouchStarted(double startX, double startY);
        void TouchMoved(double deltaX, double deltaY);
        void TouchReleased(bool forceMove = false);
    }
}
