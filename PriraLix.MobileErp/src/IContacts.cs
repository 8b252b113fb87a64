/*
 * Manages named contact accounts: add or delete an account, add or clear its contacts, or pick one
 * contact asynchronously. The synchronous calls return bool.
 */
using System.Collections.Generic;
using System.Threading.Tasks;


namespace PriraLix.MobileErp
{
    public interface IContacts
    {
        bool AddAccount(string name);

        bool DeleteAccount(string name);

        bool AddContacts(string accountName, List<Contact> contact);

        bool DeleteContacts(string accountName);

        Task<Contact> PickContact();
    }
}
