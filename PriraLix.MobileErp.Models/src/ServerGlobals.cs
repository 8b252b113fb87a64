using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
#if __ANDROID__

using Android.OS;
using Android.Content;
using Android.Util;
using Android.Net;
#endif
using PriraLix.MobileErp.Models;

namespace PriraLix.MobileErp.Models {
    /// <summary>
    /// Server connection string may have 6 parts separated by "|" (Cloud)
    /// </summary>
    [DataContract]
    public class PortalConnectionData {

        public const string PortalUrl = "https://portal.example/service/PortalSrv.svc";

        [DataMember]
        public string Login { get; set; }

        [DataMember]
        public  string PasswordHint { get; set; }

        [DataMember]
        public bool HasPassword { get; set; }

        [DataMember]
        public string ConnectionId { get; set; }       // Cloud or on-premise

        [DataMember]
        public string ConnectionUrl { get; set; }      // For cloud: Mobile4Erp/service.svc where is what part - derived from CustomerCode;
                                                       // For on-premise - http://host:port/server.pubctrl.svc; 
        [DataMember]
        public string ConnectionName { get; set; }     // For cloud: Mobile4ERP/service.svc

        [DataMember]
        public string ChecksumHash { get; set; }       // For cloud: key 

        [DataMember] 
        public string AppName { get; set; }           // From Portal on-premise db

        [DataMember]
        public string ServerVersion { get; set; }

        [DataMember]
        public bool BizFlag { get; set; }             // From on-premise database

        [DataMember]
        public UserOidcDefs OidcDefs { get; set; }

        public ServerTypes serverType { get; set; }

        [DataMember]
        public string CustomerCode { get; set; }      // Cloud fields
    }

    /// <summary>
    /// Connection data received from PriraLix Portal
    /// </summary>
    [DataContract]
    public class PortalConnections {

        [DataMember]
        public string[] sns;        // Endpoint arn passed from app

        [DataMember]
        public string arch;

        // Response
        [DataMember]
        public bool SmsSent { get; set; }


        [DataMember]
        public string Message { get; set; }

        [DataMember]
        public string Timestamp { get; set; }

        [DataMember]
        public List<PortalConnectionData> Connections { get; set; }

        [DataMember]
        public string[] AdditionalData { get; set; }
    }
}
