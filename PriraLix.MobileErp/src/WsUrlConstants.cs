using System;

namespace PriraLix.MobileErp
{
    public static class WsUrlConstants
    {
        /// <summary>
        /// The portal address set in the PRIRALIX_PORTAL_URL environment variable, or null.
        /// </summary>
        static string portalSetting => Environment.GetEnvironmentVariable("PRIRALIX_PORTAL_URL") is string url && url.Length > 0 ? url.TrimEnd('/') : null;

        /// <summary>
        /// The portal address set in PRIRALIX_PORTAL_URL; the published portal address only when
        /// nothing is set.
        /// </summary>
        public static string PortalUrl => portalSetting ?? Models.PortalConnectionData.PortalUrl;

        /// <summary>
        /// The file the network check times: docs/download.txt at the PRIRALIX_PORTAL_URL server;
        /// the published file only when nothing is set.
        /// </summary>
        public static string DownloadTimeUrl => portalSetting is string url ? url + "/docs/download.txt" : "https://downloads.example/docs/download.txt";
    }
}
