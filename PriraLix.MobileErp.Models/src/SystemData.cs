/*
 * Groups the lists used to maintain the server (users, connections, devices, changes, client ids
 * and constants) together with a connection total. It also extends the shared UserData, UserDevice
 * and Change types with the extra fields kept for this purpose.
 */
using PriraLix.MobileErp.Models;

using System.Collections.Generic;

namespace PriraLix.MobileErp.Models {
    /// <summary>
    /// Data to maintain server
    /// </summary>
    public class SystemData {
        public List<SystemUserData> Users { get; set; }
        public List<SystemConnection> Connections { get; set; }
        public List<SystemDevice> Devices { get; set; }
        public List<SystemChange> Changes { get; set; }
        public List<SystemClientId> ClientIds { get; set; }
        public List<SystemConstant> Constants { get; set; }
        /// <summary>
        /// Set on its own; the constructor leaves it at 0, and nothing here ties it to
        /// Connections.Count.
        /// </summary>
        public int TotalConnectionsCount { get; set; }

        /// <summary>
        /// Every list starts empty, never null, so callers can add to it or loop over it right
        /// away.
        /// </summary>
        public SystemData() {
            Users = new List<SystemUserData>();
            Connections = new List<SystemConnection>();
            Devices = new List<SystemDevice>();
            Changes = new List<SystemChange>();
            ClientIds = new List<SystemClientId>();
            Constants = new List<SystemConstant>();   
        }

    }

    public class SystemConstant {
        public string Name { get; set; }
        public string Value { get; set; }
    }

    public class SystemClientId {
        public string ClientId { get; set; }
        public string UserName { get; set; }
        public string ApplicationName { get; set; }
        public int ConnectionId { get; set; }
        public string DeviceId { get; set; }
        public string FromDate { get; set; }
        public string Timestamp { get; set; }
    }

    public class SystemChange : Change {
        public string ClientId { get; set; }
        public string User { get; set; }
        public string UDate { get; set; }
    }

    /// <summary>
    /// Adds server-side account fields, among them the stored password and the failed login count,
    /// to the UserData that is sent to clients.
    /// </summary>
    public class SystemUserData : UserData {
        public int FailedLoginAttempts { get; set; }
        public string Password { get; set; }
        public bool PortalActive { get; set; }
        public string PortalCode { get; set; }
        public bool PortalCount { get; set; }
        public string Group { get; set; }   // Cloud
        public string Latitude { get; set; }
        public string Longitude { get; set; }
        public string SyncContacts { get; set; }
        public int TimeoutInMinutes { get; set; }

        /// <summary>
        /// A public field, not a property, and it stays null until a dictionary is assigned to it.
        /// </summary>
        public Dictionary<string, object> OtherValues;
    }

    public class SystemConnection {
        public string UserName { get; set; }
        public string DebugFile { get; set; }
        public string ApplicationName { get; set; }
        public bool IsActive { get; set; }
    }

    public class SystemDevice : UserDevice {
        public bool Approved { get; set; }
    }
}
