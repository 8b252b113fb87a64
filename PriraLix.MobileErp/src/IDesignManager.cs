/*
 * Switches the theme by number; this interface declares no range for it.
 */
namespace PriraLix.MobileErp
{
    public interface IDesignManager
    {
        void ChangeTheme(int thmeNum);
    }
}
