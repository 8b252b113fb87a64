/*
 * Message dialog models. The constructor translates the title and message, picks the buttons, and
 * pulls any web address out of the message. The address is exposed through WebAddressURL and
 * WebAddressText, with ContainsWebAddress set to true. The static URL helpers are also used
 * outside the class through GetUrlFromMessage and ContainsURL.
 */
using System;

namespace PriraLix.MobileErp
{
    public class PopupDialogModel : PopupBaseModel
    {
        const string httpString = "http://";
        const string httpsString = "https://";
        const string wwwString = "www.";
        const string htmlTag = "<html";
        const string htmlDocType = "<!DOCTYPE html";

        /// <summary>
        /// Calls removeWebAddress while building Message, so the URL fields are filled before
        /// construction ends.
        /// </summary>
        public PopupDialogModel(string message, bool isWarning = false, string title = "message_title", OkCancelMode buttonsMode = OkCancelMode.None, bool removeUrl = true)
        {
            if (string.IsNullOrEmpty(message))
            {
                Logger.AddMessageToLog("PopupDialog message is empty", false, false, false);
                message = string.Empty;
            }

            HasReturnTask = true;
            Title = Translate.getTranslation(title);
            Message = removeWebAddress(Translate.getTranslation(message), removeUrl);
            Position = PopupPosition.Center;
            IsWarning = isWarning;
            // When the mode's numeric value is 0, as with the default, a warning gets Ok alone and
            // any other dialog gets OkCancel. A non-zero mode is kept as passed.
            ButtonsMode = (int)buttonsMode == 0 ? (IsWarning ? OkCancelMode.Ok : OkCancelMode.OkCancel) : buttonsMode;
            Items = null;
        }

        public OkCancelBarCustomInfo ButtonsInfo { get; set; }

        /// <summary>
        /// The URL is always cut from the returned message, whatever removeFromMsg says. The flag
        /// only chooses what the link fields hold: with false, both fields hold the raw URL. With
        /// true, both are empty when network-error handling applies. Otherwise they hold the URL of
        /// the connection matched to that address and the translated "click_for_check" label.
        /// </summary>
        string removeWebAddress(string msg, bool removeFromMsg)
        {
            if (ContainsURL(msg))
            {
                var url = GetUrlFromMessage(msg);
                // Uses the connection matching the URL if one was found, otherwise the active
                // connection if any. Network-error handling is considered only when that
                // connection reports a server version.
                Connection conn = !string.IsNullOrEmpty(url) ? Database.GetConnectionByUrl(url) : (Connection.HasActiveConnection ? Connection.ActiveConnection : null);
                var displayHandleNetworkError = conn != null && !string.IsNullOrEmpty(conn.ServerVersion) && CheckNetworkSettings.DisplayHandleNetworkError(conn);
                WebAddressURL = !removeFromMsg ? url : displayHandleNetworkError ? string.Empty : Database.GetConnectionByUrl(url)?.URL;
                msg = removeUrl(msg, url);
                WebAddressText = !removeFromMsg ? url : displayHandleNetworkError ? string.Empty : Translate.getTranslation("click_for_check");
                ContainsWebAddress = true;
            }

            return msg;
        }

        string removeUrl(string msg, string textUrl)
        {
            if(string.IsNullOrEmpty(msg))
            {
                return msg;
            }
            
            if (!string.IsNullOrEmpty(textUrl))
            {
                msg = msg.Replace(textUrl, string.Empty);
            }
            else
            {
                var msgUrlStart = uriStartIndex(msg);
                if (msgUrlStart >= 0)
                {
                    msg = msg.Substring(0, msgUrlStart);
                }
            }

            return msg;
        }

        public string ShareText { get; internal set; }
        public string Message { get; private set; }
        public PopupPosition Position { get; private set; }
        public bool IsWarning { get; set; }
        public bool ContainsWebAddress { get; set; }
        public string WebAddressText { get; set; }
        public string WebAddressURL { get; set; }

        public OkCancelMode ButtonsMode { get; set; }

        /// <summary>
        /// Returns everything from the first address start to the end of the message, or an empty
        /// string when none is found.
        /// </summary>
        internal static string GetUrlFromMessage(string msg)
        {
            var urlStartIndex = uriStartIndex(msg);
            if(urlStartIndex >= 0)
            {
                return msg.Substring(urlStartIndex);
            }

            return string.Empty;
        }

        static int uriStartIndex(string msg)
        {
            if (string.IsNullOrEmpty(msg))
            {
                return -1;
            }

            var urlStart = msg.IndexOf(httpString);
            
            if (urlStart < 0)
            {
                urlStart = msg.IndexOf(httpsString);
            }

            if (urlStart < 0)
            {
                urlStart = msg.IndexOf(wwwString);
            }

            return urlStart;
        }

        /// <summary>
        /// Text holding an HTML tag or doctype never counts as containing a URL, so HTML content
        /// keeps its links.
        /// </summary>
        public static bool ContainsURL(string message)
        {
            if (string.IsNullOrEmpty(message))
            {
                return false;
            }

            return !message.Contains(htmlTag) && !message.Contains(htmlDocType) && (message.Contains(httpString) || message.Contains(httpsString) || message.Contains(wwwString));
        }

        public override Type GetViewModelType() => typeof(PopupDialogViewModel);
    }

    /// <summary>
    /// Passes mode 0 to the base, which runs its default button choice, then replaces ButtonsMode
    /// with the caller's mode. This lets a warning still get OkCancel.
    /// </summary>
    public class ManualButtonsPopupDialogModel : PopupDialogModel
    {
        public ManualButtonsPopupDialogModel(string message, bool isWarning = false, OkCancelMode buttonsMode = OkCancelMode.OkCancel) : base(message, isWarning, "message_title", OkCancelMode.None, true)
        {
            ButtonsMode = buttonsMode;
        }

        public override Type GetViewModelType() => typeof(ManualButtonsPopupDialogViewModel);
    }
}
