/*
 * Asks the platform to create an update notification.
 */
using Xamarin.Forms;

namespace PriraLix.MobileErp
{
    public interface INotificationManager
    {
        void CreateUpdateNotification();
    }
}
