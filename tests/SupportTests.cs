/*
 * The tests drive the running app through the shared AppFixture and then check three things: what
 * the app printed to its output, what the replacement server stored in its data folder, and the
 * app's own state. The route is always to log in, open Settings or a tile, tap items and answer
 * the popups that come up. The private helpers open a Settings item, read back a stored bug report
 * and attach a gallery picture. The tests are in the App collection, so xUnit gives them one
 * fixture and runs none of them in parallel with each other.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace PriraLix.MobileErp.Tests
{
    /// <summary>
    /// Support and diagnostics: the network check, bug and crash reports, the database export,
    /// About and the app update check.
    /// </summary>
    [Collection("App")]
    public class SupportTests
    {
        readonly AppFixture app;

        public SupportTests(AppFixture app) => this.app = app;

        /// <summary>
        /// Opens Settings as the hamburger menu's Settings item does, and taps the item.
        /// </summary>
        async Task setting(string item)
        {
            // A new Settings is presented directly, and the settings menu is recognised by having
            // an About item. MenuItem then waits until no page is being pushed before it taps.
            await app.Run(() => new Settings().Present());
            var menu = await app.WaitFor(() => App.INSTANCE.CurrentViewModel is MenuViewModel m && m.Items.Any(c => c.Name == "About") ? m : null);
            await app.MenuItem(menu, item);
        }

        /// <summary>
        /// The file of that name in the latest bug report the server stored.
        /// </summary>
        byte[] report(string name)
        {
            // Takes the newest matching "*-name.gz" file by write time. Last throws when the
            // server has stored no such file, which fails the test.
            var file = new DirectoryInfo(Path.Combine(app.ServerData, "bugreports")).GetFiles("*-" + name + ".gz").OrderBy(f => f.LastWriteTimeUtc).Last();
            using (var unzipped = new MemoryStream())
            {
                // Disposing the GZipStream also closes the file stream it wraps, so the file is
                // released before the bytes are returned.
                using (var zip = new GZipStream(file.OpenRead(), CompressionMode.Decompress))
                    zip.CopyTo(unzipped);
                return unzipped.ToArray();
            }
        }

        string reportText(string name) => Encoding.UTF8.GetString(report(name));

        [Fact]
        public async Task NetworkCheckValidatesTheServerTimesADownloadAndShowsTheSyncTimes()
        {
            await app.LogIn();
            await setting("NetworkCheck");
            // The check menu is matched by its title, which is the text network_check_menu.
            var check = await app.WaitFor(() => App.INSTANCE.CurrentViewModel is MenuViewModel m && m.Title == "network_check_menu" ? m : null);
            await app.Run(() => check.ItemTappedCmd.Execute(check.Items.First(c => c.Name == "CheckServer")));
            // Ok presses OK on the dialog and returns its text. The pattern accepts any decimal
            // count of seconds.
            Assert.Matches(@"^The server of customer furniture answered in [\d.]+ seconds$", await app.Ok());
            await app.Run(() => check.ItemTappedCmd.Execute(check.Items.First(c => c.Name == "DownloadTime")));
            Assert.Matches(@"^✓ download_good\ndownload_total\n[\d.]+ Mb/sec$", await app.Ok());
            await app.Run(() => check.ItemTappedCmd.Execute(check.Items.First(c => c.Name == "SyncTime")));
            // SyncTime opens a web link page, and its address carries the active connection's id,
            // demo.
            var times = await app.WaitFor(() => App.INSTANCE.CurrentViewModel as WebLinkViewModel);
            Assert.Contains("synctime-demo-", await app.Run(() => times.Link.Url));

            // The network check opens the customer's test page of the connection's address.
            await app.Run(() => App.INSTANCE.NavigateBack());
            await app.Run(() => check.ItemTappedCmd.Execute(check.Items.First(c => c.Name == "CheckNetwork")));
            // The app prints "open: " and the address whenever it opens a browser page. The last
            // such line naming testcomm.html is taken.
            var page = await app.WaitFor(() => app.AppOutput.Split('\n').LastOrDefault(l => l.StartsWith("open: ") && l.Contains("testcomm.html")));
            Assert.StartsWith("open: " + app.ServerUrl + "/furniture/testcomm.html?v=", page);
            // Substring(6) drops the six characters of "open: ", so the test fetches the same page
            // itself.
            Assert.Contains("customer furniture reached", await new System.Net.Http.HttpClient().GetStringAsync(page.Substring(6).Trim()));

            // By e-mail: the address asked for on the input page gets the report from the server.
            await app.WaitFor(() => App.INSTANCE.CurrentViewModel == check && !App.INSTANCE.NavigationInProgress);
            await app.Run(() => check.ItemTappedCmd.Execute(check.Items.First(c => c.Name == "SyncTimeMail")));
            // The address is asked for on a PageViewModel input page, which is taken once
            // navigation has settled.
            var input = await app.WaitFor(() => App.INSTANCE.NavigationInProgress ? null : App.INSTANCE.CurrentViewModel as PageViewModel);
            await app.Run(async () =>
            {
                // SetValue is awaited before EditOkCommand, so the field holds the address when OK
                // is pressed.
                await input.Items.Single(f => f.IsEmail).SetValue("it@example.com");
                input.EditOkCommand.Execute(null);
            });
            Assert.Equal("The sync time report was sent to it@example.com", await app.Ok());
            // The server writes each sent mail to its outbox under the recipient and the report's
            // name. Single requires exactly one such file.
            Assert.Single(Directory.GetFiles(Path.Combine(app.ServerData, "outbox"), "it@example.com-synctime-demo-*.html"));
        }

        /// <summary>
        /// These bytes are written as the gallery picture and later compared byte for byte with the
        /// copy the server receives.
        /// </summary>
        static readonly byte[] png = { 137, 80, 78, 71, 13, 10, 26, 10 };

        /// <summary>
        /// Adds a picture of the gallery to the report with the dialog's gallery button; gives
        /// the name of its copy among the logs.
        /// </summary>
        async Task<string> attachPicture(PopupCrashDialogViewModel dialog)
        {
            // The logs folder is created if missing, so GetFiles cannot throw. The snapshot in
            // before lets the new copy be found as the png file that was not there already.
            var logs = Directory.CreateDirectory(Path.Combine(app.AppData, "logs")).FullName;
            var before = Directory.GetFiles(logs, "*.png");
            var picture = Path.Combine(app.AppData, "pictures", "~bug-screen.png");
            File.WriteAllBytes(picture, png);
            try
            {
                await app.Run(() => dialog.SearchButtonCommand.Execute(null));
                return Path.GetFileName(await app.WaitFor(() => Directory.GetFiles(logs, "*.png").Except(before).FirstOrDefault()));
            }
            finally
            {
                // The picture is deleted even on failure, so it never reaches later tests sharing
                // the same app data.
                File.Delete(picture);
            }
        }

        [Fact]
        public async Task BugReportCarriesTheDescriptionAndAPictureToTheServer()
        {
            await app.LogIn();
            await setting("BugReport");
            var dialog = await app.Popup<PopupCrashDialogViewModel>();
            var picture = await attachPicture(dialog);
            await app.Run(() =>
            {
                dialog.EditorText = "The orders list stays empty";
                dialog.OkButtonCommand.Execute(null);
            });
            // The confirmation shows the untranslated key report_has_been_sent.
            Assert.Equal("report_has_been_sent", await app.Ok());
            Assert.Contains("The orders list stays empty", reportText("service_call.txt"));
            // The attachment arrives under the same name as its copy among the logs and with
            // unchanged bytes.
            Assert.Equal(png, report(picture));
        }

        [Fact]
        public async Task ABugReportNeedsADescriptionAndDecliningItDropsTheAttachments()
        {
            await app.LogIn();
            await setting("BugReport");
            var dialog = await app.Popup<PopupCrashDialogViewModel>();
            var picture = await attachPicture(dialog);
            // OK with no description only prints the toast to the output. The same dialog stays
            // up, as the next assertion checks.
            await app.Run(() => dialog.OkButtonCommand.Execute(null));
            await app.WaitFor(() => app.AppOutput.Contains("toast: text_is_empty_error_message"));
            Assert.Same(dialog, await app.Run(() => App.INSTANCE.popupPage?.BindingContext));

            await app.Run(() => dialog.CancelButtonCommand.Execute(null));
            await app.WaitFor(() => App.INSTANCE.popupPage == null);
            // Cancelling deletes the picture's copy that attachPicture placed among the logs.
            Assert.False(File.Exists(Path.Combine(app.AppData, "logs", picture)));
        }

        [Fact]
        public async Task ACrashIsOfferedAsAReportAtTheNextStart()
        {
            await app.LogIn();
            // The platform's crash handler logs the crash; the app closes and is started again.
            await app.Run(() => Logger.AddErrorToLog(new InvalidOperationException("Orders page crashed"), true));
            // The returned task is discarded because the exit question must be answered while it
            // waits. The loop thread then has to end within 30 seconds before Start runs the app
            // again.
            await app.Run(() => { _ = App.INSTANCE.ConfirmExitAndCloseApp(); });
            var exit = await app.Popup<PopupDialogViewModel>();
            await app.Run(() => exit.OkButtonCommand.Execute(null));
            Assert.True(app.Loop.Thread.Join(TimeSpan.FromSeconds(30)));
            await app.Start();

            // At that start the logged crash raises the dialog titled crash_report_title.
            var dialog = await app.Popup<PopupCrashDialogViewModel>();
            Assert.Equal("crash_report_title", await app.Run(() => dialog.Title));
            await app.Run(() =>
            {
                dialog.EditorText = "It closed while I saved an order";
                dialog.OkButtonCommand.Execute(null);
            });
            Assert.Equal("report_has_been_sent", await app.Ok());
            Assert.Contains("It closed while I saved an order", reportText("crash_report.txt"));
            // The report includes the current log file, which holds the logged exception's
            // message.
            Assert.Contains("Orders page crashed", reportText(Logger.CurrentLogFileName));
        }

        [Fact]
        public async Task ExportDbFromTheOrdersMenuMailsAZipOfTheDatabases()
        {
            await app.LogIn();
            var orders = await app.Tile<RecordListViewModel>("Orders");
            await app.Run(() =>
            {
                var export = orders.ToolbarItems.OfType<Command>().First(c => c.Name == "ExportDB");
                export.MenuItemCommand.Execute(export.MenuItemCommandParameter);
            });
            // The app prints each mail it would send as a "mail: to , " line with the subject,
            // ending in "attached " and the zip's path.
            var mail = await app.WaitFor(() => app.AppOutput.Split('\n').LastOrDefault(l => l.StartsWith("mail: to , \"Mobile4ERP debug data from dana\"")));
            // IndexOf plus 9 skips the word "attached" and its space, leaving the path of the zip.
            // Its entry is named after the connection id.
            using (var zip = ZipFile.OpenRead(mail.Substring(mail.IndexOf("attached ") + 9).Trim()))
                Assert.Contains(zip.Entries, e => e.Name == "db_demo.db3");

            // A connection the ERP runs in debug mode (its syncs say so) offers the debug entries in
            // Settings.
            await app.OpenConnection("Demo Outlet - dana");
            // RunSync waits until the sync timestamp changes, so the debug flag that the sync
            // reports is in place before Settings opens.
            await app.RunSync();
            var settings = await app.OpenSettings();
            Assert.Equal(new[] { "ExportDB", "ShowCommandNameString" }, await app.Run(() => settings.Items.Take(2).Select(c => c.Name).ToArray()));
            // Earlier export mails are counted so that Skip(mails) picks only the mail this export
            // sends.
            var mails = app.AppOutput.Split('\n').Count(l => l.StartsWith("mail: to , \"Mobile4ERP debug data from dana\""));
            await app.MenuItem(settings, "ExportDB");
            mail = await app.WaitFor(() => app.AppOutput.Split('\n').Where(l => l.StartsWith("mail: to , \"Mobile4ERP debug data from dana\"")).Skip(mails).FirstOrDefault());
            using (var zip = ZipFile.OpenRead(mail.Substring(mail.IndexOf("attached ") + 9).Trim()))
                Assert.Contains(zip.Entries, e => e.Name == "db_demo-outlet.db3");
        }

        [Fact]
        public async Task AboutShowsTheVersionTheLoginAndTheLastSync()
        {
            await app.LogIn();
            await setting("About");
            var about = await app.WaitFor(() => App.INSTANCE.CurrentViewModel as AboutViewModel);
            // Version starts with the assembly version followed by ", updated_on ".
            Assert.StartsWith(typeof(App).Assembly.GetName().Version + ", updated_on ", await app.Run(() => about.Version));
            Assert.Equal("dana", await app.Run(() => about.LoginName));
            Assert.Equal("Demo Furniture - dana (demo)", await app.Run(() => about.ConnectionName));
            Assert.Equal("furniture", await app.Run(() => about.CompanyName));
            // SyncTimestamp is stored as yyyyMMddHHmmss. About shows it formatted with the date
            // format of Translate.CurrentCulture.
            var synced = await app.Run(() => DateTime.ParseExact(Connection.ActiveConnection.SyncTimestamp, "yyyyMMddHHmmss", null));
            Assert.Equal(synced.ToString(Translate.CurrentCulture.DateTimeFormat), await app.Run(() => about.LastSyncTime));
        }

        [Fact]
        public async Task ANewerVersionOnThePortalRaisesAnUpdateNotification()
        {
            // This payload identifies the update notification in the shade.
            const string update = "{\"PageName\":\"NGV_GOOGLEPLAY\"}";
            await app.LogIn();
            // The version check made at login posts the notification, so the test waits for it
            // before going on.
            await app.WaitFor(() => PriraLix.MobileErp.Start.NotificationManager.Shade.Items.Contains(update));

            // A check within seven days of the last asks the portal nothing and notifies nothing.
            await app.Run(() => Settings.CheckVersionCmd(false));
            // The empty Run makes one more round trip through the app before the shade is counted.
            await app.Run(() => { });
            // Exactly one entry equal to the payload must be in the shade, so the second check
            // added none.
            Assert.Single(PriraLix.MobileErp.Start.NotificationManager.Shade.Items, update);

            // Asked by the user, the update is offered with the address it is installed from.
            await app.Run(() => { _ = Settings.CheckVersionCmd(true); });
            Assert.StartsWith("update_ver_message", await app.Ok());
            await app.WaitFor(() => app.AppOutput.Contains("update: market://details?id=com.priralix.mobile4erp\n"));

            // Tapped, the notification opens the app's own store page.
            var seen = app.AppOutput.Length;
            PriraLix.MobileErp.Start.NotificationManager.Tap(update);
            await app.WaitFor(() => app.AppOutput.Substring(seen).Contains("update: market://details?id=com.priralix.mobile4erp\n"));
        }
    }
}
