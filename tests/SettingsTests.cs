/*
 * Drives the settings menu end to end through the shared AppFixture. Each test logs in, opens
 * Settings and walks its menu items and popups with the fixture's helpers. It then asserts on view
 * models, stored preferences, the local database, the server's state.json or the app's printed
 * output. App state is read and changed inside app.Run and waited on with app.WaitFor. Tests that
 * change the language, theme, orientation, password, beep or scanner character put them back in
 * finally blocks, so later tests in the "App" collection start from the defaults. The password
 * tests share the private changePassword and serverPassword helpers.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Xunit;

namespace PriraLix.MobileErp.Tests
{
    /// <summary>
    /// The settings menu of the hamburger button and what it leads to: display and language,
    /// change password, notifications, advanced settings, the image cache and the user guides.
    /// </summary>
    [Collection("App")]
    public class SettingsTests
    {
        /// <summary>
        /// The "App" collection fixture: xUnit hands the same instance to every test class in that
        /// collection, so anything one test leaves behind is seen by the next.
        /// </summary>
        readonly AppFixture app;

        public SettingsTests(AppFixture app) => this.app = app;

        /// <summary>
        /// Until the page shown has settled: the app ignores taps that would navigate before.
        /// </summary>
        Task ready() => app.WaitFor(() => !App.INSTANCE.NavigationInProgress);

        [Fact]
        public async Task SettingsMenuListsTheSystemSettingsAndTheServersCommands()
        {
            await app.LogIn();
            var menu = await app.OpenSettings();
            // Item names become the keys and titles the values; ToDictionary throws if two menu
            // items share a name.
            var items = await app.Run(() => menu.Items.ToDictionary(c => c.Name, c => c.Title));
            // Only both ends of the list are pinned: the first four names and the last two, with
            // Advanced allowed anywhere between them.
            Assert.Equal(new[] { "ConnectionList", "ChangePasswordCmd", "Display", "Notifications" }, items.Keys.Take(4));
            Assert.Equal("Change password", items["ChangePasswordCmd"]);
            Assert.Contains("Advanced", items.Keys);
            Assert.Equal(new[] { "UserGuides", "About" }, items.Keys.TakeLast(2));
        }

        /// <summary>
        /// Display, language, Hebrew: the start page comes back with the connection's Hebrew
        /// titles, the choice is stored; English again the same way. Then the connection's theme.
        /// </summary>
        [Fact]
        public async Task ChoosingALanguageShowsTheConnectionsTextsAndIsStored()
        {
            await app.LogIn();
            // Kept so the finally block can put back whatever theme was current before Demo is
            // chosen.
            var theme = await app.Run(() => Theme.CurrentThemeName);
            try
            {
                var display = await app.MenuItem<MenuViewModel>(await app.OpenSettings(), "Display");
                await app.MenuItem(display, "Locale");
                var languages = await app.Popup<PopupMenuViewModel>();
                Assert.Equal("Choose language", await app.Run(() => languages.Title));
                Assert.Equal(new[] { "English (United States)", "English", "Hebrew" }, await app.Run(() => languages.ItemsMenuItemCommand.Select(i => i.MenuItemTitle).ToArray()));
                await app.PopupItem(i => i.MenuItemTitle == "Hebrew");

                // WaitFor keeps polling while the lambda gives null, so this waits for the start
                // page that is rebuilt after the locale becomes "he", not the page shown before.
                var tiles = await app.WaitFor(() => Translate.Locale == "he" ? App.INSTANCE.CurrentViewModel as TilesMenuViewModel : null);
                Assert.Equal(new[] { "לקוחות", "הזמנות", "פריטים" }, await app.Run(() => tiles.Items.Take(3).Select(c => c.Title).ToArray()));
                // Read straight from the Preference table, so this checks what is persisted and
                // not just the in-memory locale.
                Assert.Equal("he", await app.Run(() => Database.ExecuteQuery("select Value from Preference where Key = 'Locale'", typeof(string)).Single()[0]));

                display = await app.MenuItem<MenuViewModel>(await app.OpenSettings(), "Display");
                await app.MenuItem(display, "Locale");
                languages = await app.Popup<PopupMenuViewModel>();
                // The dialog's title now comes from the Hebrew texts, so the choice still holds on
                // the next visit.
                Assert.Equal("בחירת שפה", await app.Run(() => languages.Title));
                await app.PopupItem(i => i.MenuItemTitle == "English (United States)");
                tiles = await app.WaitFor(() => Translate.Locale == "en-US" ? App.INSTANCE.CurrentViewModel as TilesMenuViewModel : null);
                Assert.Equal("Customers", await app.Run(() => tiles.Items.First().Title));

                // The screen orientation chosen is stored; the choice closed without one keeps it.
                display = await app.MenuItem<MenuViewModel>(await app.OpenSettings(), "Display");
                // The same key names both the menu item and the stored preference read below.
                await app.MenuItem(display, DisplaySettings.userDeviceScreenStateKey);
                await app.PopupItem(i => i.MenuItemIcon == "landscape");
                // Waits until the popup has closed and the preference holds "2", the value
                // expected after the landscape item.
                await app.WaitFor(() => App.INSTANCE.popupPage == null && Preference.GetValue(DisplaySettings.userDeviceScreenStateKey) == "2");
                await app.MenuItem(display, DisplaySettings.userDeviceScreenStateKey);
                // The popup is opened again and then removed without picking an item, which must
                // leave the stored orientation unchanged.
                await app.Popup<PopupMenuViewModel>();
                await app.Run(() => App.INSTANCE.RemovePopup());
                // Both the popup and navigation must settle before reading, or the assertions
                // could race the closing popup.
                await app.WaitFor(() => App.INSTANCE.popupPage == null && !App.INSTANCE.NavigationInProgress);
                Assert.Equal(ScreenState.LandscapeOnly, await app.Run(() => DisplaySettings.UserSettingDeviceScreenState));
                Assert.Equal("2", await app.Run(() => Preference.GetValue(DisplaySettings.userDeviceScreenStateKey)));
                await app.Home();

                // The connection's theme colours the toolbar, the start page's too.
                display = await app.MenuItem<MenuViewModel>(await app.OpenSettings(), "Display");
                // MenuItem returns the ThemeViewModel behind ThemeKey, and the Demo item is tapped
                // in it.
                await app.MenuItem(await app.MenuItem<ThemeViewModel>(display, "ThemeKey"), "Demo");
                // The theme change brings the app back to the start page, so this waits for that
                // page before its toolbar is read.
                await app.WaitFor(() => Theme.CurrentThemeName == "Demo" && !App.INSTANCE.NavigationInProgress && App.INSTANCE.CurrentViewModel is TilesMenuViewModel);
                Assert.Equal(Xamarin.Forms.Color.FromHex("#2E6DA4"), await app.Run(() => ((ContentPage)App.INSTANCE.CurrentPage).Toolbar.BackgroundColor));
                // Settings is opened so the colour is also checked on a page pushed after the
                // change.
                await app.OpenSettings();
                Assert.Equal(Xamarin.Forms.Color.FromHex("#2E6DA4"), await app.Run(() => ((ContentPage)App.INSTANCE.CurrentPage).Toolbar.BackgroundColor));
            }
            finally
            {
                // Runs even when an assertion failed, because the fixture is shared: English, the
                // remembered theme and device-defined orientation come back.
                await app.Run(() => Settings.ChangeLanguage("en-US"));
                await app.Run(() => Theme.ChangeTheme(theme, false));
                await app.Run(() => DisplaySettings.UserSettingDeviceScreenState = ScreenState.DefineByDevice);
            }
        }

        /// <summary>
        /// App texts by the full locale, else its language code; entity and column titles from
        /// the connection's Translations; the key itself when there is no text.
        /// </summary>
        [Fact]
        public async Task TranslateTakesTheConnectionsTextsForTheLanguageOrGivesTheKey()
        {
            await app.LogIn();
            try
            {
                // The language change and all lookups run in one app.Run call, so no other app
                // work falls between them.
                var texts = await app.Run(() =>
                {
                    // "he-IL" is not among the offered languages; the expected Hebrew texts show
                    // that the lookup falls back to the "he" language code.
                    Settings.ChangeLanguage("he-IL");
                    return new[] { "choose_language_label", "display_settings", "Customers", "CustomersList.CustName", "CustomersList.City" }
                        .Select(k => Translate.getTranslation(k)).ToArray();
                });
                // The cases are an app text found in Hebrew, an app key with no Hebrew text
                // returned as is, the entity and CustName titles from the connection's
                // translations, and City with none, returned as its key.
                Assert.Equal(new[] { "בחירת שפה", "display_settings", "לקוחות", "שם לקוח", "CustomersList.City" }, texts);
                Assert.Equal(new[] { "Choose language", "Customers" }, await app.Run(() =>
                {
                    // "en-GB" likewise falls back to the English texts.
                    Settings.ChangeLanguage("en-GB");
                    return new[] { "choose_language_label", "Customers" }.Select(k => Translate.getTranslation(k)).ToArray();
                }));
            }
            finally
            {
                await app.Run(() => Settings.ChangeLanguage("en-US"));
            }
        }

        /// <summary>
        /// The change-password command's input page: current password, new one twice and a hint;
        /// OK sends them to the server's ChangePassword action.
        /// </summary>
        async Task<string> changePassword(string current, string password, string again, string hint)
        {
            // Starting from Home makes the helper work whatever page the caller left open.
            await app.Home();
            var page = await app.MenuItem<PageViewModel>(await app.OpenSettings(), "ChangePasswordCmd");
            // Taps that would navigate are ignored until the page has settled.
            await ready();
            await app.Run(() =>
            {
                // Fields take values only in edit mode, so editing starts before they are set.
                page.StartEditCommand();
                // Each field is found by column name; First throws if the page lacks any of the
                // four columns.
                foreach (var (column, value) in new[] { ("OldPassword", current), ("NewPassword", password), ("ConfirmPassword", again), ("PasswordHint", hint) })
                    page.Items.First(f => f.ColumnName == column).SetValue(value);
                page.EditOkCommand.Execute(null);
            });
            // Returns the message of the dialog that follows OK, which callers compare to
            // "password_changed" or the server's reason.
            return await app.Ok();
        }

        /// <summary>
        /// The password the server keeps for the connection now; null while it keeps the data
        /// set's.
        /// </summary>
        string serverPassword()
        {
            // GetString copies the value into a string before the using declaration disposes the
            // document at the end of the method.
            using var state = JsonDocument.Parse(File.ReadAllText(Path.Combine(app.ServerData, "state.json")));
            // GetProperty throws if "Passwords" is missing; a missing "demo" entry gives null.
            return state.RootElement.GetProperty("Passwords").TryGetProperty("demo", out var p) ? p.GetString() : null;
        }

        [Fact]
        public async Task ChangedPasswordIsKeptByTheServerAndTheConnection()
        {
            await app.LogIn();
            try
            {
                // The current password is empty because the connection starts without one.
                Assert.Equal("password_changed", await changePassword("", "5678", "5678", "digits"));
                Assert.Equal("5678", serverPassword());
                // The connection's flag and the hint in the Connection row marked IsCurrent are
                // read in one app.Run call.
                Assert.Equal((true, "digits"), await app.Run(() => (Connection.ActiveConnection.HasPassword, Database.ExecuteQuery("select PasswordHint from Connection where IsCurrent = 1", typeof(string)).Single()[0] as string)));

                // The next start opens the same local data with the new password.
                var id = await app.Run(() => Connection.ActiveConnection.Id);
                await app.Home();
                await app.Exit();
                // Exit then Start is a full restart; the first popup is the password prompt for
                // the protected connection.
                await app.Start();
                var prompt = await app.Popup<PopupEntryDialogViewModel>();
                await app.Run(() =>
                {
                    // Message holds the text typed into the entry dialog.
                    prompt.Message = "5678";
                    prompt.OkButtonCommand.Execute(null);
                });
                // Waits for the start page, a valid active connection and no running sync before
                // the id is compared.
                await app.WaitFor(() => App.INSTANCE.CurrentViewModel is TilesMenuViewModel && Connection.IsActiveAndValid && !Sync.SyncInProgress);
                // An unchanged id shows the existing local data was opened rather than a new
                // connection being made.
                Assert.Equal(id, await app.Run(() => Connection.ActiveConnection.Id));
            }
            finally
            {
                // Changes 5678 back to no password so later tests log in without one.
                Assert.Equal("password_changed", await changePassword("5678", "", "", ""));
            }
            // Checked after the finally block, because the password is only removed there.
            Assert.False(await app.Run(() => Connection.ActiveConnection.HasPassword));
        }

        [Fact]
        public async Task RefusedPasswordChangeShowsTheServersReasonAndKeepsThePassword()
        {
            await app.LogIn();
            // The phone's back key leaves the input page for Settings.
            var settings = await app.OpenSettings();
            await app.MenuItem<PageViewModel>(settings, "ChangePasswordCmd");
            // Simulates the hardware back key on the main page.
            await app.Run(() => App.INSTANCE.MainPage.SendBackButtonPressed());
            // Compared by reference with the Settings view model opened above, so this must be
            // that same page again.
            await app.WaitFor(() => App.INSTANCE.CurrentViewModel == settings && !App.INSTANCE.NavigationInProgress);
            // The mismatch makes the server refuse the change, and its reason is the dialog text
            // returned.
            Assert.Equal("The new passwords do not match", await changePassword("", "5678", "8765", ""));
            Assert.False(await app.Run(() => Connection.ActiveConnection.HasPassword));
            // Either null or an empty entry counts as the server still keeping no new password.
            Assert.True(string.IsNullOrEmpty(serverPassword()));
        }

        /// <summary>
        /// Beep on: its sound option shows right under it, and the next message beeps without
        /// vibrating; beep off again takes the option away.
        /// </summary>
        [Fact]
        public async Task BeepSettingAddsItsSoundAndGovernsTheFeedbackOfMessages()
        {
            await app.LogIn();
            var notifications = await app.MenuItem<NotificationsViewModel>(await app.OpenSettings(), "Notifications");
            // Tapping BeepState toggles beep on; the finally block taps it again to toggle it off.
            await app.MenuItem(notifications, "BeepState");
            try
            {
                // Vibrate shows off, beep shows on, and BeepSound, which has no icon, is inserted
                // right after beep.
                Assert.Equal(new[] { ("VibrateState", "cancel_mark"), ("BeepState", "ok_mark"), ("BeepSound", "") },
                    await app.Run(() => notifications.Items.Take(3).Select(c => (c.Name, c.Icon)).ToArray()));

                await app.Home();
                // Counted first, so only sounds made from here on are compared.
                var heard = Start.SoundManager.Speaker.Items.Count;
                var advanced = await app.MenuItem<MenuViewModel>(await app.OpenSettings(), "Advanced");
                await app.MenuItem(advanced, "BarcodeDeviceChar");
                var warning = await app.Popup<PopupDialogViewModel>();
                // The scanner-character warning serves only as a message that gives feedback;
                // Cancel closes it without setting a character.
                await app.Run(() => warning.CancelButtonCommand.Execute(null));
                // Exactly one new sound, the beep, follows the message.
                Assert.Equal(new[] { "notification beep default" }, Start.SoundManager.Speaker.Items.Skip(heard));
            }
            finally
            {
                await app.Home();
                notifications = await app.MenuItem<NotificationsViewModel>(await app.OpenSettings(), "Notifications");
                await app.MenuItem(notifications, "BeepState");
            }
            Assert.DoesNotContain("BeepSound", await app.Run(() => notifications.Items.Select(c => c.Name)));
        }

        [Fact]
        public async Task AdvancedSettingsStoreTheChosenNavigationAppAndUsbDevice()
        {
            await app.LogIn();
            var advanced = await app.MenuItem<MenuViewModel>(await app.OpenSettings(), "Advanced");
            // The exact list of advanced items, in order.
            Assert.Equal(new[] { "ImageCache", "BarcodeDeviceChar", "ReloadConnections", "LoadConnections", "defaultNavigationAppKey", "UsbSelectedDeviceSettingsStateKey", "AutomaticAttachmentsAdd" },
                await app.Run(() => advanced.Items.Select(c => c.Name).ToArray()));

            await app.MenuItem(advanced, "defaultNavigationAppKey");
            await app.PopupItem(i => i.MenuItemTitle == "Maps");
            // Picking the "Maps" title stores "maps" as the package name.
            Assert.Equal("maps", await app.Run(() => AdvancedSettings.DefaultNavigationAppPackageName));

            // The USB device manager registered with Xamarin.Forms' DependencyService.
            var usb = Xamarin.Forms.DependencyService.Get<IUsbDeviceManager>();
            // Registers a connected device so the USB selection popup offers it; the call with
            // false in finally takes it away again.
            usb.UpdateLastConnectedDevice("Barcode reader DS2208", 1504);
            try
            {
                await app.MenuItem(advanced, "UsbSelectedDeviceSettingsStateKey");
                await app.PopupItem(i => i.MenuItemTitle == "Barcode reader DS2208");
                // Waits until the setting holds the chosen device's name.
                Assert.Equal("Barcode reader DS2208", await app.WaitFor(() => AdvancedSettings.SelectedUsbDevice));
            }
            finally
            {
                usb.UpdateLastConnectedDevice("Barcode reader DS2208", 1504, false);
            }

            // The scanner's character, stored here, is cut from what the scanner types into a field.
            await app.MenuItem(advanced, "BarcodeDeviceChar");
            // A warning dialog comes before the entry for the character.
            Assert.Equal("barcode_setting_warning", await app.Ok());
            var entry = await app.Popup<PopupEntryDialogViewModel>();
            await app.Run(() =>
            {
                entry.Message = "#";
                entry.OkButtonCommand.Execute(null);
            });
            // The confirmation shows the scanner character was accepted.
            Assert.Equal("barcode_init_done", await app.Ok());
            try
            {
                // Opens the Customers tile, then the record whose CustName is Harbour Cafe.
                var page = await app.Row<PageViewModel>(await app.Tile<RecordListViewModel>("Customers"), "CustName", "Harbour Cafe");
                await app.Run(() => page.StartEditCommand());
                // Scanner input goes to an on-screen control, so the Phone entry is looked up in
                // the page's visual tree.
                var phone = await app.WaitFor(() => Taps.Tree(App.INSTANCE.CurrentPage).OfType<PageEntry>().FirstOrDefault(e => (e.BindingContext as PageField)?.ColumnName == "Phone"));
                var field = (PageField)phone.BindingContext;
                // Kept so the record can be saved back unchanged.
                var stored = await app.Run(() => field.DisplayText);
                // The trailing '#' is the character set above, which must be stripped from the
                // value.
                App.AddScannerInput(phone, "0541234567#");
                // PendingValue holds the edited value before it is saved.
                Assert.Equal("0541234567", await app.WaitFor(() => field.PendingValue as string));
                await app.Run(async () =>
                {
                    // Saving with the original value leaves the customer as it was for other
                    // tests.
                    await field.SetValue(stored);
                    page.EditOkCommand.Execute(null);
                });
                await app.WaitFor(() => !page.IsEditMode);
            }
            finally
            {
                // No scanner again; the app reads whether it is one once a process.
                await app.Run(() => Preference.UpdateValue(AdvancedSettings.BarcodeDeviceChar, ""));
                // Clears the private static cache through reflection so the next read recomputes
                // it from the now empty preference; GetField gives null and this line throws if
                // the field is renamed.
                typeof(AdvancedSettings).GetField("_isBarcodeScannerOrDevice", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
            }
        }

        /// <summary>
        /// Load fetches every picture the lists show into the cache and sums up; clear empties it.
        /// </summary>
        [Fact]
        public async Task ImageCacheLoadsTheListsPicturesAndClearsThem()
        {
            await app.LogIn();
            var cache = await app.MenuItem<ImageCacheViewModel>(await app.MenuItem<MenuViewModel>(await app.OpenSettings(), "Advanced"), "ImageCache");
            // Clearing first makes the counts below start from zero.
            await app.Run(() => cache.ClearCacheCmd.Execute(null));
            Assert.Equal("0 files in the cache", await app.Run(() => cache.CurrentFileCountText));

            await app.Run(() => cache.LoadImagesCmd.Execute(null));
            // The pattern must match the whole message: group 1 is the total of images and group 2
            // the number loaded.
            var summary = System.Text.RegularExpressions.Regex.Match(await app.Ok(), @"^(\d+) images: (\d+) loaded, 0 failed$");
            Assert.True(summary.Success);
            // The lists show at least four pictures.
            Assert.True(int.Parse(summary.Groups[1].Value) >= 4);
            Assert.Equal(summary.Groups[1].Value, summary.Groups[2].Value);
            // Every loaded image is now one file in the cache.
            Assert.Equal(summary.Groups[1].Value + " files in the cache", await app.Run(() => cache.CurrentFileCountText));

            await app.Run(() => cache.ClearCacheCmd.Execute(null));
            Assert.Equal("0 files in the cache", await app.Run(() => cache.CurrentFileCountText));
        }

        [Fact]
        public async Task UserGuidesListTheGuidesAndOpenTheChosenOne()
        {
            await app.LogIn();
            var guides = await app.MenuItem<RecordListViewModel>(await app.OpenSettings(), "UserGuides");
            Assert.Equal("User guides", await app.Run(() => guides.Title));
            // Items may be null until the list loads; the null-conditional makes WaitFor keep
            // polling instead of throwing.
            Assert.Equal(new[] { "Quick start", "Taking orders" }, await app.WaitFor(() => guides.Items?.Select(r => r.FindField("Title", true).DisplayText).ToArray()));
            // The output's length is noted here, so only lines printed after the tap are searched
            // below.
            var printed = app.AppOutput.Length;
            await ready();
            await app.Run(() =>
            {
                var row = guides.Items.First();
                // Taps the first row, "Quick start".
                guides.TapCommandForRecord(row).Execute(row);
            });
            // Finds the first "open file: " line printed after the tap.
            var opened = await app.WaitFor(() => app.AppOutput.Substring(printed).Split('\n').FirstOrDefault(l => l.StartsWith("open file: ")));
            // The opened file must match quick-start.pdf byte for byte, read from
            // attachments/guides next to the data set file; Trim drops any trailing carriage
            // return or spaces from the path.
            Assert.Equal(File.ReadAllBytes(Path.Combine(Path.GetDirectoryName(app.DataSetFile), "attachments", "guides", "quick-start.pdf")), File.ReadAllBytes(opened.Substring("open file: ".Length).Trim()));
        }
    }
}
