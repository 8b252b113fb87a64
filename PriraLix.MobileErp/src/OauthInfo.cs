namespace PriraLix.MobileErp
{
    /// <summary>
    /// A connection's single sign-on settings, as the portal sends them (UserOidcDefs), plus the
    /// login manager that holds the tokens.
    /// </summary>
    public class OauthInfo : Models.UserOidcDefs
    {
        /// <summary>
        /// Redirect used when the connection still carries the sample Azure client id.
        /// </summary>
        public static string AzureAndroidRedirectUri = "msauth://com.priralix.mobile4erp/callback";

        public OauthLogin LoginManager { get; set; }
    }
}
