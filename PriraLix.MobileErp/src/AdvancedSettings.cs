/*
 * Builds the "Advanced" settings menu and keeps its per-device and per-connection preferences. The
 * constructor asks getAdvancedCommands for a command list that depends on platform, server version
 * and connection state. Each command's handler opens a prompt or popup and writes the choice to
 * Preference. Static properties read those values back for the rest of the app. Keys are either
 * fixed strings or the active connection's name plus a suffix, so image size and gallery mode are
 * kept per connection. The barcode flag is cached in a static field that setBarcodeChar clears
 * after saving a new character.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using PriraLix.MobileErp.Models;

namespace PriraLix.MobileErp {
    [BasicCommand]
    public class AdvancedSettings : Menu {
        public const string BarcodeDeviceChar= "BarcodeCharacter";
        private const string pageGalleryState = "PageGalleryState";
        private const string pageImageSizeLabel = "page_image_size";
        internal const string SyncCalendarCmd= "SyncCalendar";
        internal const string SyncContactsCmd = "SyncContacts";
        protected const string SyncOnConnectionKey = "SyncOnConnectionKey";
        internal const string OpenAttachmentInBrowser = "OpenAttachmentInBrowser";
        private const string AutomaticAttachmentsAdd = "AutomaticAttachmentsAdd";
        private const string imageMaxFileSize = "ImageMaxFileSize";
        private const string imageSizeTitle = "max_image_size_title";
        private const string invalidSize = "invalid_size";
        private const string imageSizeInvalidSizeMsg = "image_size_invalid_size_msg";
        private const string maxFileSizeExceeded = "max_file_size_exceeded";
        public const int MinimumAllowedImageSizeInKb = 25;
        public const int KbConvertValue = 1024;
        public const string AnimationStateKey = "AnimationStateKey";
        public const string AutoSyncStateKey = "AutoSyncStateKey";
        /// <summary>
        /// Cached result of IsBarcodeScannerOrDevice; null means it must be recomputed on the next
        /// read.
        /// </summary>
        static bool? _isBarcodeScannerOrDevice = null;

        const string defaultNavigationAppKey= "defaultNavigationAppKey";
        public const string UsbSelectedDeviceSettingsStateKey = "UsbSelectedDeviceSettingsStateKey";
        public const string DefaultMailAppStateKey = "DefaultMailAppStateKey";
        public const string UWPDefaultMailApp = "Outlook";

        /// <summary>
        /// Registers the "SignOut" and "Exit" handlers in Command.BasicCommands under those names.
        /// The sign-out handler passes true, so it takes the full-wipe path in
        /// executeSignOutCommand.
        /// </summary>
        [BasicCommand]        
        public static void AddBasicCommands() {
            BaseCommandParameters baseCommandParameters1 = new BaseCommandParameters((Record r) => executeSignOutCommand(true), true, false);
            Command.BasicCommands["SignOut"] = baseCommandParameters1;
            BaseCommandParameters baseCommandParameters2 = new BaseCommandParameters((Record r) => App.INSTANCE.ConfirmExitAndCloseApp(true), true, false);
            Command.BasicCommands["Exit"] = baseCommandParameters2;
        }

        public AdvancedSettings() {
            this.Title = Translate.getTranslation("advanced_label");
            this.IsMainMenu = false;
            this.IgnoreDesignMode = true;
            this.HasFavoriteMenu = false;
            this.Name = "Advanced";
            // getAdvancedCommands runs before Commands is assigned, so code it calls must not look
            // commands up through Commands.
            this.Commands = this.getAdvancedCommands();
        }

        private List<CommandLink> getAdvancedCommands() {
            List<CommandLink> commandLinkList = new List<CommandLink>();
            // Each entry is added only on the platforms or states it applies to, and the list
            // order is the order they are added.
            if (Device.RuntimePlatform != "iOS")
                commandLinkList.Add(Menu.createCommand("ImageCache", "image_cache_title", "downloadIcon", (System.Action)(async () => await App.INSTANCE.NavigateTo<ImageCacheViewModel>(null))));
            // The image size limit can be set only with a valid active connection whose server
            // version fails the ServerVersionIsOrGreaterThan check.
            if (Connection.IsActiveAndValid && !Connection.ServerVersionIsOrGreaterThan("3.2.2"))
                commandLinkList.Add(Menu.createCommand("ImageMaxFileSize", "max_image_size_title", "cameraIcon", (System.Action)(async () => await this.setImageMaxFileSize())));
            if (Device.RuntimePlatform == "Android")
                commandLinkList.Add(Menu.createCommand(nameof(BarcodeDeviceChar), "barcode_setting_title", "barcode", (System.Action)(async () => {
                    await setBarcodeChar();
                })));
            // Reload and reset connection entries appear only when no app instance id is set.
            if (string.IsNullOrEmpty(App.AppInstanceId)) {
                commandLinkList.Add(this.createResetConnectionsCommand());
                commandLinkList.Add(this.createSignOutCommand(false));
            }
            if (Device.RuntimePlatform == "Android")
                commandLinkList.Add(Menu.createCommand(AdvancedSettings.defaultNavigationAppKey, "default_navigation_menu_label", "navigationIcon", (System.Action)(async () => await this.setNavigationDefaultApp())));
            // The created icon reads the stored state with a default of false, and
            // OpenAttachmentFileInBrowser also requires server debug mode.
            if (App.IsServerDebugMode)
                commandLinkList.Add(Menu.createCommand("OpenAttachmentInBrowser", "open_attachments_in_browser", AdvancedSettings.getOkCancelIcon("OpenAttachmentInBrowser", false, null), (System.Action)(() => this.updateCommand("OpenAttachmentInBrowser"))));
            if (Device.RuntimePlatform == "Android")
                commandLinkList.Add(Menu.createCommand(AdvancedSettings.UsbSelectedDeviceSettingsStateKey, "choose_usb_devices", "listMode", (System.Action)(async () => await AdvancedSettings.chooseUsbDevice())));
            if (Device.RuntimePlatform == "UWP") {
                // Created with an empty title and given the cmd directly, because Commands is not
                // assigned yet while the constructor builds this list.
                CommandLink cmd = Menu.createCommand(AdvancedSettings.DefaultMailAppStateKey, string.Empty, "vemail", (System.Action)(async () => await this.setDefaultMailApp()));
                this.updateMailCommandTitle(cmd);
                commandLinkList.Add(cmd);
            }
            commandLinkList.Add(Menu.createCommand("AutomaticAttachmentsAdd", "automatic_attachments_add", AdvancedSettings.getOkCancelIcon("AutomaticAttachmentsAdd", false, null), (System.Action)(() => this.updateCommand("AutomaticAttachmentsAdd"))));
            return commandLinkList;
        }

        private CommandLink createResetConnectionsCommand() {
            return new CommandLink {
                Name = "ReloadConnections",
                Icon = "reload",
                MenuItemTitle = Translate.getTranslation("reload_connections"),
                MenuItemCommand = new Xamarin.Forms.Command((System.Action)(async () => await ConnectionsViewModel.ReloadConnections())),
                CmdType = Models.CommandType.Function,
                IsPrimary = true
            };            
        }

        private CommandLink createSignOutCommand(bool fromCommands) {
            return new CommandLink {
                Name = "LoadConnections",
                Icon = "reset",
                MenuItemTitle = Translate.getTranslation("reset_icon_title"),
                MenuItemCommand = new Xamarin.Forms.Command((System.Action)(async () => await executeSignOutCommand(fromCommands))),
                CmdType = Models.CommandType.Function,
                IsPrimary = true
            };
        }

        /// <summary>
        /// When fromCommands is true, sign-out is refused while the active connection has pending
        /// changes or any errors; the user is sent to the changes view instead. Otherwise all
        /// connection databases and stored files are removed before exiting. When fromCommands is
        /// false, RemoveConnectionsCmd decides, and a false result cancels the whole sign-out.
        /// </summary>
        private static async Task executeSignOutCommand(bool fromCommands) {
            if (fromCommands) {
                if (Connection.IsActiveAndValid &&
                    (Connection.ActiveConnection.ChangesPending() || Connection.ActiveConnection.AllErrors?.Count > 0)) {
                    await Sync.NavigateToChanges(TranslateExtensions.translateDictKey("pending_changes_in_signout_action"));
                    return;
                }
                await ConnectionsViewModel.DeleteAllDB(Database.Connections, true);
                DependencyService.Get<IFileManagement>().RemoveStoredFiles(true);
                await exitAfterSignOut(fromCommands);                
                return;
            }
            if (!(await ConnectionsViewModel.RemoveConnectionsCmd(Database.Connections, false)))
                return;
            // On UWP the cached instance list is cleared so it is not reused after the connections
            // are removed.
            if (Device.RuntimePlatform == "UWP")
                InstancesListViewModel.Instances = null;
            await exitAfterSignOut(fromCommands);
        }

        /// <summary>
        /// Clears navigation, favorites and table-mode preferences, then closes the app if sign-out
        /// came from the basic command and the platform is not iOS. In every other case it returns
        /// to the login page.
        /// </summary>
        static async Task exitAfterSignOut(bool fromCommands) {
            Logger.AddMessageToLog($"Execute signout command, from commands: {fromCommands}");
            App.INSTANCE.ResetNavigation = true;
            App.RemoveFavorites();
            RecordListViewModel.RemoveTableModePreferences();
            if (fromCommands && Device.RuntimePlatform != "iOS")
                App.INSTANCE.CloseApp();
            else
                await App.INSTANCE.NavigateTo<LoginViewModel>();
        }

        public static CommandLink CreatePageImageSizeCommand() {
            string iconName = getPageImageSizeIcon();
            return Menu.createCommand("PageImageSize", pageImageSizeLabel, iconName, (System.Action)(async () => await setPageImageSize()));
        }

        /// <summary>
        /// Maps a gallery mode to its icon name, and any mode not listed falls back to
        /// "normalPicture".
        /// </summary>
        private static string getPageImageSizeIcon(ImageViewMode mode) {
            switch (mode) {
                case ImageViewMode.Big:
                    return "bigPicture";
                case ImageViewMode.Normal:
                    return "normalPicture";
                case ImageViewMode.Small:
                    return "smallPicture";
                case ImageViewMode.NoImage:
                    return "noCellIcons";
            }
            return "normalPicture";
        }

        private static string getPageImageSizeIcon() {
            return getPageImageSizeIcon(PageImageState());
        }

        /// <summary>
        /// Prompts for a limit in KB and loops until the user cancels (null) or enters a valid
        /// value. The stored value is in bytes, so it is divided by 1024 for display; for example,
        /// "102400" shows as 100. With no stored value (-1), 25 is offered. Each retry shows the
        /// old value again, not the rejected input.
        /// </summary>
        async Task setImageMaxFileSize() {
            string currentImageSizeInKb = null;
            if (Connection.ActiveConnection != null) {
                int currentSize = AdvancedSettings.GetImageMaxFileSize;
                int? connMaxSize = Connection.ActiveConnection?.MaxFileSize / KbConvertValue;
                currentSize = currentSize > 0 ? currentSize / KbConvertValue : MinimumAllowedImageSizeInKb;
                currentImageSizeInKb = await getImageSize(Translate.getTranslation(imageSizeTitle), currentSize.ToString());
                while (currentImageSizeInKb != null) {
                    int newSize;
                    // A value that does not parse leaves newSize at 0, so it fails the minimum
                    // check below and the user is prompted again.
                    int.TryParse(currentImageSizeInKb, out newSize);
                    if (newSize <= MinimumAllowedImageSizeInKb) {
                        await App.INSTANCE.ShowErrorAndWait(string.Format(Translate.getTranslation(imageSizeInvalidSizeMsg), MinimumAllowedImageSizeInKb), true, Translate.getTranslation(invalidSize));
                        currentImageSizeInKb = await getImageSize(Translate.getTranslation(imageSizeTitle), currentSize.ToString());
                        continue;
                    }                
                    // connMaxSize is null when the connection has no MaxFileSize. The lifted
                    // comparison is then false, and only the minimum limits the value.
                    if (newSize > connMaxSize) {
                        await App.INSTANCE.ShowErrorAndWait($"{Translate.getTranslation(maxFileSizeExceeded)} - {connMaxSize}Kb", true, Translate.getTranslation(invalidSize));
                        currentImageSizeInKb = await getImageSize(Translate.getTranslation(imageSizeTitle), currentSize.ToString());
                        continue;
                    }
                    SetImageMaxFileSizeValue(newSize);
                    break;
                }
            }
        }

        /// <summary>
        /// Takes KB by default, or bytes when inBytes is set, and always stores bytes under the
        /// connection-specific key. For KB input, values of 25 or less are ignored. For byte input,
        /// only values that convert to 0 KB or less are ignored; for example, 20480 bytes becomes
        /// 20 KB and is stored as 20480.
        /// </summary>
        internal static void SetImageMaxFileSizeValue(int size, bool inBytes = false) {
            double val = 0;
            val = inBytes ? size / 1024d : size;
            if (val <= MinimumAllowedImageSizeInKb && (!inBytes || val <= 0))
                return;
            string key = Connection.ActiveConnection?.Name + imageMaxFileSize;                         
            // Converts back to bytes, truncating any fraction: 100 KB is stored as "102400".
            size = (int) (val * KbConvertValue);
            Preference.UpdateValue(key, size.ToString());
        }

        async Task<string> getImageSize(string title, string message) {
            return await new PopupEntryDialogModel(title, message, true, false) {
                Field = new Field(new Column { Type = ColType.EditBox_Float })
            }.Present() as string;
        }

        /// <summary>
        /// Returns the stored limit in bytes, or -1 when nothing is stored, the value does not
        /// parse, or it is below 25 * 1024 = 25600 bytes.
        /// </summary>
        public static int GetImageMaxFileSize {
            get {
                string maxSize = Preference.GetValue(Connection.ActiveConnection?.Name + imageMaxFileSize, null, imageMaxFileSize);
                if (maxSize == null)
                    return -1;
                Int32.TryParse(maxSize, out int val);
                int minSize = MinimumAllowedImageSizeInKb * KbConvertValue;
                if (val <= 0 || val < minSize)
                    return -1;
                return val;
            }
        }

        static async Task setPageImageSize() {
            await BaseViewModel.showIconsOptions(createGalleryItems(), pageImageSizeLabel);
        }

        /// <summary>
        /// The current mode is found by icon name, and the option whose icon matches it is shown in
        /// bold.
        /// </summary>
        static List<CommandLink> createGalleryItems() {
            List<CommandLink> options = new List<CommandLink>();
            string imageMode = getPageImageSizeIcon();
            options.Add(createViewImageOnelineOptionCommand(ImageViewMode.NoImage, "gallery_no_image", "noCellIcons", imageMode));
            options.Add(createViewImageOnelineOptionCommand(ImageViewMode.Small, "small", "smallPicture", imageMode));
            options.Add(createViewImageOnelineOptionCommand(ImageViewMode.Normal, "normal", "normalPicture", imageMode));
            options.Add(createViewImageOnelineOptionCommand(ImageViewMode.Big, "big", "bigPicture", imageMode));
            return options;
        }

        static CommandLink createViewImageOnelineOptionCommand(ImageViewMode mode, string title, string icon, string currentIcon) {
            title = Translate.getTranslation(title, false);
            return new CommandLink {
                Name = title,
                MenuItemTitle = title,
                Icon = icon,
                MenuItemCommand = new Xamarin.Forms.Command(() => setImageState(mode)),
                LinkOrder = 3,
                IsBold = icon?.Equals(currentIcon) ?? false
            };
        }

        public static bool OpenAttachmentFileInBrowser => App.IsServerDebugMode && Preference.GetState(nameof(OpenAttachmentInBrowser));

        public static bool AutomaticAttachmentFilesAdd => Preference.GetState(nameof(AutomaticAttachmentsAdd));

        /// <summary>
        /// Reads the gallery mode stored for the active connection. An empty value stores and
        /// returns Normal. Any value other than Small, Normal or Big, including "NoImage" itself,
        /// returns NoImage.
        /// </summary>
        internal static ImageViewMode PageImageState() {
            string mode = Preference.GetValue(pageImageStateName, null, pageGalleryState);
            if (string.IsNullOrEmpty(mode)) {
                setImageState(ImageViewMode.Normal);
                return ImageViewMode.Normal;
            }
            if (ImageViewMode.Small.ToString().Equals(mode))
                return ImageViewMode.Small;
            if (ImageViewMode.Normal.ToString().Equals(mode))
                return ImageViewMode.Normal;
            if (ImageViewMode.Big.ToString().Equals(mode))
                return ImageViewMode.Big;
            return ImageViewMode.NoImage;
        }

        /// <summary>
        /// Updates the "PageImageSize" icon on the current menu screen, if that screen is a
        /// MenuViewModel, so the change shows without rebuilding the menu. It then stores the mode
        /// name under the connection-specific key.
        /// </summary>
        private static void setImageState(ImageViewMode mode) {
            string iconName = getPageImageSizeIcon(mode);
            if (!string.IsNullOrEmpty(iconName)) {
                Command cmd = (App.INSTANCE?.CurrentViewModel as MenuViewModel)?.Items?.FirstOrDefault(c => "PageImageSize".Equals(c?.Name));
                if (cmd != null)
                    cmd.MenuItemIcon = iconName;
            }
            Preference.UpdateValue(pageImageStateName, mode.ToString());
        }

        /// <summary>
        /// Without an active connection the key is just the base name, so that value is shared by
        /// all sessions that have no connection.
        /// </summary>
        internal static string pageImageStateName => pageGalleryState + (Connection.ActiveConnection != null ? Connection.ActiveConnection.Name : string.Empty);

        /// <summary>
        /// Writes the state for cmdName through Preference.UpdateState, then reads it back to set
        /// the icon on the matching command in this menu.
        /// </summary>
        protected void updateCommand(string cmdName) {
            Preference.UpdateState(cmdName);            
            CommandLink cmd = Commands?.FirstOrDefault(c => cmdName.Equals(c.Name));
            if (cmd != null)
                cmd.Icon = AdvancedSettings.getOkCancelIcon(cmdName);
        }
                
        internal static string getOkCancelIcon(string keyName, bool defaultState = true, string appKey = null) {
            return Menu.GetOkCancelIconForState(Preference.GetState(keyName, defaultState, appKey));
        }

        /// <summary>
        /// Accepts exactly one character that is not a letter or digit: "#" is saved, but "A" and
        /// "##" are rejected. After a rejection the user can retry, which restarts the method,
        /// including the first warning.
        /// </summary>
        private async Task setBarcodeChar() {
            bool result = await App.INSTANCE.ShowWarningAndWait(Translate.getTranslation("barcode_setting_warning"), "warning_title", true);
            if (!result)
                return;
            string newChar = await new PopupEntryDialogModel(Translate.getTranslation("barcode_init_text"), String.Empty, true, true).Present() as string;
            if (string.IsNullOrEmpty(newChar) || (newChar.Length > 1 || Char.IsLetterOrDigit(newChar[newChar.Length-1]))) {
                result = await App.INSTANCE.ShowWarningAndWait(Translate.getTranslation("barcode_init_failed"), "warning_title", true);
                if (result)
                    await setBarcodeChar();
                return;
            }
            Preference.UpdateValue(BarcodeDeviceChar, newChar);
            // Clears the cache so IsBarcodeScannerOrDevice picks up the new character on its next
            // read.
            _isBarcodeScannerOrDevice = null;
            await App.INSTANCE.ShowErrorAndWait(Translate.getTranslation("barcode_init_done"), true, "message_title");
        }

        /// <summary>
        /// True whenever any barcode character has been stored.
        /// </summary>
        public static bool IsBarcodeScanner {
            get {
                return !string.IsNullOrEmpty(Preference.GetValue(BarcodeDeviceChar));
            }
        }

        /// <summary>
        /// Computed once from the stored barcode character or the detected device type, then served
        /// from _isBarcodeScannerOrDevice until setBarcodeChar resets it.
        /// </summary>
        public static bool IsBarcodeScannerOrDevice {
            get {
                if (!_isBarcodeScannerOrDevice.HasValue || _isBarcodeScannerOrDevice == null)
                    _isBarcodeScannerOrDevice = IsBarcodeScanner || Connection.CalcDeviceType() == ConnectionParameters.DevType.BarcodeScanner;
                return _isBarcodeScannerOrDevice.Value;
            }
        }

        async Task setNavigationDefaultApp() {
            IEnumerable<Tuple<string, string>> names = DependencyService.Get<INavigationManager>().GetNavaigtionAppsNames();
            // Shows an error when no navigation apps are found. An empty list still offers
            // "ask always", which clears a default app; with no list at all it stops here.
            if (names == null || names.Count() <= 0)
                await App.INSTANCE.ShowFileTypeError();
            if (names == null)
                return;
            string defName = DefaultNavigationAppPackageName;
            // Each tuple gives a display name (Item1) and a package name (Item2). The package name
            // is what gets stored, and it is compared with the current default to bold the active
            // entry.
            List<CommandLink> options = names.Select(n => new CommandLink { 
                MenuItemTitle = n.Item1,
                MenuItemCommand = new Xamarin.Forms.Command(() => setDefaultNavigationApp(n.Item2)),
                IsBold = n.Item2?.Equals(defName) ?? false
            })?.ToList();
            // Stores an empty string, which DefaultNavigationAppPackageName returns when no
            // default is set; this entry is bold in that case.
            CommandLink commandLink = new CommandLink {
                MenuItemTitle = "ask_always".translateDictKey(),
                MenuItemCommand = new Xamarin.Forms.Command(() => setDefaultNavigationApp(string.Empty)),
                IsBold = string.IsNullOrEmpty(defName)
            };
            options.Add(commandLink);
            await new PopupMenuModel(options, "choose_default_navigation".translateDictKey()).Present();
        }

        public static string DefaultNavigationAppPackageName { get => Preference.GetValue(defaultNavigationAppKey); }

        void setDefaultNavigationApp(string packageName) {
            Preference.UpdateValue(defaultNavigationAppKey, packageName);
        }

        /// <summary>
        /// The lambdas capture the devicesPopup variable, so they see the instance assigned below.
        /// Picking a device sets ReturnValue, which Present returns. A null or empty result keeps
        /// the previous selection.
        /// </summary>
        public static async Task chooseUsbDevice() {
            List<string> devicesList = DependencyService.Get<IUsbDeviceManager>().ConnectedDevices();
            PopupMenuModel devicesPopup = null;
            string current = Preference.GetValue(UsbSelectedDeviceSettingsStateKey);
            IEnumerable<ICommandMenuItem> menu = devicesList.Select(d => new CommandLink { 
                MenuItemTitle = d,
                MenuItemCommand = new Xamarin.Forms.Command(() => devicesPopup.ReturnValue = d),
                IsBold = d?.Equals(current) ?? false
            });
            devicesPopup = new PopupMenuModel(menu, chooseUsbTitle());
            var result = await devicesPopup.Present();
            if (result != null) {
                string r = result as string;
                if (r != null && !string.IsNullOrEmpty(r))
                    Preference.UpdateValue(UsbSelectedDeviceSettingsStateKey, r);
            }
        }

        /// <summary>
        /// Adds the selected device to the title in parentheses when one is stored.
        /// </summary>
        static string chooseUsbTitle() {
            string title = Translate.getTranslation("choose_usb_devices");
            if (!string.IsNullOrEmpty(AdvancedSettings.SelectedUsbDevice))
                title += $" ({AdvancedSettings.SelectedUsbDevice})";
            return title;
        }

        /// <summary>
        /// Offers the two fixed mail apps and stores the picked name. The command title is
        /// refreshed even when the popup is dismissed without a choice.
        /// </summary>
        async Task setDefaultMailApp() {
            var mailAppsList = new List<string>();
            mailAppsList.Add(UWPDefaultMailApp);
            mailAppsList.Add("Mail");

            PopupMenuModel appsPopup = null;
            string current = Preference.GetValue(DefaultMailAppStateKey);
            IEnumerable<ICommandMenuItem> menu = mailAppsList.Select(d => new CommandLink {
                MenuItemTitle = d,
                MenuItemCommand = new Xamarin.Forms.Command(() => appsPopup.ReturnValue = d),
                IsBold = d?.Equals(current) ?? false
            });
            appsPopup = new PopupMenuModel(menu, Translate.getTranslation("select_default_mail_app", false));
            var result = await appsPopup.Present();
            if (result != null) {
                string r = result as string;
                if (r != null && !string.IsNullOrEmpty(r))
                    Preference.UpdateValue(DefaultMailAppStateKey, r);
            }
            updateMailCommandTitle();
        }

        /// <summary>
        /// Takes the command directly when called while the list is being built. Later calls find
        /// it by name in Commands. The title shows DefaultMailApp, which falls back to
        /// UWPDefaultMailApp when nothing is stored.
        /// </summary>
        void updateMailCommandTitle(Command cmd = null) {
            if (cmd == null)
                cmd = Commands.FirstOrDefault(c => DefaultMailAppStateKey.Equals(c.Name));
            if (cmd != null)
                cmd.Title = $"{Translate.getTranslation("select_default_mail_app", false)} ({DefaultMailApp})";
        }

        public static string DefaultMailApp => Preference.GetValue(DefaultMailAppStateKey, UWPDefaultMailApp);
        public static string SelectedUsbDevice => Preference.GetValue(UsbSelectedDeviceSettingsStateKey);
    }
}
