/*
 * Drives the running app end to end through the shared AppFixture, covering login, connections,
 * exit, reload, reset, Home and favourites. Each test first puts the session into a known state
 * with LogOut or LogIn, because the app, its data folder and the server persist from one test to
 * the next. Taps and reads happen on the app's main loop through app.Run, and each step waits
 * through app.WaitFor or app.Popup for the page, popup or sync it expects before asserting.
 * Private helpers play the login page's input, the phone's browser for single sign-on, and adding
 * a favourite.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;

namespace PriraLix.MobileErp.Tests
{
    /// <summary>
    /// The account and the session: logging in, opening a connection (with its password),
    /// reloading the connections, reset and exit, the hamburger menu's Home and the favourites.
    /// </summary>
    [Collection("App")]
    public class AccountTests
    {
        /// <summary>
        /// Phone numbers of two more users besides AppFixture.Phone: Avi's connection is opened
        /// with the password 1234 here, and Tal's through the single sign-on flow.
        /// </summary>
        const string Avi = "0507654321";
        const string Tal = "0508642097";

        /// <summary>
        /// One fixture for the whole "App" collection, so whatever a test leaves behind (user,
        /// connection, favourites, files) is what the next test starts from.
        /// </summary>
        readonly AppFixture app;

        public AccountTests(AppFixture app) => this.app = app;

        [Fact]
        public async Task UnknownPhoneAndWrongCodesAreRefusedAndTheThirdStartsOver()
        {
            // Logging out first makes the login page ask for a phone number, whatever the previous
            // test left.
            await app.LogOut();
            var login = (LoginViewModel)await app.ViewModel();
            await Enter(login, "0500000000");
            // WaitFor keeps polling while HasError is false (the lambda gives null), then returns
            // the message; an unknown number gets no SMS.
            Assert.Equal("0500000000 is not registered", await app.WaitFor(() => login.HasError ? login.Message : null));
            Assert.False(login.SmsSent);

            await Enter(login, AppFixture.Phone);
            await app.WaitFor(() => login.SmsSent);
            // The wrong code is picked against the code the server wrote for this phone: "111111"
            // if the real one is "000000", otherwise "000000", so it never matches.
            var wrong = File.ReadAllText(Path.Combine(app.ServerData, "codes", AppFixture.Phone + ".txt")) == "000000" ? "111111" : "000000";
            // The first two wrong codes keep the code entry open and show login_wrong_code; the
            // third brings the retry popup.
            for (int i = 0; i < 2; i++)
            {
                await Enter(login, wrong);
                // The three values are read together on the main loop, so they come from one
                // consistent state.
                Assert.Equal((true, true, "login_wrong_code"), await app.Run(() => (login.SmsSent, login.HasError, login.Message)));
            }
            await Enter(login, wrong);
            var retry = await app.Popup<PopupDialogViewModel>();
            Assert.Equal("retryToLogin", retry.Message);
            await app.Run(() => retry.OkButtonCommand.Execute(null));
            // After the retry popup is accepted, the page is back to phone entry: no SMS state and
            // the phone placeholder hint.
            await app.WaitFor(() => !login.SmsSent && login.Hint == "login_phone_placeholder");
        }

        [Fact]
        public async Task PasswordConnectionOpensAtStartAndFromTheListOnlyWithItsPassword()
        {
            // LogIn with a password answers the connection's password prompt during the first
            // login.
            await app.LogIn(Avi, "1234");
            var open = await app.MenuItem<ConnectionsViewModel>(await app.OpenSettings(), "ConnectionList");
            // Opening the same connection from the list asks for its password again.
            await app.Run(() => open.ItemTappedCmd.Execute(open.Items.Single()));
            var prompt = await app.Popup<PopupEntryDialogViewModel>();
            await app.Run(() =>
            {
                prompt.Message = "1234";
                prompt.OkButtonCommand.Execute(null);
            });
            await app.WaitFor(() => App.INSTANCE.CurrentViewModel is TilesMenuViewModel && Connection.IsActiveAndValid && !Sync.SyncInProgress);
            // The id is kept to show that the connection reopened after the restart is the same
            // one.
            var id = await app.Run(() => Connection.ActiveConnection.Id);
            await app.Exit();
            // Start waits for the password prompt itself when the connections page tries to
            // connect on start, so the prompt is already up here.
            await app.Start();
            // The connections page lies under that prompt; it is used to retry after the wrong
            // password.
            var list = (ConnectionsViewModel)await app.ViewModel();
            prompt = await app.Popup<PopupEntryDialogViewModel>();
            Assert.True(prompt.IsPassword);
            Assert.Equal("four digits", prompt.Hint);
            await app.Run(() =>
            {
                prompt.Message = "4321";
                prompt.OkButtonCommand.Execute(null);
            });
            var refused = await app.Popup<PopupDialogViewModel>();
            Assert.Equal("incorrect_password", refused.Message);
            await app.Run(() => refused.OkButtonCommand.Execute(null));

            await app.Run(() => list.ItemTappedCmd.Execute(list.Items.Single()));
            prompt = await app.Popup<PopupEntryDialogViewModel>();
            await app.Run(() =>
            {
                prompt.Message = "1234";
                prompt.OkButtonCommand.Execute(null);
            });
            // Null while a sync runs, so the wait ends only on the start page with the sync
            // finished.
            var menu = await app.WaitFor(() => Sync.SyncInProgress ? null : App.INSTANCE.CurrentViewModel as TilesMenuViewModel);
            Assert.Equal("Demo Furniture", menu.Title);
            Assert.Equal(("avi", id), await app.Run(() => (Connection.ActiveConnection.Login, Connection.ActiveConnection.Id)));

            // A user of two connections picks from the list; leaving one with unsent changes asks first.
            await app.LogIn();
            var page = await app.Row<PageViewModel>(await app.Tile<RecordListViewModel>("Customers"), "CustName", "Harbour Cafe");
            await app.Run(() => page.StartEditCommand());
            // Editing a customer's phone leaves an unsent change, which makes switching
            // connections warn.
            await app.Run(() => page.Items.First(f => f.ColumnName == "Phone").SetValue("+972-4-5550001"));
            await app.Run(() => page.EditOkCommand.Execute(null));
            await app.WaitFor(() => !page.IsEditMode);
            list = await app.MenuItem<ConnectionsViewModel>(await app.OpenSettings(), "ConnectionList");
            Assert.Equal(new[] { "Demo Furniture - dana", "Demo Outlet - dana" }, await app.Run(() => list.Items.Select(c => c.Name).ToArray()));
            await app.Run(() => list.ItemTappedCmd.Execute(list.Items[1]));
            var warning = await app.Popup<PopupDialogViewModel>();
            Assert.Equal("exist_pending_changes_warning", warning.Message);
            // Cancelling the warning keeps the current connection, as the next assertion checks.
            await app.Run(() => warning.CancelButtonCommand.Execute(null));
            await app.WaitFor(() => App.INSTANCE.popupPage == null);
            Assert.Equal("demo", await app.Run(() => Connection.ActiveConnection.Id));
            await app.Run(() => list.ItemTappedCmd.Execute(list.Items[1]));
            warning = await app.Popup<PopupDialogViewModel>();
            // Accepting the warning switches to the second connection and opens its start page.
            await app.Run(() => warning.OkButtonCommand.Execute(null));
            await app.WaitFor(() => Connection.ActiveConnection?.Id == "demo-outlet" && App.INSTANCE.CurrentViewModel is TilesMenuViewModel);

            // Single sign-on: the browser opens the address the app prints, and the address it is
            // sent back to reaches the app. A code issued for another challenge fails the app's
            // verifier and is refused; the next sign-in opens the connection and syncs.
            var opened = Opened().Length;
            // Not awaited yet: this login completes only after the browser steps below send the
            // app back its link.
            var signedIn = app.LogIn(Tal);
            // The code challenge in the address is replaced by a different 43-character value, so
            // the code the server issues does not match the app's verifier.
            await Browse(opened, new string('A', 43));
            var told = new List<string>();
            // Each popup that comes up is recorded and dismissed, until network_error has been
            // seen and the app has printed a further browser address.
            await app.WaitFor(() =>
            {
                if (App.INSTANCE.popupPage?.BindingContext is PopupDialogViewModel d)
                {
                    told.Add(d.Message);
                    d.CancelButtonCommand.Execute(null);
                }
                return told.Contains("network_error") && Opened().Length > opened + 1;
            });
            Assert.Contains("authorization_failed", told);
            // The second sign-in uses the address unchanged, which lets the pending login finish.
            await Browse(opened + 1);
            await signedIn;
            Assert.Equal("tal", await app.Run(() => Connection.ActiveConnection.Login));
        }

        [Fact]
        public async Task ExitAsksFirstAndTheReopenedAppShowsTheStartPage()
        {
            await app.LogOut();
            await app.LogIn();
            // The hamburger's exit item asks for confirmation; cancelling it leaves the start page
            // current.
            await app.Hamburger(i => i.MenuItemIcon == "exit");
            var confirm = await app.Popup<PopupDialogViewModel>();
            Assert.Equal("exit_confirm_message", confirm.Message);
            await app.Run(() => confirm.CancelButtonCommand.Execute(null));
            await app.WaitFor(() => App.INSTANCE.popupPage == null);
            var menu = Assert.IsType<TilesMenuViewModel>(await app.ViewModel());
            // The server's Exit tile asks the same.
            await app.Run(() => menu.ItemTappedCmd.Execute(menu.Items.Single(c => c?.Name == "Exit")));
            confirm = await app.Popup<PopupDialogViewModel>();
            Assert.Equal(("exit_confirm_message", "Exit"), (confirm.Message, await app.Run(() => menu.Items.Single(c => c?.Name == "Exit").Title)));
            await app.Run(() => confirm.CancelButtonCommand.Execute(null));
            await app.WaitFor(() => App.INSTANCE.popupPage == null);

            // Exit and start again: the app reopens on the connection's start page, with no login.
            await app.Exit();
            await app.Start();
            menu = Assert.IsType<TilesMenuViewModel>(await app.ViewModel());
            Assert.Equal("Demo Furniture", menu.Title);

            // The server's Sign out tile, with nothing left to send, wipes the connection and
            // closes the app, which opens again at the login page.
            await app.Run(() => menu.ItemTappedCmd.Execute(menu.Items.Single(c => c?.Name == "SignOut")));
            // Signing out closes the app, so its main loop thread ends; Join returns false if that
            // takes longer than 30 seconds.
            Assert.True(app.Loop.Thread.Join(TimeSpan.FromSeconds(30)));
            // The connection's database file is gone.
            Assert.False(File.Exists(Path.Combine(app.AppData, "databases", "db_demo.db3")));
            await app.Start();
            Assert.IsType<LoginViewModel>(await app.ViewModel());
        }

        [Fact]
        public async Task ReloadAsksFirstThenRebuildsTheConnectionFromThePortal()
        {
            await app.LogIn(Avi, "1234");
            var list = await app.MenuItem<ConnectionsViewModel>(await app.OpenSettings(), "ConnectionList");
            // The reload command sits on the connection list's toolbar and is found by its command
            // name.
            var reload = await app.Run(() => list.ToolbarItems.Single(i => (i as Command)?.Name == "ReloadConnections"));
            await app.Run(() => reload.MenuItemCommand.Execute(null));
            var confirm = await app.Popup<PopupDialogViewModel>();
            Assert.Equal("data_delete_confirm_label", confirm.Message);
            await app.Run(() => confirm.CancelButtonCommand.Execute(null));
            await app.WaitFor(() => App.INSTANCE.popupPage == null);
            // After cancelling, the same list view model is still current.
            Assert.Same(list, await app.ViewModel());

            // The connection comes anew from the portal: its password is asked again.
            await app.Run(() => reload.MenuItemCommand.Execute(null));
            confirm = await app.Popup<PopupDialogViewModel>();
            await app.Run(() => confirm.OkButtonCommand.Execute(null));
            // The rebuilt connection asks for its password again, with the hint it had before.
            var prompt = await app.Popup<PopupEntryDialogViewModel>();
            Assert.Equal("four digits", prompt.Hint);
            await app.Run(() =>
            {
                prompt.Message = "1234";
                prompt.OkButtonCommand.Execute(null);
            });
            await app.WaitFor(() => App.INSTANCE.CurrentViewModel is TilesMenuViewModel && Connection.IsActiveAndValid && !Sync.SyncInProgress);
            // A single connection remains, named after the company and the user.
            Assert.Equal("Demo Furniture - avi", await app.Run(() => Database.Connections.Single().Name));
        }

        [Fact]
        public async Task ResetAsksFirstThenWipesConnectionsAndFavouritesAndShowsTheLogin()
        {
            await app.LogIn();
            // A favourite is added so the reset can be shown to clear favourites too.
            await AddFavorite("Items", "Items");
            var database = Path.Combine(app.AppData, "databases", "db_demo.db3");
            Assert.True(File.Exists(database));
            var advanced = await app.MenuItem<MenuViewModel>(await app.OpenSettings(), "Advanced");
            var reset = await app.Run(() => advanced.Items.Single(c => c.Name == "LoadConnections"));
            await app.Run(() => advanced.ItemTappedCmd.Execute(reset));
            var confirm = await app.Popup<PopupDialogViewModel>();
            await app.Run(() => confirm.CancelButtonCommand.Execute(null));
            await app.WaitFor(() => App.INSTANCE.popupPage == null);
            // Cancelling keeps the Advanced page current and the database file in place.
            Assert.Same(advanced, await app.ViewModel());
            Assert.True(File.Exists(database));

            await app.Run(() => advanced.ItemTappedCmd.Execute(reset));
            confirm = await app.Popup<PopupDialogViewModel>();
            await app.Run(() => confirm.OkButtonCommand.Execute(null));
            // The reset ends on the login page as the only page on the navigation stack.
            await app.WaitFor(() => App.INSTANCE.CurrentViewModel is LoginViewModel && App.INSTANCE.MainPage.Navigation.NavigationStack.Count == 1);
            Assert.Empty(await app.Run(() => Database.Connections));
            Assert.Null(await app.Run(() => App.Favorites));
            Assert.False(File.Exists(database));
        }

        [Fact]
        public async Task HomeInTheHamburgerMenuLeadsBackToTheStartPage()
        {
            await app.LogIn();
            await app.Row<PageViewModel>(await app.Tile<RecordListViewModel>("Customers"), "CustName", "Harbour Cafe");
            // The first element of what the hamburger returns for the Home match is the Home
            // command itself; its title names the connection and the user.
            var home = (await app.Hamburger(i => (i as Command)?.Name == "Home"))[0];
            Assert.Equal(("Home", "Demo Furniture - dana"), (((Command)home).Name, home.MenuItemTitle));
            // The start page is all that is left: there is no way back.
            var menu = await app.WaitFor(() => App.INSTANCE.MainPage.Navigation.NavigationStack.Count == 1 ? App.INSTANCE.CurrentViewModel as TilesMenuViewModel : null);
            Assert.Equal("Demo Furniture", menu.Title);
        }

        [Fact]
        public async Task FavouritesOpenTheirListAndAreRenamedMovedAndDeleted()
        {
            await app.LogOut();
            await app.LogIn();
            // Two favourites, one renamed on creation, so the organise page has two rows to
            // reorder.
            await AddFavorite("Customers", "My customers");
            await AddFavorite("Orders", "Orders");
            await app.Home();
            // Picking the favourite by its title opens the Customers list.
            await app.Hamburger(i => i.MenuItemTitle == "My customers");
            var customers = await app.WaitFor(() => App.INSTANCE.CurrentViewModel as RecordListViewModel);
            Assert.Equal("Customers", customers.Title);

            // The same list again is refused.
            await app.Hamburger(i => (i as Command)?.Name == "Favorites");
            var name = await app.Popup<PopupEditorDialogViewModel>();
            await app.Run(() => name.OkButtonCommand.Execute(null));
            var exists = await app.Popup<PopupDialogViewModel>();
            Assert.Equal("favorite_exists", exists.Message);
            await app.Run(() => exists.OkButtonCommand.Execute(null));

            var organise = await app.MenuItem<FavoritesViewModel>(await app.OpenSettings(), "FavoritesMenu");
            Assert.Equal(new[] { "My customers", "Orders" }, await app.Run(() => organise.Items.Select(c => c.Title).ToArray()));
            // Moving the second row up swaps the two, as the next assertion shows.
            await app.Run(() => organise.ChangeItemOrder(organise.Items[1], true));
            Assert.Equal(new[] { "Orders", "My customers" }, await app.Run(() => organise.Items.Select(c => c.Title).ToArray()));
            // The returned task is discarded; the rename popup it opens is awaited below.
            await app.Run(() => { _ = organise.TapCommand(organise.Items[1]); });
            var rename = await app.Popup<PopupEntryDialogViewModel>();
            await app.Run(() =>
            {
                rename.Message = "Clients";
                rename.OkButtonCommand.Execute(null);
            });
            await app.WaitFor(() => organise.Items[1].Title == "Clients");
            // Deleting "Orders", now the first row, leaves only the renamed favourite.
            await app.Run(() => { _ = organise.DeleteCommand(organise.Items[0]); });
            var delete = await app.Popup<PopupDialogViewModel>();
            await app.Run(() => delete.OkButtonCommand.Execute(null));
            await app.WaitFor(() => organise.Items.Count == 1);

            // Run from another connection, the favourite switches back to its own and runs there.
            await app.OpenConnection("Demo Outlet - dana");
            var menu = await app.Hamburger(i => i.MenuItemTitle == "Clients");
            Assert.Equal(new[] { "Clients" }, menu.OfType<FavoriteCommand>().Select(f => f.Title));
            Assert.Equal("Customers", (await app.Next<RecordListViewModel>(organise)).Title);
            Assert.Equal("demo", await app.Run(() => Connection.ActiveConnection.Id));
        }

        /// <summary>
        /// Opens the tile's list and adds it to the favourites under the name, through the
        /// hamburger menu.
        /// </summary>
        async Task AddFavorite(string tile, string name)
        {
            // The tile's list has to be open, because the Favorites command adds the current list.
            await app.Tile<RecordListViewModel>(tile);
            await app.Hamburger(i => (i as Command)?.Name == "Favorites");
            var entry = await app.Popup<PopupEditorDialogViewModel>();
            await app.Run(() =>
            {
                entry.Message = name;
                entry.OkButtonCommand.Execute(null);
            });
            await app.WaitFor(() => App.Favorites?.Any(f => f.Title == name));
        }

        /// <summary>
        string[] Opened() => app.AppOutput.Split('\n').Where(l => l.StartsWith("browser: ")).Select(l => l.Substring(9).Trim()).ToArray();

        /// <summary>
        /// The phone's browser: opens the address the app printed (the n-th, from 0), with the
        /// code challenge replaced when one is given; the address the sign-in sends it back to
        /// reaches the app as the start's link line.
        /// </summary>
        async Task Browse(int n, string challenge = null)
        {
            // Polls the app's printed output until the n-th browser address appears, then takes
            // that address.
            var address = await app.WaitFor(() => Opened().ElementAtOrDefault(n));
            if (challenge != null)
                address = Regex.Replace(address, "code_challenge=[^&]+", "code_challenge=" + challenge);
            // Redirects are not followed, so the answer's Location header holds the address the
            // sign-in sends back, which is passed on to the app as a link.
            using (var browser = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }))
            using (var answer = await browser.GetAsync(address))
                Start.Program.Deliver("link " + answer.Headers.Location.OriginalString);
        }

        /// <summary>
        /// Types the text into the login page, taps OK and waits for the portal's answer.
        /// </summary>
        async Task Enter(LoginViewModel login, string text)
        {
            await app.Run(() =>
            {
                // The same field holds the phone number or the SMS code, depending on the page's
                // stage.
                login.PhoneNumber = text;
                login.BtnCommand.Execute(null);
            });
            // Waits until the start project's popup menu service reports itself hidden, taken here
            // as the portal's answer having come.
            await app.WaitFor(() => !((Start.PopupMenuService)Xamarin.Forms.DependencyService.Get<IPopupMenu>()).Visible);
        }
    }
}
