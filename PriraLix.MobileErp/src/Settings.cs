/*
 * Builds the application settings menu as a list of system commands, each pairing a name, a
 * translated title, an icon and an action. The default constructor adds commands according to
 * debug mode, connection state, platform, start parameters and available tables. The second
 * constructor shows a caller-supplied command list; StartCustomSettings and the app-size screen
 * use it. The static members run the periodic version check and the pruning of old changes, switch
 * the language, and read the stored flag for showing commands to users.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Concurrent;
using PriraLix.MobileErp.Models;
using Xamarin.Forms;
using TableField = PriraLix.MobileErp.Models.DataModel.TableField;

namespace PriraLix.MobileErp
{
    public class Settings : Menu
    {
        /// <summary>
        /// Minimum age, in days, of the last stored version check before an automatic check runs
        /// again.
        /// </summary>
        private const int checkVersionDays = 7;
        internal const string BigLabel = "big";
        internal const string NormalLabel = "normal";
        internal const string SmallLabel = "small";
        private PopupMenuModel languagePopup;

        private const string ShowCommandNameString = "ShowCommandNameString"; 
        private const string showCommandsForUser = "ShowCommandsForUser";
        private const string showCommandsForUserTranslation = "debug_show_command_to_user";

        /// <summary>
        /// Preference key that holds the date of the last version lookup that got a server answer.
        /// </summary>
        public const string CheckVersionStateKey = "CheckVersionStateKey"; 

        /// <summary>
        /// Commands appear in the order they are added below, so moving a call moves its menu
        /// entry.
        /// </summary>
        public Settings()
        {
            Title = Translate.getTranslation("app_settings");
            HasFavoriteMenu = false;
            IgnoreDesignMode = true;

            // Only server debug mode offers database export and the two command-display toggles.
            if (App.IsServerDebugMode)
            {
                addSystemCommand("ExportDB", "export_db_label", "export_db", async () => { await Logger.ExportDB(); });

                // After the toggle flips, the entry's icon is refreshed to show the new state.
                addSystemCommand(ShowCommandNameString, "show_command_name_dbg", GetOkCancelIconForState(App.ShowCommandInDebugMode), () =>
                {
                    App.UpdateShowCommandInDebugState();
                    var c = Commands.FirstOrDefault(a => a.Name.Equals(ShowCommandNameString));
                    if (c != null)
                        c.Icon = GetOkCancelIconForState("ShowCmdState");
                });
                //Only for debug mode
                addSystemCommand(showCommandsForUser, showCommandsForUserTranslation, GetOkCancelIconForState(showCommandsForUser), () =>
                {
                    updateShowCommandsToUser();
                });
            }

            if (Connection.HasActiveConnection)
            {
                // Connection list and password change are offered when the connection is valid, or
                // when the current page is not the connection list.
                if (Connection.IsActiveAndValid ||
                    !(App.INSTANCE.CurrentViewModel is ConnectionsViewModel))
                {
                    addSystemCommand("ConnectionList", "connection_list_lable", "connection",
                        async () => { await App.INSTANCE.NavigateTo<ConnectionsViewModel>(this); });
                    var cnl = new CommandLink("ChangePasswordCmd");
                    // Password change is added only when the ChangePasswordCmd link resolves to a
                    // non-empty title.
                    if (!string.IsNullOrEmpty(cnl.Title)) addSystemCommand(cnl.Name,cnl.Title,cnl.Icon, async () => await new ChangePasswordAction().Present());
                }
            }

            addSystemCommand("Display", "display_settings", "displayIcon", async () => { await new DisplaySettings().Present(); });

            addSystemCommand("Notifications", "notifications_label", "notify", async () => { await App.INSTANCE.NavigateTo<NotificationsViewModel>(null); });

            // The network check needs an active connection that reports a server version, and
            // DisplayHandleNetworkError must also allow it.
            if (Connection.HasActiveConnection && !string.IsNullOrEmpty(Connection.ActiveConnection.ServerVersion) && CheckNetworkSettings.DisplayHandleNetworkError())
                addSystemCommand("NetworkCheck", "network_check_menu", "internetIcon", async () => { await new CheckNetworkSettings(Connection.IsActiveAndValid ? Connection.ActiveConnection : null).Present(); });

            addSystemCommand("BugReport", "send_bug_report_label", "bugreport", async () => await Logger.SendBugReport(true));

            addSystemCommand("FavoritesMenu", "organize_favorites", "favorites", async () => { await App.INSTANCE.NavigateTo<FavoritesViewModel>(null); });

            // The windows list is offered only on UWP.
            if (Device.RuntimePlatform == Device.UWP)
                addSystemCommand("AppWindowsMenu", "app_windows_list", "windowsIcon", async () => { await App.INSTANCE.NavigateTo<InstancesListViewModel>(null); });

            addSystemCommand("Sync", "sync_settings_label", "sync", async () => { await syncSettings(); });

            // Advanced settings appear only when the RestrictAdvanced start parameter reads 0.
            if (App.getParamFromStartCommand<int>("RestrictAdvanced", false) == 0)
                addSystemCommand("Advanced", "advanced_label", "advanced", async () => { await advancedSettings(); });

            if (BaseTable.TableExists("UserGuides"))
                addSystemCommand("UserGuides", "user_guides", "userGuide", async () => { await openUserGuidesList(); });

            addSystemCommand("About", "about_label", "about", async () => { await App.INSTANCE.NavigateTo<AboutViewModel>(this); });
        }

        /// <summary>
        /// Adds no system commands; the supplied list becomes the menu as it is.
        /// </summary>
        public Settings(string title, List<CommandLink> commands = null)
        {
            IgnoreDesignMode = true;
            HasFavoriteMenu = false;
            Title = title;
            Commands = commands;
        }

        public static async Task AppSizeSettignsAsync(bool onlyToolbar = false)
        {
            // Two entries, normal size and big size, for either the toolbar or the whole
            // application.
            var pCmds = new List<CommandLink> {createAppSizeCommand(onlyToolbar, false), createAppSizeCommand(onlyToolbar, true)};
            await StartCustomSettings(Translate.getTranslation(onlyToolbar ? "toolbar_size_label" : "app_size_label"), pCmds);
        }

        public static async Task StartCustomSettings(string title, List<CommandLink> commands)
        {
          // A missing title or command list is logged, and no page opens.
          if (string.IsNullOrEmpty(title) || commands == null)
          {
                var reason = string.IsNullOrEmpty(title) ? "empty title" : commands == null ? "empty commands" : string.Empty;
                Logger.AddMessageToLog("Trying to start custom settings with " + reason);
                return;
            }
            await new Settings(title, commands).Present();
        }

        private static CommandLink createAppSizeCommand(bool onlyToolbar, bool big)
        {
            // Only the entry matching the current size gets the check icon. Example: if the app
            // size is big, the big entry shows the icon and the normal entry shows none.
            var isBig = onlyToolbar ? ToolbarView.ToolbarViewSizeIsBig : ToolbarView.ApplicationSizeIsBig;
            var n = big ? BigLabel : NormalLabel;
            n = Translate.getTranslation(n);
            return new CommandLink
            {
                Name = n,
                Title = n,
                MenuItemIcon = isBig == big ? GetOkCancelIconForState(true) : string.Empty,
                MenuItemCommand = new Xamarin.Forms.Command(async r =>
                {
                    // Stores the chosen size, then awaits App.Restart.
                    ToolbarView.SetBarHeightSize(onlyToolbar, big);
                    await App.Restart();
                }),
            };
        }

        private async Task syncSettings()
        {
            await App.INSTANCE.NavigateTo<MenuViewModel>(new SyncSettings());
        }

        private async Task advancedSettings()
        {
            await App.INSTANCE.NavigateTo<MenuViewModel>(new AdvancedSettings());
        }

        private void addCommand(string name)
        {
            Commands.Add(new CommandLink(name));
        }

        private void addSystemCommand(string name, string title_key, string icon, System.Action a)
        {
            Commands.Add(createCommand(name, title_key, icon, a));
        }

        public static void DeleteOldChanges()
        {
            // Without a valid connection nothing is deleted.
            if (!Connection.IsActiveAndValid) return;
            string siteTime;
            var serverTime = DateTime.UtcNow;
            // The cutoff is one month before the current UTC time, written as yyyy-MM-dd HH:mm:ss
            // for the SQL Datetime() call; Change rows with Status 8 and ExecutionLog rows at or
            // before it are deleted.
            serverTime = serverTime.AddMonths(-1);
            siteTime = serverTime.ToString("yyyy-MM-dd HH:mm:ss");
            //delete changes that are one month olde from device and server
            Connection.ActiveConnection.ExecuteNonQuery("delete from Change where Status = 8 and Timestamp <= Datetime('" + siteTime + "')");
            Connection.ActiveConnection.ExecuteNonQuery("delete from ExecutionLog where StartTime <= Datetime('" + siteTime + "')");
        }

        public static async Task CheckVersionCmd(bool byUser = false)
        {
            Logger.AddMessageToLog("App: CheckVersionCmd started");
            // Runs only on Android, and only without an enterprise configuration.
            if (Device.RuntimePlatform != Device.Android || App.HasEnterpriseConfiguration) return;

            // A manual check always goes on; an automatic one goes on only when the stored check
            // is at least checkVersionDays old.
            var useLastCheck = !byUser && !versionNeedsUpdate(CheckVersionStateKey);

            // When the check is due, the connectivity call's result decides whether to stop here.
            if (!useLastCheck)  //No connection
                useLastCheck = await WebServiceClient.ErrorIfNotConnected(byUser, !byUser);
            if (useLastCheck) return;

            // Old rows are pruned only on the paths that reach the version lookup.
            DeleteOldChanges(); //Should be called once in 7 days

            var sys = DependencyService.Get<ISystemMethods>();

            
            // The loading indicator appears only for a manual check, and the finally block hides
            // it even when the lookup throws.
            if(byUser)
               PopupMenu.ShowLoading(TranslateExtensions.translateDictKey("check_version_label"));
            VersionInfo v = null;
            try
            {
                

                // Sends a tab-separated description made of the app label, the platform name and
                // the device id.
                var pName = Device.RuntimePlatform == Device.iOS ? "IOS" : Device.RuntimePlatform == Device.Android ? "Android" : "Windows";
                var devId = DependencyService.Get<ISystemMethods>().DeviceId;
                var describe = "PriraLix Mobile4ERP\t" + pName + "\t" + devId;
                var ver   = await WebServiceClient.CheckVersion(describe, !byUser);
                v = ver;
                Logger.AddMessageToLog("App: CheckVersionCmd end");
            }
            catch (Exception e)
            {
                // A failed lookup is logged and leaves v null, which the main-thread block reports
                // only to a user who asked for the check.
                Logger.AddMessageToLog("Error while checking new version");
                Logger.AddErrorToLog(e);
            }
            finally
            {
                if (byUser)
                 PopupMenu.HideLoading();
            }

            // The result is handled on the main thread because it may show dialogs or raise a
            // notification.
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (v == null)
                {
                    if (byUser)
                        await App.INSTANCE.ShowErrorAndWait(TranslateExtensions.translateDictKey("cant_check_ver"));
                    return;
                }
                // Today's date is stored only when the server answered, so a failed lookup is
                // tried again on the next start.
                Preference.UpdateValue(CheckVersionStateKey, DateTime.Today.ToString());
                // Version compares part by part as numbers, not as text. Example: server 2.3.0
                // against installed 2.10.0 gives 3 < 10, so no update is offered.
                var curVer = sys.AssemblyVersion;
                // Compared as versions: an equal or lower server version means no update.
                if (new Version(v.Name) <= new Version(curVer))
                {
                    if (byUser) 
                     await App.INSTANCE.ShowErrorAndWait(TranslateExtensions.translateDictKey("latest_ver_message"), false);
                    return;
                }

                // A manual check asks the user before updating from v.Url; an automatic check only
                // raises an update notification.
                if (byUser)
                {
                  if (await App.INSTANCE.ShowWarningAndWait(string.Format(TranslateExtensions.translateDictKey("update_ver_message"), v.Name, v.Date)))
                    sys.UpdateApp(v.Url);
                }
                else
                         DependencyService.Get<INotificationManager>().CreateUpdateNotification();
                });
        }

        private static bool versionNeedsUpdate(string stateKeyName)
        {
            DateTime dt;
            var last = Preference.GetValue(stateKeyName);
            // If the stored value is missing or unparsable, dt stays at DateTime.MinValue, so the
            // check counts as due. Example: a check 8 days ago returns true, and one 6 days ago
            // returns false.
            DateTime.TryParse(last, out dt);
            return (DateTime.UtcNow - dt).Days >= checkVersionDays;
        }

        protected async Task changeLanguageCmd()
        {
            var cLang      = Translate.Locale;
            var cDirection = Translate.RTL;
            // The built-in locales come first, then the translation keys of the active connection.
            // Nothing removes duplicates, so a locale in both lists is shown twice.
            var translations = Translate.LocaleList.ToList();
            if (Connection.HasActiveConnection)
            {
                if (Connection.ActiveConnection?.AppTranslations != null) translations.AddRange(Connection.ActiveConnection.AppTranslations.Keys);
            }
            // Each entry's command stores its locale as the popup's ReturnValue, which Present
            // then returns.
            languagePopup = new PopupMenuModel(translations.Select(l => new Command { MenuItemTitle = (Title = new System.Globalization.CultureInfo(l).DisplayName), MenuItemCommand = new Xamarin.Forms.Command(() => { languagePopup.ReturnValue = l; }) }), Translate.getTranslation("choose_language_label"));
            var lang = (string) await languagePopup.Present();
            // A null result, meaning nothing was chosen, or the current locale changes nothing.
            if (lang != null && !lang.Equals(cLang))
            {
                ChangeLanguage(lang);
                languagePopup = null;
                await ToolbarView.GoHome();
                // The page cache is cleared only when the new language switches the text
                // direction.
                if (cDirection != Translate.RTL)
                    App.INSTANCE.ClearPageFreeList();
            }
        }

        internal static void ChangeLanguage(string newLocale)
        {
            // A null locale is ignored. Otherwise the cached date format is cleared before the
            // locale changes, and then the theme name is set again.
            if (newLocale != null)
            {
                BaseTable.DateFormat = null;
                Translate.Locale = newLocale;
                Theme.SetSeaThemeName();
            }
        }

        private async Task openUserGuidesList()
        {
            var l = new CommandLink("ListUserGuides");
            if (l != null)
                await l.Execute();
        }

        /// <summary>
        /// True only in server debug mode with the stored flag set; the flag defaults to false.
        /// </summary>
        public static bool ShowCommandsForUser => App.IsServerDebugMode && Preference.GetState(showCommandsForUser, false);

        private void updateShowCommandsToUser()
        {
            // Flips the stored flag and sets the entry's icon to match the new value.
            var newState = Preference.GetState(showCommandsForUser, false);
            Preference.UpdateState(showCommandsForUser, !newState);
            var c = Commands.FirstOrDefault(a => a.Name.Equals(showCommandsForUser));
            if (c != null)
                c.Icon = GetOkCancelIconForState(!newState);
        }
    }
}
