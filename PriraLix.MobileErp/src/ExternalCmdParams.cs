/*
 * Parses a colon-separated link into page, key, connection and company code, and reports through
 * IsValid whether the fields needed to open it are all present.
 */
using System;
using System.Linq;
using PriraLix.MobileErp.Models;

namespace PriraLix.MobileErp
{
    public class ExternalCmdParams
    {
        public bool ById { get; set; }
        public string ConnectionName { get; set; }
        public string PageName { get; set; }
        public string CommandName { get; set; }
        public string KeyValue { get; set; }
        public EntityType EntityType { get; set; }
        public string CustomerCode { get; set; }
        public string UserName { get; set; }
        public string CompanyCode { get; set; }

        /// <summary>
        /// Requires a key, a page and a connection, and an entity type of Record or Page.
        /// </summary>
        public bool IsValid
        {
            get
            {
                return !string.IsNullOrEmpty(KeyValue) && !string.IsNullOrEmpty(PageName) && !string.IsNullOrEmpty(ConnectionName)
                    && (EntityType == EntityType.Record || EntityType == EntityType.Page);
            }
        }

        /// <summary>
        /// An optional 8-character "priform#" or "priform@" prefix is removed first. For example,
        /// "priform#ORDERS:123:srv:port:C1" gives PageName "ORDERS", KeyValue "123", ConnectionName
        /// "srv:port" and CompanyCode "C1". With fewer than four parts it returns false and changes
        /// nothing, and parts beyond the fifth are ignored.
        /// </summary>
        public bool SetParams(string url)
        {
            if (url.StartsWith("priform#") || url.StartsWith("priform@"))
                url = url.Substring(8);

            var vals = url.Split(':');
            if (vals.Length < 4)
                return false;

            EntityType = EntityType.Page;
            PageName = vals[0];
            KeyValue = vals[1];
            // The connection name itself holds a colon, so its two parts are joined again.
            ConnectionName = vals[2] + ":" + vals[3];
            ById = true;
            CompanyCode = vals.Count() >= 5 ? vals[4] : string.Empty;            
            return true;
        }
    }
}
