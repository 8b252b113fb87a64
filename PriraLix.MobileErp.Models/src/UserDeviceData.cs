/*
 * Describes one device of a user (owner name, id, model, version, token, integer type and
 * timestamp) plus integer document counters for several named periods. It also bundles user lists
 * and devices with an error text, so they travel together as one object.
 */
using System.Runtime.Serialization;

namespace PriraLix.MobileErp.Models {

    /// <summary>
    /// Device of a user
    /// </summary>
    public class UserDevice {
        [DataMember]
        public string UserName { get; set; }
        [DataMember]
        public string Id { get; set; }
        [DataMember]
        public string Model { get; set; }
        [DataMember]
        public string Version { get; set; }
        [DataMember]
        public string Token { get; set; }
        [DataMember]
        public int Type { get; set; }
        [DataMember]
        public string TimeStamp { get; set; }
        /// <summary>
        /// Plain integer counters, one per named period; this type only stores them and derives
        /// none of them.
        /// </summary>
        [DataMember]
        public int DocsQuarter { get; set; }
        [DataMember]
        public int DocsMonth { get; set; }
        [DataMember]
        public int DocsWeek { get; set; }
        [DataMember]
        public int Docs2DaysAM { get; set; }
        [DataMember]
        public int Docs2DaysPM { get; set; }
        [DataMember]
        public int DocsYesterdayAM { get; set; }
        [DataMember]
        public int DocsYesterdayPM { get; set; }
        [DataMember]
        public int DocsTodayAM { get; set; }
        [DataMember]
        public int DocsTodayPM { get; set; }
    }

    /// <summary>
    /// Order of devices and users for SortedUserDevicesList
    /// </summary>
    public class UsersAndDevices {
        // Users
        [DataMember]
        public UserList[] Users { get; set; }
        // Devices
        [DataMember]
        public UserDevice[] Devices { get; set; }

        /// <summary>
        /// Sits in the same object as the Users and Devices arrays, so one reply can hold both the
        /// data and an error text.
        /// </summary>
        [DataMember]
        public string ErrorMessage { get; set; }
    }
}
