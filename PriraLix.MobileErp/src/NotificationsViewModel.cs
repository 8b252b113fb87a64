/*
 * Backs a notifications settings menu whose toggle commands switch vibrate, beep, barcode vibrate,
 * barcode beep and close-notification states, each stored through Preference under a name ending
 * in "State". Each toggle runs updateState, which writes the state, refreshes the item's icon and,
 * for the two beep toggles, adds or removes a sound-choice item placed just after the toggle.
 * Sound items exist only on Android; choosing a sound stores its URI and rewrites the item title
 * to show a short sound name. Static members let other code read the enabled flags, play a
 * notification and store a sound chosen elsewhere.
 */
using Xamarin.Forms;
using System;
using PriraLix.MobileErp.Models;
using System.Collections.Generic;
using System.Linq;

namespace PriraLix.MobileErp
{
    public class NotificationsViewModel : MenuViewModel
    {
        private const string vibrateName = "Vibrate";
        private const string beepName = "Beep";
        private const string beepSoundName = "BeepSound";

        internal const string CallerPopupName = "CallerPopup";

        internal const string IncomingName = "Incoming";
        internal const string OutgoingName = "Outgoing";

        internal const string CloseNotificationsName = "CloseNotifications";

        /// <summary>
        /// These names serve both as start-command parameter names and, with StateKey appended, as
        /// preference keys, so BarcodeBeepEnabled reads "BarcodeBeepState".
        /// </summary>
        private const string barcodeBeep = "BarcodeBeep";
        private const string barcodeBeepSound = "BarcodeBeepSound";
        private const string barcodeVibrate = "BarcodeVibrate";
        public const string StateKey = "State";

        /// <summary>
        /// Passed to ISoundManager as the duration for both normal and barcode notifications.
        /// </summary>
        private const int normalVibrateDuration = 300;
        private static string _defaultSoundName;

        /// <summary>
        /// Default for the general vibrate and beep flags when nothing is stored, so scanner
        /// devices start with them on.
        /// </summary>
        private static bool autoEnabled => AdvancedSettings.IsBarcodeScannerOrDevice;

        public static bool VibrateEnabled =>
            isEnabled(vibrateName, autoEnabled);
        public static bool BeepEnabled => 
            isEnabled(beepName, autoEnabled);

        public static bool BarcodeBeepEnabled => isEnabled(barcodeBeep, false, true);
        public static bool BarcodeVibrateEnabled => isEnabled(barcodeVibrate, false, true);

        /// <summary>
        /// For barcode flags (isParams) a nonzero start-command parameter overrides the stored
        /// state: 1 means enabled and any other nonzero value disabled, so a value of 2 yields
        /// false. A zero parameter, or a non-parameter flag, falls back to the preference stateName
        /// + "State" with stateDefaultValue.
        /// </summary>
        private static bool isEnabled(string stateName, bool stateDefaultValue = false, bool isParams = false)
        {
            if (isParams && !string.IsNullOrEmpty(stateName))
            {
                var i = App.getParamFromStartCommand<int>(stateName, true);
                if (i != 0)
                    return i == 1;
                return Preference.GetState(stateName + StateKey, stateDefaultValue);
            }
            else
                return Preference.GetState(stateName + StateKey, stateDefaultValue);
        }

        /// <summary>
        /// Does nothing when no ISoundManager is registered for the platform, since
        /// DependencyService.Get then returns null.
        /// </summary>
        public static void MakeNotification(bool isBarcode = false)
        {
            var notificationS = DependencyService.Get<ISoundManager>();
            if (notificationS != null)
            {
                if (isBarcode)
                    notificationS.MakeBarcodeNotification(normalVibrateDuration);
                else
                    notificationS.MakeNotification(normalVibrateDuration);
            }
        }

        /// <summary>
        /// Each key equals the matching name plus StateKey, so the menu toggles write the same
        /// preferences the static flags read.
        /// </summary>
        private static string vibrateKey => "VibrateState";
        private static string beepKey => "BeepState";
        private static string barcodeVibrateKey => "BarcodeVibrateState";
        private static string barcodeBeepKey => "BarcodeBeepState";
        private static string closeNotificationsKey => "CloseNotificationsState";

        /// <summary>
        /// LinkOrder follows insertion order, so the order of these calls is the menu order. UWP
        /// shows only the beep toggle. Barcode toggles are listed only when the start command
        /// leaves their parameter at 0, because a nonzero value already fixes the flag.
        /// </summary>
        public override void Init(object args = null)
        {
            HasBackButton = true;
            HasFavoriteMenu = false;
            Items = new List<Command>();
            Title = Translate.getTranslation("notifications_label");
            if (Device.RuntimePlatform != Device.UWP)
                addSystemCommand(vibrateKey, "vibrate_label", getOkCancelIcon(vibrateKey, autoEnabled), () => updateState(vibrateKey), true);
            addSystemCommand(beepKey, "beep_label", getOkCancelIcon(beepKey, autoEnabled), () => updateState(beepKey));
            addSoundIfEnabled(beepKey);
            if (Device.RuntimePlatform != Device.UWP)
            {
                if (App.getParamFromStartCommand<int>(barcodeVibrate, true) == 0)
                    addSystemCommand(barcodeVibrateKey, "barcode_vibrate_name_label", getOkCancelIcon(barcodeVibrateKey, true), () => updateState(barcodeVibrateKey), true);
                if (App.getParamFromStartCommand<int>(barcodeBeep, true) == 0)
                {
                    addSystemCommand(barcodeBeepKey, "barcode_beep_name_label", getOkCancelIcon(barcodeBeepKey, true), () => updateState(barcodeBeepKey), true);
                    addSoundIfEnabled(barcodeBeepKey);
                }
                addSystemCommand(closeNotificationsKey, "close_notifications_label", getOkCancelIcon(closeNotificationsKey, true), () => updateState(closeNotificationsKey), true);
            }
        }

        /// <summary>
        /// Inserts the sound item directly after its toggle: if the beep toggle sits at index 1,
        /// the sound item goes to index 2. Returns without change off Android, on an empty name,
        /// when the flag is off or when the toggle is not in Items.
        /// </summary>
        private void addSoundIfEnabled(string name)
        {
            if (Device.RuntimePlatform != Device.Android || string.IsNullOrEmpty(name))
                return;
            var isBarcodeSound = barcodeBeepKey.Equals(name);
            if (isBarcodeSound ? BarcodeBeepEnabled : BeepEnabled)
            {
                var indx = Items.IndexOf(Items.FirstOrDefault(i => name.Equals(i.Name)));
                if (indx < 0)
                    return;
                indx++;
                var cmdName = isBarcodeSound ? barcodeBeepSound : beepSoundName;
                // The empty title key is replaced on the next line by the translated label with
                // the current sound name.
                var command = createCommand(cmdName, string.Empty, string.Empty, () => chooseSound(cmdName), false, indx);
                command.Title = getSoundNotificationTitle(isBarcodeSound);
                if (indx < Items.Count)
                {
                    Items.Insert(indx, command);
                    // Incrementing from the insert position bumps the new item and every later
                    // CommandLink by one LinkOrder, keeping later items behind it; entries that
                    // are not CommandLink keep their order.
                    for (; indx < Items.Count; indx++)
                        if (Items[indx] is CommandLink c)
                            c.LinkOrder++;
                }
                else
                    Items.Add(command);
            }
        }

        /// <summary>
        /// Builds a title such as "label (Chime)", with the short sound name from currentSoundUri
        /// or the translated default label.
        /// </summary>
        private string getSoundNotificationTitle(bool isBarcodeSound)
        {
            var t = Translate.getTranslation(isBarcodeSound ? "barcode_beep_sound_name_label" : "beep_sound_name_label");
            var cmdName = isBarcodeSound ? barcodeBeepSound : beepSoundName;
            return t + " (" + currentSoundUri(cmdName, true) + ")";
        }

        /// <summary>
        /// Translated on first use and cached in a static field for the rest of the process.
        /// </summary>
        private static string defaultSoundName => _defaultSoundName ?? (_defaultSoundName = Translate.getTranslation("default_label"));

        /// <summary>
        /// Empty sound names are ignored. If the notifications menu is the current view model, its
        /// sound item title is refreshed so the new name shows at once.
        /// </summary>
        public static void StoreSoundForCommand(bool isBarcode, string soundName)
        {
            var cmdName = isBarcode ? barcodeBeepSound : beepSoundName;
            if (!string.IsNullOrEmpty(soundName))
            {
                Preference.UpdateValue(cmdName + StateKey, soundName);
                if (App.INSTANCE?.CurrentViewModel is NotificationsViewModel notifVM)
                {
                    var command = notifVM.Items?.FirstOrDefault(i => cmdName.Equals(i.Name));
                    if (command != null)
                        command.Title = notifVM.getSoundNotificationTitle(isBarcode);
                }
            }
        }
        /// <summary>
        /// Returns the raw stored value, which may be a full URI, unlike the short name in the menu
        /// title.
        /// </summary>
        public static string CurrentSoundForCommand(bool isBarcode) => Preference.GetValue((isBarcode ? barcodeBeepSound : beepSoundName) + StateKey);

        private string currentSoundUri(string name, bool nameOnly = false)
        {
            var s = Preference.GetValue(name + StateKey);
            if (string.IsNullOrEmpty(s))
                s = defaultSoundName;
            else if (Device.RuntimePlatform == Device.Android)
            {
                if (nameOnly && s.Contains(soundTitle))
                {
                    string x = Uri.TryCreate(s, UriKind.Absolute, out var uri) ? uri.ToString() : s;
                    var indx = x.IndexOf(soundTitle) + soundTitle.Length;
                    var j = x.IndexOf('&', indx);
                    s = j < 0 ? x.Substring(indx) : x.Substring(indx, j - indx);
                }
                else
                {
                    if (nameOnly && Uri.TryCreate(s, UriKind.Absolute, out var uri))
                    {
                        var uriS = uri.ToString();
                        var indx = uriS.LastIndexOf('/');
                        // When the last '/' is at index 0 or is the final character, the last URI
                        // segment is used instead.
                        s = indx > 0 && indx + 1 < uriS.Length ? uriS.Substring(indx + 1) : uri.Segments.LastOrDefault()?.ToString();
                    }
                }
            }
            return s;
        }

        private const string soundTitle = "?title=";
        /// <summary>
        /// Passes the full stored URI to the platform dialogue; an empty result, such as a
        /// cancelled choice, leaves both preference and title unchanged.
        /// </summary>
        private void chooseSound(string name)
        {
            var isBarcodeSound = barcodeBeepSound.Equals(name);
            var s = DependencyService.Get<ISoundManager>();
            var newSoundUri = s.ShowSoundsDialogue(isBarcodeSound, currentSoundUri(name));
            if (!string.IsNullOrEmpty(newSoundUri))
            {
                Preference.UpdateValue(name + StateKey, newSoundUri);
                var command = Items.FirstOrDefault(i => name.Equals(i.Name));
                if (command != null)
                    command.Title = getSoundNotificationTitle(isBarcodeSound);
            }
        }

        protected override void InitToolbarItems()
        {
            base.InitToolbarItems();
        }

        /// <summary>
        /// LinkOrder is the 1-based position at the time of adding, so the first command gets 1 and
        /// the third gets 3.
        /// </summary>
        private void addSystemCommand(string name, string title_key, string icon, System.Action a, bool addSeparator = false)
        {
            var lo = Items.Count + 1;
            Items.Add(Menu.createMenuCommand(name, title_key, icon, a, addSeparator, lo));
        }

        private CommandLink createCommand(string name, string title_key, string icon, System.Action a, bool addSeparator, int order)
        {
            return new CommandLink()
            {
                Name = name,
                Title = Translate.getTranslation(title_key, false),
                CmdType = CommandType.SystemNotification,
                MenuItemCommand = new Xamarin.Forms.Command(a),
                Icon = icon,
                LinkOrder = order,
                AddSeparatorAfter = addSeparator
            };
        }

        /// <summary>
        /// The state is written before the icon and sound item are updated because both read it
        /// back.
        /// </summary>
        private void updateState(string name)
        {
            if (string.IsNullOrEmpty(name))
                return;
            Preference.UpdateState(name);
            setCommandIcon(name);
            addRemoveSoundCommand(name);
        }

        /// <summary>
        /// if Beep enabled, the sound menu item added, and removed if disabled
        /// </summary>
        /// <param name="name"></param>
        private void addRemoveSoundCommand(string name)
        {
            if (beepKey.Equals(name) || barcodeBeepKey.Equals(name))
            {
                var isBarcodeSound = barcodeBeepKey.Equals(name);
                var cmdName = isBarcodeSound ? barcodeBeepSound : beepSoundName;
                var soundCommand = Items.FirstOrDefault(i => cmdName.Equals(i.Name));
                bool isEnabled = Preference.GetState(name, false);
                if (isEnabled && soundCommand == null)
                    addSoundIfEnabled(name);
                else if (!isEnabled && soundCommand != null)
                    Items.Remove(soundCommand);
                // Reassigning Items with a copy gives anyone watching the Items property a new
                // list instance rather than only in-place edits.
                Items = new List<Command>(Items);
            }
        }


        /// <summary>
        /// The icon comes from Menu.GetOkCancelIconForState for the command name alone.
        /// </summary>
        private string getOkCancelIcon(string commandName, bool defaultState = false)
        {
            return Menu.GetOkCancelIconForState(commandName);
        }

        /// <summary>
        /// Names not found in Items are ignored.
        /// </summary>
        private void setCommandIcon(string name)
        {
            var command = Items.FirstOrDefault(c => name.Equals(c.Name));
            if (command != null)
            {
                command.Icon = getOkCancelIcon(name);
            }
        }

    }
}
