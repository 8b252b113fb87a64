/*
 * Supplies the display strings for an about screen, each read from Connection.ActiveConnection
 * every time its getter runs, so the values follow whichever connection is active. With no active
 * connection, the getters return "---" or an empty string instead of throwing. Version is the only
 * value built once, in the constructor.
 */
using System;
using Xamarin.Forms;

namespace PriraLix.MobileErp
{
    #region [ class: AboutViewModel ]

    public class AboutViewModel : BaseViewModel
    {
        public string Version { get; set; }

        const string emptyName = "---";

        public string ConnectionName
        {
            get
            {
                if (Connection.ActiveConnection == null)
                {
                    return emptyName;
                }
                // The translated format receives the name, the id and a line break as arguments 0,
                // 1 and 2, so the translation decides where the break falls.
                return string.Format(Translate.getTranslation("about_connection_name", decode:false), Connection.ActiveConnection.Name, Connection.ActiveConnection.Id, Environment.NewLine);
            }
        }

        public string LoginName
        {
            get
            {
                if (Connection.ActiveConnection == null)
                {
                    return emptyName;
                }
                return Connection.ActiveConnection.Login;
            }
        }

        public string ConnectionId
        {
            get
            {
                if (Connection.ActiveConnection == null)
                {
                    return string.Empty;
                }
                return Connection.ActiveConnection.Id;
            }
        }

        public string CompanyName
        {
            get
            {
                return getCompanyName();
            }
        }

        public string LastSyncTime
        {
            get
            {
                string s = Connection.ActiveConnection != null ? Connection.ActiveConnection.SyncTimestamp : string.Empty;
                if (string.IsNullOrEmpty(s))
                {
                    return emptyName;
                }
                // The stored timestamp must be exactly 14 digits (year, month, day, hour, minute,
                // second); any other non-empty value makes ParseExact throw a FormatException.
                return DateTime.ParseExact(s, "yyyyMMddHHmmss", Translate.CurrentCulture.DateTimeFormat).ToString(Translate.CurrentCulture.DateTimeFormat);
            }
        }

        public string CreditsLinkLabel
        {
            get
            {
                return Translate.getTranslation("press_to_see_license_link_label", decode: false);
            }
        }

        public AboutViewModel()
        {
            Title = Translate.getTranslation("about_label");
            HasFavoriteMenu = false;
            Version = DependencyService.Get<ISystemMethods>().Version + ", " + Translate.getTranslation("updated_on") + " " + App.LastVersionUpdateDate();
        }

        string getCompanyName()
        {
            if (Connection.ActiveConnection == null)
                return string.Empty;
            // For "a/b/c" the split gives three items and the second-to-last, "b", is returned;
            // "a/b" has only two items and yields an empty string.
            string[] items = Connection.ActiveConnection.URL?.Split('/');
            if (items == null || items?.Length <=2)
                return string.Empty;
            return items[items.Length - 2];
        }

    }

    #endregion
}
