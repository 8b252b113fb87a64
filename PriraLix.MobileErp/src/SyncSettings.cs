/*
 * Builds the sync settings page: change log, auto sync, calendar sync, contacts sync and
 * sync-on-connection toggles. The command list is built once in the constructor. The contacts
 * command's title carries a synced/total count that is refreshed whenever a
 * SendContactsSyncEventName message is published. SyncCmd turns calendar or contacts sync on or
 * off: it asks for permission, updates the per-account preference key, adds or removes the device
 * account, and flips the command's icon. A separate in-progress flag for each kind ignores
 * repeated taps until the current run ends. Unsubscribe should be called when the page is
 * discarded, to detach the messaging handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace PriraLix.MobileErp
{
    public class SyncSettings : AdvancedSettings
    {
        internal const string SyncSettingsNotTranslatedName = "sync_settings_label";
        internal const string backgroundSyncNotTranslatedName = "background_sync_label";
        internal const string BackgroundSyncStateKey = "BackgroundSyncStateKey";
        internal const string BackgroundSyncRateStateKey = "BackgroundSyncRateStateKey";
        internal const string SendContactsSyncEventName = "SendContactsSyncEventName";
        public const int BackgroundSyncRateDefaultValue = 60;
        private const string syncContactsLabel = "contacts_sync";
        private const int maxRateValue = 24 * 60;
        public const int MinRateValue = 10;
        /// <summary>
        /// Reentrancy guards for SyncCmd, one per kind, so a calendar toggle and a contacts toggle
        /// can run at the same time but neither can overlap itself.
        /// </summary>
        private bool calendarSyncInProgress = false;
        private bool contactsSyncInProgress = false;
        public static string SyncSettingsName => Translate.getTranslation(SyncSettingsNotTranslatedName);
        public static string BackgroundSyncName => Translate.getTranslation(backgroundSyncNotTranslatedName);

        public SyncSettings()
        {
            Title = SyncSettingsName;
            IsMainMenu = false; //2018.1 added
            HasFavoriteMenu = false; //2019.1
            IgnoreDesignMode = true;
            Name = "Sync";
            Commands = getCommands();
            // Unsubscribing first means this instance never holds two handlers for the event.
            MessagingCenter.Unsubscribe<Object>(this, SendContactsSyncEventName);
            MessagingCenter.Subscribe<Object>(this, SendContactsSyncEventName, (sender)
                =>
            {
                updateSyncContactsCmd();
            });
        }
        private List<CommandLink> getCommands()
        {
            var cmlList = new List<CommandLink>();
            // 2019.1 Bug fix: don't show change log if we don't have a real connection, i.e. when Connection.Inactive = true
            if (Connection.HasActiveConnection)   
            {
                // The change log needs an active connection. It is also shown for an invalid one
                // unless the current screen is the connections list.
                if (Connection.IsActiveAndValid 
                    || !(App.INSTANCE.CurrentViewModel is ConnectionsViewModel)) // the case if we return from ConnectionsViewModel and have a valid connection, e,g, Dec 2018
                {
                    cmlList.Add(new CommandLink("ChangeLog"));
                }
            }

            cmlList.Add(createCommand(AutoSyncStateKey, "auto_sync_label"
        , getOkCancelIcon(AutoSyncStateKey, false), () =>
        {
            updateCommand(AutoSyncStateKey);
        }));
            if (Calendar.MaySync())
            {
                // Calendar sync is offered on Android only from OS version 5.0; other platforms
                // skip the version check.
                if (Device.RuntimePlatform != Device.Android || DependencyService.Get<ISystemMethods>().CheckOSVersion(5, 0))
                {
                    cmlList.Add(createCommand(SyncCalendarCmd, "calendar_sync"
            , getOkCancelIcon(SyncCalendarStateKey(), false, SyncCalendarCmd), async() => await SyncCmd(true)));
                }
            }
            if (Contact.MaySync())
            {
                // Unlike the calendar check, this version check applies on every platform.
                if (DependencyService.Get<ISystemMethods>().CheckOSVersion(5, 0))
                {
                    string syncCount = calculateSynchedContacts();
                    var cmd = createCommand(SyncContactsCmd, syncContactsLabel
                                    , getOkCancelIcon(SyncContactStateKey(), false, SyncContactsCmd), async () => await SyncCmd(false)); //2018.2 added SyncContactsCmd
                    // The title is replaced with the count text so the command shows progress from
                    // the start.
                    cmd.Title = syncCount;
                    cmlList.Add(cmd);
                }
            }

            cmlList.Add(createCommand(SyncOnConnectionKey, "sync_on_connection"
                , getOkCancelIcon(SyncOnConnectionKey, false), 
                 () =>
                {
                    SyncOnConnectionCmd();
                }));

            return cmlList;
        }

        private void updateSyncContactsCmd(bool justStarted = false)
        {
            // Does nothing when the contacts command was not added, for example when contact sync
            // is not permitted or the OS is too old.
            var cmd = Commands.FirstOrDefault((c) => SyncContactsCmd.Equals(c?.Name));
            if (cmd == null)
            {
                return;
            }
            cmd.Title = calculateSynchedContacts(justStarted);
        }
        /// <summary>
        /// With sync off, returns the plain label; right after starting, returns the label plus
        /// "please wait". Otherwise it shows synced/total, where synced is total minus the contacts
        /// still pending in the table. Example: 200 device contacts with 50 rows left gives
        /// "(150/200)".
        /// </summary>
        internal static string calculateSynchedContacts(bool justStarted = false)
        {
            string tranSyncContacts = Translate.getTranslation(syncContactsLabel);
            if (SyncContactState)
            {
                if (justStarted)
                {
                    return tranSyncContacts + ", " + Translate.getTranslation("please_wait_label"); //2019.3
                }
                int total = Contact.AllContactsCount;
                // A zero or negative cached count falls back to counting all device contacts.
                if(total <= 0)
                {
                    total = Contact.getAllContacts().Count;
                }
                int synced = justStarted ? 0 : total - Contact.GetContactsFromTable().Count;
                return tranSyncContacts + $" ({synced}/{total})";
            }
            return tranSyncContacts;
        }

        public static bool SyncOnConnection => Preference.GetState(SyncOnConnectionKey);

        private void SyncOnConnectionCmd()
        {
            updateCommand(SyncOnConnectionKey);
        }

        private void addRemoveBackgroundSyncRateCommand(List<CommandLink> list, bool add)
        {
        }

        private void backgroundSyncCommand()
        {
        }

        public static string SyncContactStateKey()
        {
            // The key is prefixed with the account name, so the stored state is kept separately
            // per account.
            return Calendar.AccountName() + SyncContactsCmd;
        }

        public static bool SyncContactState => Preference.GetState(SyncContactStateKey(), false, SyncContactsCmd); //keyPostFix: SyncContactsCmd, //2018.2

        public static bool SyncCalendarState => Preference.GetState(SyncCalendarStateKey()
            , false, SyncCalendarCmd); //keyPostFix: SyncCalendarCmd ); //2018.2

        public static string SyncCalendarStateKey()
        {
            return Calendar.AccountName() + SyncCalendarCmd;
        }

        /// <summary>
        /// Toggles calendar sync (is_calendar = true) or contacts sync (false) based on the current
        /// stored state. Every return path clears the matching in-progress flag.
        /// </summary>
        protected async Task SyncCmd(bool is_calendar)
        {
            if (is_calendar)
            {
                if (calendarSyncInProgress)
                {
                    return;

                }
                calendarSyncInProgress = true;
            } else
            {
                if (contactsSyncInProgress)
                {
                    return;
                }
                contactsSyncInProgress = true;
            }
            string key = is_calendar ? SyncCalendarStateKey() : SyncContactStateKey();

            if (!await Contact.AskPermission(is_calendar))
            {
                disableSyncInProgress(is_calendar);
                return;
            }

            // Enabling path: the icon and stored state are changed first, then the account is
            // added, and both are rolled back if that fails.
            if (!(is_calendar ? SyncCalendarState : SyncContactState))
            {
                switchCommandState(is_calendar);
               
                Preference.UpdateState(key);
  
                if (!is_calendar)
                {
                    updateSyncContactsCmd(true);
                }
                // Adds the device account on Android for both kinds, and on other platforms only
                // for contacts.
                if ((Device.RuntimePlatform == Device.Android || !is_calendar) && !Contact.AddAccount(Calendar.AccountName())) //2019.1 2019.3 Bug fix Last time , 2019.3 - Bug fix - android hebrew - problem in error when not supporting extended characters and not using guid 
                {
                    disableSyncInProgress(is_calendar);
                    await App.INSTANCE.ShowErrorAndWait((Device.RuntimePlatform == Device.Android) ? TranslateExtensions.translateDictKey("cant_add_account_android") : TranslateExtensions.translateDictKey("cant_add_account_ios"), true, "message_title"); //2019.1 2019.3 Bug fixes
                    Preference.UpdateState(key, false); //2019.3 - if we failed then mark as not synced and don't sync and show error
                    if (!is_calendar)
                    {
                        updateSyncContactsCmd(false);
                    }

                    switchCommandState(is_calendar);
                    return;
                }
                if (is_calendar) {
                    await Calendar.SyncTasks();
                    await App.INSTANCE.ShowErrorAndWait(TranslateExtensions.translateDictKey("calendar_name") + " " + Calendar.AccountName());
                }
                else
                {
                    // Contact import is started without awaiting, so the in-progress flag is
                    // cleared while the import may still be running. Progress is reported through
                    // the count title.
                    Task.Run(() => Contact.AddAllContacts()); //2019.1 - Done in thread because might take few minutes in first sync since need to get all contact
                }
            }
            else
            {
                if (is_calendar)
                {
                    // Disabling needs confirmation; declining leaves the state and icon unchanged.
                    if (await App.INSTANCE.ShowWarningAndWait(TranslateExtensions.translateDictKey("calendar_cancelsync")))
                    {
                        if (await Calendar.CalendarDelete())
                        {
                            // The stored state is switched off below even when the calendar delete
                            // fails; only the message differs.
                            await App.INSTANCE.ShowErrorAndWait(TranslateExtensions.translateDictKey("calendar_canceledsync"));
                        }
                        else
                        {
                            await App.INSTANCE.ShowErrorAndWait(TranslateExtensions.translateDictKey("calendar_cancelsyncfailed"));
                        }
                    }
                    else
                    {
                        disableSyncInProgress(is_calendar);
                        return;
                    }
                }
                else
                {
                    if (await App.INSTANCE.ShowWarningAndWait(TranslateExtensions.translateDictKey("contacts_cancelsync")))
                    {
                        // If deleting the account's contacts fails, the method stops with sync
                        // still marked on.
                        if (!Contact.DeleteContacts(Calendar.AccountName()))
                        {
                            disableSyncInProgress(is_calendar);
                            return;
                        }
                    }
                    else
                    {
                        disableSyncInProgress(is_calendar);
                        return;
                    }
                }
                // 2019.3 - we need to check the other sync because on Android an account can't be deleted if the other sync still exists
                Preference.UpdateState(key);
                if (!is_calendar)
                {
                    updateSyncContactsCmd(false);
                }

                switchCommandState(is_calendar);
                if (Device.RuntimePlatform == Device.Android)
                {
                    // The key variable is reused here to hold the other kind's state key.
                    key = is_calendar ? SyncContactStateKey() : SyncCalendarStateKey();
                    if (!Preference.GetState(key))
                    {
                        // The shared account is removed only when the other kind's sync is also
                        // off.
                        Contact.DeleteAccount(Calendar.AccountName());
                    }
                }
            }
            disableSyncInProgress(is_calendar);
        }
        private Command switchCommandState(bool is_calendar)
        {
            var cmd = Commands?.FirstOrDefault(c => (c != null) && (c.Name?.Equals(is_calendar ? SyncCalendarCmd : SyncContactsCmd) ?? false));
            if (cmd != null)
            {
                // Flips the icon between cancel_mark and ok_mark; any other icon becomes
                // cancel_mark. Returns the command, or null if it is not in the list.
                cmd.Icon = "cancel_mark".Equals(cmd.Icon) ? "ok_mark" : "cancel_mark";
            }
            return cmd;
        }
        private void disableSyncInProgress(bool is_calendar)
        {
            if (is_calendar)
            {
                calendarSyncInProgress = false;
            }
            else
            {
                contactsSyncInProgress = false;
            }
        }
        // 2019.3 added this to avoid error when calling destructor after unsubscibe in Dispose
        internal void Unsubscribe()
        {
            MessagingCenter.Unsubscribe<Object>(this, SendContactsSyncEventName);
        }
    }
}
