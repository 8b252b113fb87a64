/*
 * Extends PortalConnections with a server URL, a user email and a server display name.
 */
using PriraLix.MobileErp.Models;

namespace PriraLix.MobileErp
{
    public class CustomPortalConnections : PortalConnections
    {
        public string ServerURL { get; set; }
        public string UserEmail { get; set; }
        public string ServerDisplayName { get; set; }
    }
}
