/*
 * Builds the display section of the settings menu as a list of command links whose icons show the
 * current stored value, with handlers that flip or set a preference, refresh the matching link's
 * icon and, where needed, rebuild record lists or restart the app. Screen state and count size are
 * read through static properties that cache the parsed preference in nullable fields until those
 * fields are cleared. Other settings are read from Preference on every access. Screen orientation
 * combines a stored user choice with a start-command parameter, and applying either calls the
 * platform ISystemMethods service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace PriraLix.MobileErp
{
    /// <summary>
    /// The settings page gets its translated title from the base constructor, and its Commands list
    /// is built once there, so platform, connection and start-command conditions are checked only
    /// when the page is constructed.
    /// </summary>
    public class DisplaySettings : Settings
    {
        internal const string pageToolbarPosition = nameof(PageToolbarPosition);
        /// <summary>
        /// A stored "0", or no stored value, puts the page toolbar at the top; any other value,
        /// such as the "1" written by updatepageToolbarPositionCommand, puts it at the bottom.
        /// </summary>
        private const string pageToolbarPositionDefaultValue = "0";

        private const string countSizeTitle = "count_size_title";
        internal const string countSize = nameof(CountSize);
        private const string small = "small";
        private const string medium = "medium";
        private const string big = "big";

        internal const string DownArrowIconName = "down_arrow";
        internal const string UpArrowIconName = "up_arrow";
        public const string DisplaySettingsTitle = "display_settings";
        public const string DisplaySettingsIcon = "displayIcon";

        public const string FieldUndoStateKey = nameof(FieldUndoStateKey);

        public const string SaveFilterStateKey = nameof(SaveFilterStateKey);

        public const string SaveSortStateKey = nameof(SaveSortStateKey);

        internal const string DisplayListScrollKey = nameof(DisplayListScrollKey);
        internal const string ScrollToLastEditedKey = nameof(ScrollToLastEditedKey);
        internal const string ListTableModeKey = nameof(ListTableModeKey);

        internal const string HierarchicalFilterSearchKey = nameof(HierarchicalFilterSearchKey);

        /// <summary>
        /// These two keys are also the start-command parameter names checked in
        /// createDisplayCommands.
        /// </summary>
        internal const string NewRecordsKey = "NewBold";
        internal const string NewRecordsFirstKey = "NewFirst";
        /// <summary>
        /// Kept in a field so that the option commands from createScreenStateCommands can set its
        /// ReturnValue while it is shown.
        /// </summary>
        private PopupMenuModel changeScreenStatePopup;

        internal const string userDeviceScreenStateKey = nameof(userDeviceScreenStateKey);
        private const string deviceScreenStateCommand = "Orientation";

        /// <summary>
        /// Caches where null means "read again on next access"; ResetScreenState clears the two
        /// screen caches, and the count size command clears _countSize.
        /// </summary>
        private static ScreenState? _userSettingDeviceScreenState = null;
        private static ScreenState? _deviceScreenState = null;
        private static ViewSize? _countSize = null;

        public DisplaySettings() : base(Translate.getTranslation(DisplaySettingsTitle))
        {
            Commands = createDisplayCommands();
        }

        /// <summary>
        /// These read Preference on every access and keep no cache.
        /// </summary>
        public static bool PageFieldHasUndo { get => Preference.GetState(FieldUndoStateKey); }
        public static bool SaveFilterState { get => Preference.GetState(SaveFilterStateKey); }
        public static bool SaveSortState { get => Preference.GetState(SaveSortStateKey); }

        private List<CommandLink> createDisplayCommands()
        {
            var commands = new List<CommandLink>();
            commands.Add(Menu.createCommand("Locale", "choose_language_label", "language", async () => await changeLanguageCmd()));

            // The theme choice is offered only when more than one theme exists; a null ThemeNames
            // makes the comparison false, so the link is left out.
            if (Theme.ThemeNames?.Count() > 1)
                commands.Add(Menu.createCommand("ThemeKey", "choose_theme", "theme", async () => await App.INSTANCE.NavigateTo<ThemeViewModel>()));

            commands.Add(Menu.createCommand("ApplicationSizeValueName", "app_size_label", "appSize", async () => await AppSizeSettignsAsync()));
            commands.Add(Menu.createCommand("ToolbarViewSizeValueName", "toolbar_size_label", "appSize", async () => await AppSizeSettignsAsync(true)));

            commands.Add(Menu.createCommand(countSize, countSizeTitle, "appSize", async () => await updateCountSize()));

            commands.Add(Menu.createCommand("OKCancelPosition", "ok_cancel_position_label", okCancelPositionIcon, () => updateOkCancelPositionCommand()));
            commands.Add(Menu.createCommand(pageToolbarPosition, "page_toolbar_position_label", pageToolbarPositionIcon, async () => await updatepageToolbarPositionCommand()));

            // Each of the three new/updated record toggles is shown when
            // AppSettings.HasAppSettings is true or the start command leaves its parameter at 0; a
            // nonzero parameter hides it.
            if (AppSettings.HasAppSettings || App.getParamFromStartCommand<int>("UpdFirst") == 0)
                commands.Add(Menu.createCommand("updatedRecordsFirst",
                        "updated_records_first",
                        AdvancedSettings.getOkCancelIcon("updatedRecordsFirst"),
                        () => updateUpdatedFirstCmd()));

            if (AppSettings.HasAppSettings || App.getParamFromStartCommand<int>(NewRecordsKey) == 0)
                commands.Add(Menu.createCommand("markNewRecordsState",
                        "bold_new_records",
                        AdvancedSettings.getOkCancelIcon("markNewRecordsState"),
                        () => updateBoldNewRecordsCommand()));

            if (AppSettings.HasAppSettings || App.getParamFromStartCommand<int>(NewRecordsFirstKey) == 0)
                commands.Add(Menu.createCommand("sortNewAddedRecordsFirst",
                        "new_records_first",
                        AdvancedSettings.getOkCancelIcon("sortNewAddedRecordsFirst"),
                        () => updateNewRecordsFirstCommand()));

            commands.Add(Menu.createCommand("AnimationStateKey",
                "animation_label",
                AdvancedSettings.getOkCancelIcon("AnimationStateKey", false),
                () => updateCommand("AnimationStateKey")));
            commands.Add(AdvancedSettings.CreatePageImageSizeCommand());

            // The undo-button toggle is not offered on UWP.
            if (Device.RuntimePlatform != Device.UWP)
                commands.Add(Menu.createCommand(FieldUndoStateKey, "show_page_undo_button_label", AdvancedSettings.getOkCancelIcon(FieldUndoStateKey, false), () => updateCommand(FieldUndoStateKey, false)));

            // Saved filters and sorts are tied to the active connection, so these toggles appear
            // only when a valid connection is active.
            if (Connection.IsActiveAndValid)
            {
                commands.Add(Menu.createCommand(SaveFilterStateKey, "save_filter_label", AdvancedSettings.getOkCancelIcon(SaveFilterStateKey, false), () => updateFilterCommand()));

                commands.Add(Menu.createCommand(SaveSortStateKey, "save_sort_label", AdvancedSettings.getOkCancelIcon(SaveSortStateKey, false), () => updateSortCommand()));
            }

            commands.Add(Menu.createCommand(DisplayListScrollKey, "display_list_scroll_label", AdvancedSettings.getOkCancelIcon(DisplayListScrollKey), () => updateCommand(DisplayListScrollKey)));
            commands.Add(Menu.createCommand(ScrollToLastEditedKey, "scroll_to_last_edited_label", AdvancedSettings.getOkCancelIcon(ScrollToLastEditedKey), () => updateCommand(ScrollToLastEditedKey)));

            // The orientation choice appears only on Android, and only if app settings are present
            // or the start command's Orientation parameter is 0.
            if (Device.RuntimePlatform == Device.Android)
                if (AppSettings.HasAppSettings || App.getParamFromStartCommand<int>(deviceScreenStateCommand) == 0)
                    commands.Add(Menu.createCommand(userDeviceScreenStateKey, "user_device_state_key_label", UserDeviceScreenStateButtonIcon, () => updateScreenStateCommand()));

            commands.Add(Menu.createCommand(ListTableModeKey, "list_table_mode", AdvancedSettings.getOkCancelIcon(ListTableModeKey, false), () => updateCommand(ListTableModeKey, false)));

            commands.Add(Menu.createCommand(HierarchicalFilterSearchKey, 
                "search_include_hierarchical_filter", 
                AdvancedSettings.getOkCancelIcon(HierarchicalFilterSearchKey, false), 
                () => updateCommand(HierarchicalFilterSearchKey, false)));



            return commands;
        }


        public static bool HierarchicalFilterSearch { get => Preference.GetState(HierarchicalFilterSearchKey, false); }

        public static bool DisplayListScroll { get => Preference.GetState(DisplayListScrollKey, true); }
        /// <summary>
        /// This returns the stored state of ScrollToLastEditedKey directly, so a toggle that is on
        /// gives true here.
        /// </summary>
        public static bool DoNotScrollToLastEdited { get => Preference.GetState(ScrollToLastEditedKey, false); }
        public static bool ListTableMode { get => Preference.GetState(ListTableModeKey); }

        /// <summary>
        /// The toggle runs first so that the check below reads the new state; switching saving off
        /// then drops the stored filters for the active connection.
        /// </summary>
        private void updateFilterCommand()
        {
            updateCommand(SaveFilterStateKey, false);

            if (!Preference.GetState(SaveFilterStateKey, false) && Connection.IsActiveAndValid)
                ListFilterItems.RemoveFilter(Connection.ActiveConnection.Name);
        }

        private void updateSortCommand()
        {
            updateCommand(SaveSortStateKey, false);

            if (!Preference.GetState(SaveSortStateKey, false) && Connection.IsActiveAndValid)
                ListSortItems.RemoveSort(Connection.ActiveConnection.Name);
        }

        /// <summary>
        /// Keeps sort-first from staying on without marking. Trace, with both off: sort-first is
        /// switched on, then marking, so both end on. With both on: marking goes off, and since
        /// marking is now off while sort-first is on (as read after ResetDefaults), sort-first goes
        /// off too. After the toggles the table is reset and record lists are rebuilt.
        /// </summary>
        private void updateBoldNewRecordsCommand()
        {
            if (!NewRecordsList.MarkNewAddedRecords && !NewRecordsList.SortNewAddedRecordsFirst)
                updateCommand("sortNewAddedRecordsFirst");

            updateCommand("markNewRecordsState");

            NewRecordsList.ResetDefaults();

            if (!NewRecordsList.MarkNewAddedRecords && NewRecordsList.SortNewAddedRecordsFirst)
                updateCommand("sortNewAddedRecordsFirst");

            NewRecordsList.ResetTable();

            RecordListViewModel.UpdateStatusesAndRebuild();
        }

        /// <summary>
        /// noMark is taken before ResetDefaults. Trace: with both off, marking is switched on and
        /// then sort-first, and no rebuild is called. With marking on and sort-first off, only
        /// sort-first turns on and the lists are rebuilt. Marking is never switched off here.
        /// </summary>
        private void updateNewRecordsFirstCommand()
        {
            var noMark = !NewRecordsList.MarkNewAddedRecords && !NewRecordsList.SortNewAddedRecordsFirst;

            NewRecordsList.ResetDefaults();

            if (noMark)
                updateCommand("markNewRecordsState");

            updateCommand("sortNewAddedRecordsFirst");
            if (!noMark)
                RecordListViewModel.UpdateStatusesAndRebuild();
        }

        /// <summary>
        /// Any state outside the three cases falls back to the portrait icon.
        /// </summary>
        public static string UserDeviceScreenStateButtonIcon
        {
            get
            {
                switch (UserSettingDeviceScreenState)
                {
                    case ScreenState.DefineByDevice: return "orientationChange";
                    case ScreenState.PortraitOnly: return "portrait";
                    case ScreenState.LandscapeOnly: return "landscape";
                }

                return "portrait";
            }
        }

        /// <summary>
        /// A chosen value clears both screen caches before the setter stores it, so
        /// DeviceScreenState is recomputed on its next read. The link icon is refreshed and the
        /// orientation is applied at once. On iOS the app is restarted afterwards.
        /// </summary>
        protected async Task updateScreenStateCommand()
        {
            var options = createScreenStateCommands();

            changeScreenStatePopup = new PopupMenuModel(options, Translate.getTranslation("choose_device_screen_state_label"));
            var res = await changeScreenStatePopup.Present();
            // A popup closed without a choice yields a non-int result and changes nothing.
            if (!(res is int result))
                return;

            ResetScreenState();
            UserSettingDeviceScreenState = (ScreenState)result;
            CommandLink active = Commands?.FirstOrDefault(c => userDeviceScreenStateKey.Equals(c.Name));

            if (active != null)
            {
                active.Icon = UserDeviceScreenStateButtonIcon;
            }

            changeOrientationNow(UserSettingDeviceScreenState);

            if (Device.RuntimePlatform == Device.iOS)
                await App.Restart();
        }

        private static void changeOrientationNow(ScreenState state)
        {
            var systemMethods = DependencyService.Get<ISystemMethods>();
            systemMethods.SetOrientation(state);
        }

        /// <summary>
        /// One popup entry is built per ScreenState value. Any value other than DefineByDevice and
        /// PortraitOnly gets the landscape title. Tapping an entry sets the popup's ReturnValue to
        /// the value as an int, which is what the int check in updateScreenStateCommand receives.
        /// </summary>
        private IEnumerable<ICommandMenuItem> createScreenStateCommands()
        {
            List<ICommandMenuItem> commands = new List<ICommandMenuItem>();

            foreach (var item in Enum.GetValues(typeof(ScreenState)))
            {
                string title = (ScreenState)item == ScreenState.DefineByDevice ? "defined_by_device" :
                    (ScreenState)item == ScreenState.PortraitOnly ? "portrait_label" : "landscape_label";

                commands.Add(new Command
                {
                    MenuItemTitle = Title = Translate.getTranslation(title),
                    MenuItemCommand = new Xamarin.Forms.Command(() => changeScreenStatePopup.ReturnValue = (int)item),
                    MenuItemIcon = (ScreenState)item == ScreenState.DefineByDevice ? "orientationChange" :
                    (ScreenState)item == ScreenState.LandscapeOnly ? "landscape" : "portrait"
                });
            }

            return commands;
        }

        /// <summary>
        /// On iOS this always returns DefineByDevice and ignores preferences. Otherwise an empty
        /// cache is filled from the stored string. For example, a stored "2" parses to
        /// (ScreenState)2, which is applied to the device and cached. An empty or unparsable value
        /// caches state 0 and applies no orientation.
        /// </summary>
        public static ScreenState UserSettingDeviceScreenState
        {
            get
            {
                if (Device.RuntimePlatform == Device.iOS)
                    return ScreenState.DefineByDevice;

                if (_userSettingDeviceScreenState == null || !_userSettingDeviceScreenState.HasValue)
                {
                    var state = 0;
                    var stateStr = Preference.GetValue(userDeviceScreenStateKey);

                    if (!string.IsNullOrEmpty(stateStr) && int.TryParse(stateStr, out int res))
                    {
                        state = res;
                        changeOrientationNow((ScreenState)state);
                    }

                    _userSettingDeviceScreenState = (ScreenState)state;
                }

                return _userSettingDeviceScreenState.Value;
            }
            set
            {
                // The setter stores the integer value as text and caches it. It does not change
                // the orientation itself; updateScreenStateCommand does that through
                // changeOrientationNow.
                Preference.UpdateValue(userDeviceScreenStateKey, ((int)value).ToString());
                _userSettingDeviceScreenState = value;
            }
        }

        /// <summary>
        /// Both caches are cleared together, so the next reads reload the preference and the
        /// start-command parameter.
        /// </summary>
        public static void ResetScreenState()
        {
            _deviceScreenState = _userSettingDeviceScreenState = null;
        }

        /// <summary>
        /// Non-Android platforms always get DefineByDevice. On Android a nonzero start-command
        /// Orientation parameter wins, and 0 falls back to the user setting. When the cache is
        /// filled the orientation is applied, which can happen a second time if the user-setting
        /// getter also applied it while filling its own cache.
        /// </summary>
        public static ScreenState DeviceScreenState
        {
            get
            {
                if (Device.RuntimePlatform != Device.Android)
                    return ScreenState.DefineByDevice;

                if (_deviceScreenState == null || !_deviceScreenState.HasValue)
                {
                    //Do not restore the state, when a custom app is loaded.
                    var stateView = AppSettings.HasAppSettings ? 0 : App.getParamFromStartCommand<int>(deviceScreenStateCommand);

                    _deviceScreenState = stateView == 0 ? UserSettingDeviceScreenState : (ScreenState)stateView;
                    changeOrientationNow(_deviceScreenState.Value);
                }
                return _deviceScreenState.Value;
            }
        }

        /// <summary>
        /// The stored enum name is parsed, with Small's name used when nothing is stored. A failed
        /// parse leaves state at default(ViewSize). The result is cached until the option handler
        /// clears it.
        /// </summary>
        public static ViewSize CountSize
        {
            get
            {
                if (_countSize == null || !_countSize.HasValue)
                {
                    Enum.TryParse<ViewSize>(Preference.GetValue(countSize, ViewSize.Small.ToString()), out ViewSize state);

                    _countSize = state;
                }
                return _countSize.Value;
            }
        }

        /// <summary>
        /// The three size options are shown on a custom settings page, and each option carries its
        /// own handler.
        /// </summary>
        private async Task updateCountSize()
        {
            var commands = new List<CommandLink> { createCountSizeCommand(ViewSize.Small),
                createCountSizeCommand(ViewSize.Medium),
                createCountSizeCommand(ViewSize.Big),};

            await StartCustomSettings(Translate.getTranslation(countSizeTitle), commands);
        }

        /// <summary>
        /// The option matching the current CountSize gets the check icon. Its handler clears the
        /// cache, stores the enum name, and re-marks the current menu's items by comparing
        /// translated names. If the current view model is not a MenuViewModel or has no items, it
        /// returns before broadcasting UpdateCountLinesMessage.
        /// </summary>
        private CommandLink createCountSizeCommand(ViewSize state)
        {
            var selected = CountSize == state;
            var title = state == ViewSize.Small ? small : state == ViewSize.Medium ? medium : big;
            title = Translate.getTranslation(title);

            return new CommandLink()
            {
                Name = title,
                Title = title,
                MenuItemIcon = selected ? Menu.GetOkCancelIconForState(true) : string.Empty,
                MenuItemCommand = new Xamarin.Forms.Command(r =>
                {
                    _countSize = null;
                    Preference.UpdateValue(countSize, state.ToString());
                    var name = state == ViewSize.Small ? small : state == ViewSize.Medium ? medium : big;
                    name = Translate.getTranslation(name);
                    var menuViewModel = App.INSTANCE?.CurrentViewModel as MenuViewModel;
                    var commands = menuViewModel?.Items;
                    if (commands == null) return;
                    foreach (var cmd in commands)
                        cmd.MenuItemIcon = cmd.Name.Equals(name) ? Menu.GetOkCancelIconForState(true) : string.Empty;

                    MessagingCenter.Send<object>(string.Empty, "UpdateCountLinesMessage");
                })
            };
        }

        /// <summary>
        /// Flips the stored state, then redraws the link icon. defaultState must match the default
        /// used when the link was created, or the icon can disagree with the stored state.
        /// </summary>
        private void updateCommand(string cmdName, bool defaultState = true)
        {
            Preference.UpdateState(cmdName);
            CommandLink active = Commands?.FirstOrDefault(c => cmdName.Equals(c.Name));

            if (active != null)
            {
                active.Icon = AdvancedSettings.getOkCancelIcon(cmdName, defaultState);
            }
        }

        /// <summary>
        /// Flips the static flag, redraws its icon and rebuilds the record lists.
        /// </summary>
        private void updateUpdatedFirstCmd()
        {
            RecordListViewModel.UpdatedRecordsFirst = !RecordListViewModel.UpdatedRecordsFirst;
            setCommandIcon("updatedRecordsFirst", AdvancedSettings.getOkCancelIcon("updatedRecordsFirst"));

            RecordListViewModel.UpdateStatusesAndRebuild();
        }

        /// <summary>
        /// A null or unmatched name leaves every icon as it is.
        /// </summary>
        private void setCommandIcon(string cmdName, string icon)
        {
            CommandLink active = Commands?.FirstOrDefault(c => cmdName?.Equals(c.Name) ?? false);
            if (active != null)
                active.Icon = icon;
        }

        private void updateOkCancelPositionCommand()
        {
            // Top becomes Bottom, and any other position becomes Top.
            OkCancelBar.OkCancelButtonsPosition = OkCancelBar.OkCancelButtonsPosition == ViewPosition.Top ? ViewPosition.Bottom : ViewPosition.Top;

            setCommandIcon("OKCancelPosition", okCancelPositionIcon);
        }

        private string okCancelPositionIcon
        {
            get
            {
                return OkCancelBar.OkCancelButtonsPosition == ViewPosition.Top ? UpArrowIconName : DownArrowIconName;
            }
        }

        private static string pageToolbarPositionIcon
        {
            get
            {
                // The icon doubles as the decoded setting: an empty or "0" value gives the up
                // arrow, and anything else gives the down arrow.
                var position = Preference.GetValue(pageToolbarPosition);
                return string.IsNullOrEmpty(position) || pageToolbarPositionDefaultValue.Equals(position) ? UpArrowIconName : DownArrowIconName;
            }
        }

        private async Task updatepageToolbarPositionCommand()
        {
            // The next value is taken from the current icon: the up arrow stores "1", and the down
            // arrow stores "0". The icon is then redrawn and the app restarted.
            var newValue = UpArrowIconName.Equals(pageToolbarPositionIcon) ? "1" : pageToolbarPositionDefaultValue;
            Preference.UpdateValue(pageToolbarPosition, newValue);

            setCommandIcon(pageToolbarPosition, pageToolbarPositionIcon);

            await App.Restart();
        }

        /// <summary>
        /// Derived from the icon on each call with no cache, so it reflects the last stored value
        /// right away.
        /// </summary>
        public static ViewPosition PageToolbarPosition
        {
            get
            {
                return UpArrowIconName.Equals(pageToolbarPositionIcon) ? ViewPosition.Top : ViewPosition.Bottom;
            }
        }
    }
}
