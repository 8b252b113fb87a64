/*
 * Lets the user pick a Google account asynchronously, returned as a string.
 */
using System.Threading.Tasks;

namespace PriraLix.MobileErp
{
    public interface IGoogleAccounts
    {
        Task<string> SelectGoogleAccount();
    }
}
