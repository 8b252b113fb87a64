using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PriraLix.MobileErp.Models;
using Xamarin.Forms;
using Xunit;

namespace PriraLix.MobileErp.Tests
{
    /// <summary>
    /// Synchronising: the user's changes go to the server, which applies them and answers; the
    /// change log; the sync settings; the phone's contacts and calendar; pushes and links; the
    /// records a sync marks new.
    /// </summary>
    [Collection("App")]
    public class SyncTests
    {
        readonly AppFixture app;

        public SyncTests(AppFixture app) => this.app = app;

        Change set(string table, string column, string value, string key = null) => new Change { TableName = table, PrimaryKey = key, ColumnName = column, Value = value };

        Task<object> local(string sql) => app.Run(() => Connection.ActiveConnection.ExecuteQuery(sql).FirstOrDefault()?[0]);

        /// <summary>
        /// Edit, the new value, OK.
        /// </summary>
        async Task edit(PageViewModel page, string column, string value)
        {
            await app.Run(() =>
            {
                if (!page.IsEditMode)
                    page.StartEditCommand();
                page.Items.Single(f => f.ColumnName == column).SetValue(value);
                page.EditOkCommand.Execute(null);
            });
            await app.WaitFor(() => !page.IsEditMode || App.INSTANCE.CurrentViewModel != page);
        }

        /// <summary>
        /// Hamburger, Settings, then Sync: the sync settings menu.
        /// </summary>
        async Task<MenuViewModel> syncSettings()
        {
            await app.MenuItem(await app.OpenSettings(), "Sync");
            return await app.WaitFor(() => !App.INSTANCE.NavigationInProgress && App.INSTANCE.CurrentViewModel is MenuViewModel m && m.Title == SyncSettings.SyncSettingsName ? m : null);
        }

        async Task itemMenu(ListRecord row, string name)
        {
            await app.Run(() => row.ItemMenuCmd.Execute(row));
            await app.PopupItem(c => (c as Command)?.Name == name);
        }

        static string shown(ListRecord row, string column) => row.ListFields.Single(f => f.ColumnName == column).DisplayText;

        /// <summary>
        /// The change log row of the record's changes.
        /// </summary>
        Task<ChangeRecord> changeRow(ChangeListViewModel log, string table, string key) =>
            app.WaitFor(() => log.Items.OfType<ChangeRecord>().SingleOrDefault(r => r.Items.Any(c => c.TableName == table && c.PrimaryKey == key)));

        /// <summary>
        /// A manual sync sends the user's change; the server applies it, works out the order's
        /// total, and its answer shows that total on the device.
        /// </summary>
        [Fact]
        public async Task ManualSyncSendsTheChangeAndBringsBackWhatTheServerWorkedOut()
        {
            await app.LogIn();
            var order = await app.Row<PageViewModel>(await app.Tile<RecordListViewModel>("Orders"), "OrderNo", "1001");
            var lines = await app.Tap<RecordListViewModel>(order, "OrderLines");
            await edit(await app.Row<PageViewModel>(lines, "PartName", "Office chair"), "Quantity", "3");
            Assert.NotEmpty(await app.Run(() => Connection.ActiveConnection.AllPendingChanges));

            var before = app.AppOutput.Length;
            await app.RunSync();
            Assert.Contains("loading: sync_msg", app.AppOutput.Substring(before));
            var line = app.ServerRows("OrderItems").Single(r => r[0] == "1");
            Assert.Equal(("3", "1350"), (line[4], line[6]));
            Assert.Equal("2550", app.ServerRows("Orders").Single(r => r[0] == "1001")[6]);
            Assert.Empty(await app.Run(() => Connection.ActiveConnection.AllPendingChanges));
            var orders = await app.Tile<RecordListViewModel>("Orders");
            Assert.Equal("2,550", await app.Run(() => shown(orders.Items.Single(r => shown(r, "OrderNo") == "1001"), "Total")));
        }

        /// <summary>
        /// The change log lists the pending change, shows what it changes, and undoes it.
        /// </summary>
        [Fact]
        public async Task ChangeLogShowsThePendingChangeAndUndoesIt()
        {
            await app.LogIn();
            var customer = await app.Row<PageViewModel>(await app.Tile<RecordListViewModel>("Customers"), "CustName", "Sunny School");
            await edit(customer, "City", "Ashdod");

            await app.MenuItem(await syncSettings(), "ChangeLog");
            var log = await app.Next<ChangeListViewModel>(null);
            var row = await changeRow(log, "Customers", "5");
            Assert.Equal("clock", await app.Run(() => shown(row, "Status")));
            await app.Run(() => log.TapCommandForRecord(row).Execute(row));
            var details = await app.Next<RecordListViewModel>(log);
            Assert.Equal(new[] { "City", "Rehovot", "Ashdod" }, await app.Run(() => new[] { "ColumnName", "FromValue", "ToValue" }.Select(c => shown(details.Items.Single(), c))));
            await app.Run(() => App.INSTANCE.NavigateBack());
            await app.WaitFor(() => App.INSTANCE.CurrentViewModel == log);

            await itemMenu(row, "ChangeUndo");
            Assert.Equal("undo_changes_question", await app.Ok());
            await app.WaitFor(() => !log.Items.OfType<ChangeRecord>().Any(r => r.Items.Any(c => c.TableName == "Customers" && c.PrimaryKey == "5")));
            Assert.Equal("Rehovot", await local("select City from Customers where PrimaryKey = '5'"));
        }

        /// <summary>
        /// Refused change: another user deleted the order the user edited; the sync ends with
        /// an error that leads to the change log, where it is explained, retried and undone.
        /// </summary>
        [Fact]
        public async Task ARefusedChangeLeadsToTheChangeLogWhereItIsExplainedRetriedAndUndone()
        {
            await app.LogIn();
            var key = await app.BackOfficeAdds("Orders", "Remarks", "From the office", set("Orders", "CustNo", "C1002"),
                set("Orders", "CustName", "Harbour Cafe"), set("Orders", "OrderDate", "2026-12-10"), set("Orders", "Remarks", "From the office"));
            await app.RunSync();
            await edit(await app.Row<PageViewModel>(await app.Tile<RecordListViewModel>("Orders"), "OrderNo", key), "Remarks", "Ring twice");
            await app.BackOffice(new Change { TableName = "Orders", PrimaryKey = key, ColumnName = "Remarks", Deleted = true });

            await app.TapSync();
            Assert.Equal("sync_one_error_msg", await app.Ok());
            var log = await app.Next<ChangeListViewModel>(null);
            var row = await changeRow(log, "Orders", key);
            var error = $"Record {key} does not exist in Orders";
            Assert.Equal(("exclamation_sign", error), await app.Run(() => (shown(row, "Status"), shown(row, "Message"))));
            await itemMenu(row, "ChangeShowError");
            Assert.Equal(error, await app.Ok());

            await itemMenu(row, "ChangeRetry");
            row = await app.WaitFor(() => log.Items.OfType<ChangeRecord>().SingleOrDefault(r => r.Items.Any(c => c.PrimaryKey == key) && shown(r, "Status") == "clock"));
            Assert.Empty(await app.Run(() => Connection.ActiveConnection.AllErrors));
            await itemMenu(row, "ChangeUndo");
            await app.Ok();
            await app.WaitFor(() => !log.Items.OfType<ChangeRecord>().Any(r => r.Items.Any(c => c.PrimaryKey == key)));
            Assert.Empty(await app.Run(() => Connection.ActiveConnection.AllPendingChanges.Where(c => c.PrimaryKey == key)));
        }

        /// <summary>
        /// Auto sync is off until the user turns it on in the sync settings; then leaving an
        /// edited record sends the change by itself.
        /// </summary>
        [Fact]
        public async Task AutoSyncSettingSendsTheChangeOnLeavingTheRecord()
        {
            await app.LogIn();
            var menu = await syncSettings();
            var auto = await app.Run(() => menu.Items.Single(c => c.Name == AdvancedSettings.AutoSyncStateKey));
            Assert.Equal("cancel_mark", await app.Run(() => auto.Icon));
            await app.MenuItem(menu, AdvancedSettings.AutoSyncStateKey);
            Assert.Equal("ok_mark", await app.Run(() => auto.Icon));
            try
            {
                var customer = await app.Row<PageViewModel>(await app.Tile<RecordListViewModel>("Customers"), "CustName", "Blue Desk Studio");
                await edit(customer, "Address", "41 Jaffa St");
                await app.Run(() => App.INSTANCE.NavigateBack());
                await app.WaitFor(() => app.ServerRows("Customers").Single(r => r[0] == "3")[5] == "41 Jaffa St", 60);
            }
            finally
            {
                await app.Run(() => Preference.UpdateState(AdvancedSettings.AutoSyncStateKey, false));
            }
        }

        static List<Contact> contacts() => Start.Contacts.Book.Items.Select(e => e.Contact).ToList();

        /// <summary>
        /// Turned on in the sync settings, the customers go to the phone's contacts and the
        /// orders to its calendar; a customer the ERP changes is changed on the phone at the next
        /// sync; turned off, both are taken off the phone.
        /// </summary>
        [Fact]
        public async Task CustomersGoToThePhonesContactsAndOrdersToItsCalendar()
        {
            await app.LogIn();
            var menu = await syncSettings();
            try
            {
                await app.MenuItem(menu, "SyncContacts");
                var customers = Convert.ToInt32(await local("select count(*) from Customers"));
                await app.WaitFor(() => contacts().Count == customers);
                Assert.Contains(contacts(), c => c.ContactName == "Sunny School" && c.PhoneNum == "+972-8-5551005" && c.City == "Rehovot");
                await app.WaitFor(() => menu.Items.Single(c => c.Name == "SyncContacts").Title.EndsWith($"({customers}/{customers})"));

                await app.MenuItem(menu, "SyncCalendar");
                Assert.Equal("calendar_name Demo Furniture - dana", await app.Ok());
                Assert.Contains(Start.Calendars.Events.Items, e => e.Event.Subject == "Green Office Ltd" && e.Event.Date == "2026-11-02"
                    && e.Event.Url.Split(':', 2)[1] == "priform#ORDERS:1001:demo:demo.ini");

                await app.BackOffice(set("Customers", "Phone", "+972-4-5559999", "4"));
                await app.RunSync();
                Assert.Single(contacts(), c => c.ContactName == "North Hotel" && c.PhoneNum == "+972-4-5559999");
                Assert.Equal(customers, contacts().Count);

                menu = await syncSettings();
                await app.MenuItem(menu, "SyncContacts");
                Assert.Equal("contacts_cancelsync", await app.Ok());
                await app.WaitFor(() => contacts().Count == 0);
                await app.MenuItem(menu, "SyncCalendar");
                Assert.Equal("calendar_cancelsync", await app.Ok());
                Assert.Equal("calendar_canceledsync", await app.Ok());
                Assert.Empty(Start.Calendars.List.Items);
            }
            finally
            {
                await app.Run(() =>
                {
                    Preference.UpdateState(SyncSettings.SyncContactStateKey(), false);
                    Preference.UpdateState(SyncSettings.SyncCalendarStateKey(), false);
                });
            }
        }

        /// <summary>
        /// As the phone hands them to the start: a push about a customer shows a
        /// notification, whose tap opens its page or runs its command; a link to an order by its
        /// number opens the order; a sync push syncs in the background; a wipe push deletes the connection of the
        /// customer and user it names.
        /// </summary>
        [Fact]
        public async Task NotificationsAndLinksOpenTheRecordAndASyncPushSyncs()
        {
            await app.LogIn();
            await app.Home();
            var name = await app.Run(() => Connection.ActiveConnection.Name);
            async Task tapNotification(string data)
            {
                var push = $"{{\"ConnectionName\":\"{name}\",\"PageName\":\"CustomerPage\",{data}}}";
                Start.Program.Deliver("push " + push);
                await app.WaitFor(() => Start.NotificationManager.Shade.Items.Contains(push));
                Start.NotificationManager.Tap(push);
            }
            await tapNotification("\"Key\":\"3\"");
            await app.WaitFor(() => !App.INSTANCE.NavigationInProgress && App.INSTANCE.CurrentViewModel is PageViewModel p && Taps.Shown(p, "CustName") == "Blue Desk Studio");
            await tapNotification("\"Key\":\"1\",\"CommandName\":\"CustomerOrders\"");
            var orders = await app.WaitFor(() => !App.INSTANCE.NavigationInProgress && App.INSTANCE.CurrentViewModel is RecordListViewModel l && l.RecList.Name == "OrdersList" ? l : null);
            Assert.All(await app.Column(orders, "CustName"), n => Assert.Equal("Green Office Ltd", n));

            // The start takes the part of a link after its scheme, whatever the scheme is.
            Start.Program.Deliver("link erp:priform#ORDERS:1002:demo:demo.ini");
            await app.WaitFor(() => App.INSTANCE.CurrentViewModel is PageViewModel p && Taps.Shown(p, "OrderNo") == "1002");

            await app.Home();
            await app.BackOffice(set("Items", "PartDesc", "LED desk lamp, dimmable", "4"));
            Start.Program.Deliver($"push {{\"ConnectionName\":\"{name}\",\"PageName\":\"_CLOUDSYNC_\",\"Key\":\"_CLOUDSYNC_\"}}");
            await app.WaitFor(() => "LED desk lamp, dimmable".Equals(Connection.ActiveConnection.ExecuteQuery("select PartDesc from Items where PrimaryKey = 4").Single()[0]));

            // A wipe push names the customer and the user: that connection alone is deleted.
            Start.Program.Deliver("push {\"CustomerCode\":\"outlet\",\"UserName\":\"dana\",\"PageName\":\"BLOCK\",\"Key\":\"BLOCK\"}");
            await app.WaitFor(() => Database.Connections.Select(c => c.Id).SequenceEqual(new[] { "demo" }));
            // A wipe of the active connection, the last one, leaves the login page up.
            Start.Program.Deliver("push {\"CustomerCode\":\"furniture\",\"UserName\":\"dana\",\"PageName\":\"BLOCK\",\"Key\":\"BLOCK\"}");
            await app.WaitFor(() => !App.INSTANCE.NavigationInProgress && App.INSTANCE.CurrentViewModel is LoginViewModel);
            await app.LogOut();
        }

        /// <summary>
        /// The badge of the start page's tile, once it reads as expected.
        /// </summary>
        Task badge(string tile, string expected) =>
            app.WaitFor(() => Taps.Tree(App.INSTANCE.CurrentPage).OfType<MenuButton>().Single(b => b.CommandName == tile).TextToDraw == expected);

        async Task<string[]> markedCustomers()
        {
            var list = await app.Tile<RecordListViewModel>("Customers");
            return await app.Run(() => list.Items.Where(r => r.MarkAsNew).Select(r => shown(r, "CustName")).ToArray());
        }

        /// <summary>
        /// New records: a sync's insert marks the record new, the tile counts it and the list marks
        /// it; "all read" clears the mark; a delete forgets it; a rebuild (the ERP's definitions
        /// changed) marks only the rows the device did not have.
        /// </summary>
        [Fact]
        public async Task RecordsASyncBringsAreMarkedNewUntilReadOrDeleted()
        {
            await app.LogIn();
            var bakery = await app.BackOfficeAdds("Customers", "CustNo", "C2001", set("Customers", "CustNo", "C2001"), set("Customers", "CustName", "Corner Bakery"));
            await app.RunSync();
            await badge("Customers", "1");
            Assert.Equal(new[] { "Corner Bakery" }, await markedCustomers());
            await app.Run(() =>
            {
                var read = App.INSTANCE.CurrentViewModel.ToolbarItems.Single(c => (c as Command)?.Name == BaseViewModel.ClearNewCmdName);
                read.MenuItemCommand.Execute(read.MenuItemCommandParameter);
            });
            Assert.Empty(await markedCustomers());
            await app.Home();
            await badge("Customers", null);

            var bar = await app.BackOfficeAdds("Customers", "CustNo", "C2002", set("Customers", "CustNo", "C2002"), set("Customers", "CustName", "Night Owl Bar"));
            await app.RunSync();
            await badge("Customers", "1");
            await app.BackOffice(new Change { TableName = "Customers", PrimaryKey = bar, ColumnName = "CustName", Deleted = true });
            await app.RunSync();
            await badge("Customers", null);

            var deli = await app.BackOfficeAdds("Customers", "CustNo", "C2003", set("Customers", "CustNo", "C2003"), set("Customers", "CustName", "Deli"),
                set("Menus", "MenuTitle", "Demo Furniture", "MainMenu"));
            await app.RunSync();
            await app.Home();
            await badge("Customers", "1");
            Assert.Equal(new[] { "Deli" }, await markedCustomers());

            await app.BackOffice(new Change { TableName = "Customers", PrimaryKey = bakery, ColumnName = "CustName", Deleted = true },
                new Change { TableName = "Customers", PrimaryKey = deli, ColumnName = "CustName", Deleted = true });
            await app.RunSync();
        }
    }
}
