/*
 * Declares enums for the size of a view and the direction of a swipe.
 */
namespace PriraLix.MobileErp
{
   public enum ViewSize
    {
        Small,
        Medium,
        Big
    }

   public enum SwipeState{
        None ,
        LeftSwipe ,
        RightSwipe
    }
}
