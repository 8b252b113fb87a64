/*
 * Two CustomLayout subclasses, the swipe one derived from the upper one, that add no behaviour.
 */
namespace PriraLix.MobileErp
{
    public class DesignUpperLayout : CustomLayout
    {
        public DesignUpperLayout()
        {
        }
    }

    public class DesignSwipeUpperLayout : DesignUpperLayout
    {
        public DesignSwipeUpperLayout()
        {
        }
    }
}
