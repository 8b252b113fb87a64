/*
 * Carries a command, an instance id and a title, and converts them to and from a launch URL.
 * ActivationUrl writes the three values as query parameters and escapes only the title. FromUrl
 * reads the same three keys back, so the parameter-name constants must match the keys written in
 * ActivationUrl.
 */
using System;

namespace PriraLix.MobileErp
{
    public class AppInstanceArgs
    {
        public const string newInstanceCmd = "newInstance";
        public const string openInstanceCmd = "openInstance";
        public const string instanceIdParam = "instanceId";
        public const string instanceTitleParam = "instanceTitle";
        public const string commandParam = "command";

        public string Id { get; set; } = string.Empty;

        public string Command { get; set; } = string.Empty;

        public string Title { get; set; } = string.Empty;

        public string ActivationUrl
        {
            get
            {
                return $"mobile4erp://launchApp?command={Command}&instanceId={Id}&instanceTitle={Uri.EscapeDataString(Title)}";
            }
        }

        /// <summary>
        /// The query is parsed once for each key. If the title key is missing, unescaping its null
        /// value throws and the exception is swallowed. The result then keeps the command and id
        /// already read and an empty title.
        /// </summary>
        public static AppInstanceArgs FromUrl(Uri uri)
        {
            var res = new AppInstanceArgs();
            try
            {
                res.Command = System.Web.HttpUtility.ParseQueryString(uri.Query).Get(commandParam);
                res.Id = System.Web.HttpUtility.ParseQueryString(uri.Query).Get(instanceIdParam);
                res.Title = Uri.UnescapeDataString(System.Web.HttpUtility.ParseQueryString(uri.Query).Get(instanceTitleParam));
            }
            catch (Exception)
            { }
            return res;
        }
    }
}
