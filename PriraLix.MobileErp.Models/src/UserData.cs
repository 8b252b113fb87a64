using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace PriraLix.MobileErp.Models {
    /// <summary>
    /// Used to transfer users and their devices from server
    /// </summary>
    [DataContract] 
    public class UserData {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string PhoneNumber { get; set; }

        [DataMember]
        public bool IsActive { get; set; }
        /// <summary>
        /// Internal and without DataMember, so it is never part of the data contract and is lost
        /// when a UserData is serialized and read back.
        /// </summary>
        internal bool origActive { get; set; }

        /// <summary>
        /// Public setter and getter for origActive, which other assemblies can reach only through
        /// these, since the property itself is internal.
        /// </summary>
        public void setOrigActive(bool value) {
            origActive = value;
        }
        public bool getOrigActive() {
            return origActive;
        }

        [DataMember]
        public string LastActivityTimestamp { get; set; }

        // To support android 
        [DataMember]
        public string PasswordHint { get; set; }

        /// <summary>
        /// Only says whether a password is set; the password itself is not part of this contract.
        /// </summary>
        [DataMember]
        public bool HasPassword { get; set; }    // Flag to indicate whether user enter a password in his settings

        [DataMember]
        public string AppName { get; set; }      // user app name

        //client only
        [DataMember]
        public string ActivityRows { get; set; }

        // User is a partner
        [DataMember]
        public bool IsPartner { get; set; }

        /// <summary>
        /// Sent with every user whether or not the bizapp is in use.
        /// </summary>
        [DataMember]
        public bool BizFlag { get; set; }  // specific to bizapp

        // OIDC
        [DataMember]
        public string OidcId { get; set; }
    }

    /// <summary>
    /// Users for one Priority company
    /// </summary>
    [DataContract]
    public class UserList {
        [DataMember]
        public List<UserData> Users { get; set; }
        [DataMember]
        public string CompanyCode { get; set; }     // Cloud

        [DataMember]
        public OidcDefs OidcDefs { get; set; }
    }

    /// <summary>
    /// User-specific oidc definition returned to client from server
    /// when user logs into Mob4Erp
    /// </summary>
    [DataContract]
    public class OidcDefs {
        [DataMember]
        public string BaseUrl { get; set; }

        /// <summary>
        /// Virtual, the only member of OidcDefs that a derived class can override.
        /// </summary>
        [DataMember]
        public virtual string Scopes { get; set; }

        [DataMember]
        public string ClientId { get; set; }

        [DataMember]
        public string IdentClaimType { get; set; }

        /// <summary>
        /// Only 1 and 2 have a meaning stated here; any other value is carried as it is.
        /// </summary>
        [DataMember]
        public int TokenType { get; set; }     // 1 = access token; 2 = id token
    }

    // OidcDefs returned as server definitions

    public class OidcClaim {
        public string Type { get; set; }
        public string Value { get; set; }
    }

    /// <summary>
    /// Claims has no DataMember and the class has no DataContract of its own, so data contract
    /// serialization does not carry the claims.
    /// </summary>
    public class SrvOidcDefs : OidcDefs {
        public List<OidcClaim> Claims { get; set; }
    }

    // OidcDefs returned by server to user

    [DataContract]
    public class UserOidcDefs : OidcDefs {
        // user oidc id
        [DataMember]
        public string OidcId { get; set; }
    }
}
