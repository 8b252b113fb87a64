/*
 * Phone sync contract: update or remove phones, refresh the notification state and connection
 * names, check or request permission, and format a number to E.164.
 */
using System.Threading.Tasks;

namespace PriraLix.MobileErp
{
    public interface IPhonesUpdateManager
    {
        void UpdatePhones();
        void UpdateNotificationsState();
        bool CheckPermission();
        Task<bool> AskPermission();
        void RemovePhones();
        void UpdateConnectionNames();
        string FormatNumberToE164(string phone, string countryCode);
    }

    /// <summary>
    /// Call direction values, declared as Outgoing and then Incoming.
    /// </summary>
    public enum State { Outgoing, Incoming};
}
