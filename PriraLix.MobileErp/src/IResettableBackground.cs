/*
 * Lets a view reset its background color when asked.
 */
namespace PriraLix.MobileErp
{
    public interface IResettableBackground
    {
        void ResetBackgroundColor(); 
    }
}
