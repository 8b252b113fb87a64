using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Xunit;

namespace PriraLix.MobileErp.Tests
{
    /// <summary>
    /// Reading the ERP data: the tiles menu, lists and their modes, search, filter and sort, the
    /// category tree and record pages, each reached as the user taps through the app.
    /// </summary>
    [Collection("App")]
    public class NavigationTests
    {
        readonly AppFixture app;

        public NavigationTests(AppFixture app) => this.app = app;

        [Fact]
        public async Task TilesMenuLoadsItsChartAndATileOpensItsList()
        {
            await app.LogIn();
            var menu = (TilesMenuViewModel)await app.ViewModel();
            Assert.Equal(("Demo Furniture", false), await app.Run(() => (menu.Title, menu.HasBackButton)));
            var chart = await app.Run(() => menu.Items.Single(c => c.Name == "SalesChart"));
            var url = await app.WaitFor(() => chart.Url);
            Assert.StartsWith(app.ServerUrl + "/furniture/PriraLixService.svc/attachment?filename=", url);
            Assert.Contains("Green Office Ltd", await new System.Net.Http.HttpClient().GetStringAsync(url));
            Assert.Equal("Sync", await app.Run(() => menu.Items.Single(c => c?.Name == "Sync").Title));

            var orders = await app.Tile<RecordListViewModel>("Orders");
            Assert.Equal(("Orders", true), await app.Run(() => (orders.Title, orders.HasBackButton)));
        }

        [Fact]
        public async Task ListShowsItsRowsTheOnlineRowsAndTheDaysOfItsCalendar()
        {
            await app.LogIn();
            var customers = await app.Tile<RecordListViewModel>("Customers");
            var names = await app.Column(customers, "CustName");
            Assert.Subset(names.ToHashSet(), new[] { "Blue Desk Studio", "Green Office Ltd", "Harbour Cafe", "North Hotel", "Sunny School" }.ToHashSet());

            // The online list holds what the server's list query returns: its open orders.
            var online = await app.Tile<RecordListViewModel>("OpenOrders");
            var open = app.ServerRows("Orders").Where(r => r[5] == "Open").Select(r => r[1]).OrderBy(n => n);
            Assert.Equal(open, (await app.Column(online, "OrderNo")).OrderBy(n => n));
            // Each row keeps the key the server sent with it: its order's own key.
            var keys = app.ServerRows("Orders").ToDictionary(r => r[1], r => r[0]);
            Assert.Equal((await app.Column(online, "OrderNo")).Select(n => keys[n]), await app.Run(() => online.Items.Select(r => r.PK.Value.ToString()).ToArray()));

            // The count bar: the rows and the sum of the summarized column.
            var orders = await app.OpenList("Orders");
            var total = app.ServerRows("Orders").Sum(r => double.Parse(r[6], CultureInfo.InvariantCulture)).ToString("0.##", CultureInfo.InvariantCulture);
            Assert.Equal($"Lines: {app.ServerRows("Orders").Length}, Total: {total}", await app.Run(() => orders.LinesCountTitle));
            var calendar = await app.Run(() => orders.ToolbarItems.Single(i => (i as Command)?.Name == "Calendar"));
            await app.Run(() => calendar.MenuItemCommand.Execute(null));
            try
            {
                await app.Run(() => orders.ChooseDateCommand.Execute(null));
                var date = await app.Popup<PopupDatetimeViewModel>();
                await app.Run(() =>
                {
                    date.CurrentValue = new DateTime(2026, 12, 1);
                    date.OkButtonCommand.Execute(null);
                });
                var day = await app.WaitFor(() => Taps.Values(orders, "OrderNo") is var n && n.Contains("1003") ? n : null);
                Assert.DoesNotContain("1001", day);
                Assert.Single((await app.Column(orders, "OrderDate")).Distinct());
            }
            finally
            {
                await app.Run(() => calendar.MenuItemCommand.Execute(null));
            }
        }

        [Fact]
        public async Task SearchNarrowsTheListAndTheDbSearchBringsRowsFromTheServer()
        {
            await app.LogIn();
            var customers = await app.Tile<RecordListViewModel>("Customers");
            await app.Run(() =>
            {
                customers.ShowSearchCommand.Execute(null);
                customers.SearchText = "desk";
            });
            Assert.Equal(new[] { "Blue Desk Studio" }, await app.WaitFor(() => Taps.Values(customers, "CustName") is var n && n.Length == 1 ? n : null));

            var search = await app.Tile<RecordListViewModel>("ItemSearch");
            Assert.Empty(await app.Column(search, "PartName"));
            await app.Run(() => search.KeyboardCommand.MenuItemCommand.Execute(null));
            var entry = await app.Popup<PopupEntryDialogViewModel>();
            await app.Run(() =>
            {
                entry.Message = "chair";
                entry.OkButtonCommand.Execute(null);
            });
            Assert.Equal(new[] { "Office chair" }, await app.WaitFor(() => Taps.Values(search, "PartName") is var n && n.Length > 0 ? n : null));
            // The server finds by the columns the list matches: a part number finds its rows.
            await app.Run(() => search.KeyboardCommand.MenuItemCommand.Execute(null));
            entry = await app.Popup<PopupEntryDialogViewModel>();
            await app.Run(() =>
            {
                entry.Message = "CH-";
                entry.OkButtonCommand.Execute(null);
            });
            Assert.Equal(new[] { "CH-100", "CH-200" }, await app.WaitFor(() => Taps.Values(search, "PartNo") is var n && n.Length == 2 ? n.OrderBy(x => x).ToArray() : null));

            // On a phone: the typed text, then the toolbar's search command.
            await app.Run(() =>
            {
                search.ShowSearchCommand.Execute(null);
                search.SearchText = "desk";
            });
            await app.TapItem("SearchItemsCmd");
            Assert.Equal(new[] { "Desk", "Desk lamp" }, await app.WaitFor(() => Taps.Values(search, "PartName") is var n && n.Contains("Desk lamp") ? n : null));
            // A found row opens its item's page.
            var item = await app.Row<PageViewModel>(search, "PartName", "Desk");
            Assert.Equal(("TB-100", "1,200"), await app.Run(() => (Taps.Shown(item, "PartNo"), Taps.Shown(item, "Price"))));
        }

        [Fact]
        public async Task FilterAndSortTheListAndTheSavedFilterComesBack()
        {
            await app.LogIn();
            var saveFilter = await app.Run(() => new DisplaySettings().Commands.Single(c => c.Name == DisplaySettings.SaveFilterStateKey));
            await app.Run(() => saveFilter.MenuItemCommand.Execute(null));
            try
            {
                var orders = await app.Tile<RecordListViewModel>("Orders");
                await app.Run(() => orders.FilterCommand.Execute(null));
                var filter = await app.Popup<FilterPopupViewModel>();
                await app.Check(filter, "Customer", "Green Office Ltd");
                await app.WaitFor(() => Taps.Values(orders, "CustName").All(n => n == "Green Office Ltd"));
                await app.Run(() => filter.OkButtonCommand.Execute(null));

                // With "save filter" on, the list opens again with the filter chosen before.
                var again = await app.Tile<RecordListViewModel>("Orders");
                var shown = await app.Column(again, "CustName");
                Assert.NotEmpty(shown);
                Assert.All(shown, n => Assert.Equal("Green Office Ltd", n));
            }
            finally
            {
                await app.Run(() => saveFilter.MenuItemCommand.Execute(null));
            }

            var order = await app.Row<PageViewModel>(await app.Tile<RecordListViewModel>("Orders"), "OrderNo", "1001");
            var lines = await app.Tap<RecordListViewModel>(order, "OrderLines");
            var sortIcon = await app.Run(() => lines.ToolbarItems.Single(i => (i as Command)?.Name == "Sort"));
            await app.Run(() => sortIcon.MenuItemCommand.Execute(sortIcon.MenuItemCommandParameter));
            var sort = await app.Popup<PopupMenuCustomButtonsViewModel>();
            await app.Run(() =>
            {
                var qty = sort.ItemsMenuItemCommand.Single(i => i.MenuItemTitle == "Qty");
                qty.MenuItemCommand.Execute(null);
                qty.MenuItemCommand.Execute(null);
                sort.OkButtonCommand.Execute(null);
            });
            await app.WaitFor(() => Taps.Values(lines, "Quantity") is var q && q.SequenceEqual(q.OrderByDescending(double.Parse)));
            Assert.Equal("sortTriangleActive", await app.Run(() => sortIcon.MenuItemIcon));
        }

        [Fact]
        public async Task CategoryTreeLeadsToThePartsAndTheirAttributeFilter()
        {
            await app.LogIn();
            var root = await app.Tile<RecordListViewModel>("ItemCategories");
            Assert.Equal(new[] { "Furniture", "Lighting" }, await app.Column(root, "Category"));
            var furniture = await app.Row<RecordListViewModel>(root, "Category", "Furniture");
            Assert.Equal("Furniture", await app.Run(() => furniture.Title));
            Assert.Equal(new[] { "Chairs", "Tables" }, await app.Column(furniture, "Category"));
            var chairs = await app.Row<RecordListViewModel>(furniture, "Category", "Chairs");
            Assert.Equal(new[] { "Furniture", "Chairs" }, await app.Run(() => chairs.CategoriesPathList.Cast<CommandLink>().Select(c => c.MenuItemTitle).TakeLast(2).ToArray()));
            Assert.Equal(new[] { "Office chair", "Stool" }, await app.Column(chairs, "PartName"));

            await app.Run(() => chairs.FilterCommand.Execute(null));
            var filter = await app.Popup<FilterPopupViewModel>();
            await app.Check(filter, "Material", "Wood");
            Assert.Equal(new[] { "Stool" }, await app.WaitFor(() => Taps.Values(chairs, "PartName") is var n && n.Length == 1 ? n : null));
            await app.Run(() => filter.OkButtonCommand.Execute(null));
        }

        [Fact]
        public async Task RecordPageShowsTheOrderAndStepsThroughItsLines()
        {
            await app.LogIn();
            var order = await app.Row<PageViewModel>(await app.Tile<RecordListViewModel>("Orders"), "OrderNo", "1001");
            Assert.False(await app.Run(() => order.IsEditMode));
            Assert.Equal("Green Office Ltd", await app.Run(() => Taps.Shown(order, "CustName")));
            Assert.Equal("1001", await app.Run(() => Taps.Shown(order, "OrderNo")));

            var lines = await app.Tap<RecordListViewModel>(order, "OrderLines");
            Assert.All(await app.Column(lines, "OrderKey"), k => Assert.Equal("1001", k));
            var items = await app.Column(lines, "PartName");
            var line = await app.Row<PageViewModel>(lines, "PartName", items[0]);
            Assert.Equal(OkCancelMode.OkCancelNewNext, await app.Run(() => line.OkCancelMode));
            await app.Run(() => line.EditNextCommand.Execute(null));
            line = await app.WaitFor(() => App.INSTANCE.CurrentViewModel is PageViewModel p && Taps.Shown(p, "PartName") == items[1] ? p : null);
            await app.Run(() => line.EditPrevCommand.Execute(null));
            line = await app.WaitFor(() => App.INSTANCE.CurrentViewModel is PageViewModel p && Taps.Shown(p, "PartName") == items[0] ? p : null);
            await app.Run(() => line.EditPrevCommand.Execute(null));
            var first = await app.Popup<PopupDialogViewModel>();
            Assert.Equal("prev_on_first_record", await app.Run(() => first.Message));
            await app.Run(() => first.OkButtonCommand.Execute(null));
        }
    }

    /// <summary>
    /// Taps as the views bind them: a tile runs the menu's ItemTappedCmd, a list row the row's tap
    /// command, a page's related command its toolbar item.
    /// </summary>
    static class Taps
    {
        public static async Task<T> Tile<T>(this AppFixture app, string name) where T : BaseViewModel
        {
            await app.Home();
            var menu = await app.Next<TilesMenuViewModel>(null);
            await app.Run(() => menu.ItemTappedCmd.Execute(menu.Items.Single(c => c.Name == name)));
            return await app.Next<T>(menu);
        }

        /// <summary>
        /// Taps a tile of the start page and waits for the list it opens to have its rows.
        /// </summary>
        public static async Task<RecordListViewModel> OpenList(this AppFixture app, string tile)
        {
            var list = await app.Tile<RecordListViewModel>(tile);
            return await app.WaitFor(() => list.Items?.Count > 0 ? list : null);
        }

        /// <summary>
        /// The Orders tile, then the order's row: its page.
        /// </summary>
        public static async Task<PageViewModel> Order(this AppFixture app, string orderNo) =>
            await app.Row<PageViewModel>(await app.Tile<RecordListViewModel>("Orders"), "OrderNo", orderNo);

        public static async Task<T> Row<T>(this AppFixture app, RecordListViewModel list, string column, string value) where T : BaseViewModel
        {
            await app.Run(() =>
            {
                var row = list.Items.First(r => r.ListFields.Any(f => f.ColumnName == column && f.DisplayText == value));
                list.TapCommandForRecord(row).Execute(row);
            });
            return await app.Next<T>(list);
        }

        public static async Task<T> Tap<T>(this AppFixture app, BaseViewModel from, string command) where T : BaseViewModel
        {
            await app.Run(() =>
            {
                var item = from.ToolbarItems.Single(i => (i as Command)?.Name == command);
                item.MenuItemCommand.Execute(item.MenuItemCommandParameter);
            });
            return await app.Next<T>(from);
        }

        /// <summary>
        /// Taps the tile, toolbar item or page toolbar button of the view model shown (by its
        /// command name, else its title).
        /// </summary>
        public static async Task TapItem(this AppFixture app, string name)
        {
            var vm = await app.Next<BaseViewModel>(null);
            await app.Run(() =>
            {
                var c = (vm as TilesMenuViewModel)?.Items.First(i => i.Name == name)
                    ?? vm.ToolbarItems.Concat(vm.PageToolbarCommands ?? new List<CommandLink>()).OfType<Command>().First(i => (i.Name ?? i.MenuItemTitle) == name);
                c.MenuItemCommand.Execute(c.MenuItemCommandParameter);
            });
        }

        /// <summary>
        /// Taps the item of the menu once no page is being pushed.
        /// </summary>
        public static async Task MenuItem(this AppFixture app, MenuViewModel menu, string name)
        {
            await app.WaitFor(() => !App.INSTANCE.NavigationInProgress);
            await app.Run(() => menu.ItemTappedCmd.Execute(menu.Items.Single(c => c.Name == name)));
        }

        /// <summary>
        /// Taps the item of the menu and waits for the view model it opens.
        /// </summary>
        public static async Task<T> MenuItem<T>(this AppFixture app, MenuViewModel menu, string name) where T : BaseViewModel
        {
            await app.MenuItem(menu, name);
            return await app.Next<T>(menu);
        }

        /// <summary>
        /// Taps the item of the popup menu that is up, as its button does (run, then close).
        /// </summary>
        public static async Task PopupItem(this AppFixture app, Func<ICommandMenuItem, bool> which)
        {
            var menu = await app.WaitFor(() => App.INSTANCE.NavigationInProgress ? null : App.INSTANCE.popupPage?.BindingContext is PopupBaseViewModel p && p.ItemsMenuItemCommand?.Any(which) == true ? p : null);
            await app.Run(() =>
            {
                var item = menu.ItemsMenuItemCommand.First(which);
                item.MenuItemCommand.Execute(item.MenuItemCommandParameter);
                App.INSTANCE.RemovePopup();
            });
        }

        /// <summary>
        /// Taps the hamburger button of the current page, then the entry of its menu; returns the
        /// menu's entries.
        /// </summary>
        public static async Task<ICommandMenuItem[]> Hamburger(this AppFixture app, Func<ICommandMenuItem, bool> entry)
        {
            var button = await app.WaitFor(() => App.INSTANCE.NavigationInProgress ? null : (App.INSTANCE.CurrentPage as ContentPage)?.Toolbar?.Buttons?.FirstOrDefault(b => (b.BindingContext as Command)?.MenuItemIcon == ToolbarView.favoritesMenuIconName));
            await app.Run(() => button.Command.Execute(button.CommandParameter));
            var menu = await app.Popup<PopupMenuViewModel>();
            await app.PopupItem(entry);
            return await app.Run(() => menu.ItemsMenuItemCommand.ToArray());
        }

        /// <summary>
        /// Home, Settings, the connection list, the connection's row; once it is opened, its start
        /// page.
        /// </summary>
        public static async Task<TilesMenuViewModel> OpenConnection(this AppFixture app, string name)
        {
            await app.Home();
            var list = await app.MenuItem<ConnectionsViewModel>(await app.OpenSettings(), "ConnectionList");
            await app.Run(() => list.ItemTappedCmd.Execute(list.Items.Single(c => c.Name == name)));
            return await app.WaitFor(() => Connection.ActiveConnection?.Name == name && !Sync.SyncInProgress && !App.INSTANCE.NavigationInProgress ? App.INSTANCE.CurrentViewModel as TilesMenuViewModel : null, 60);
        }

        /// <summary>
        /// The element and all its logical children, as the page shows them.
        /// </summary>
        public static IEnumerable<Xamarin.Forms.Element> Tree(Xamarin.Forms.Element e) => new[] { e }.Concat(((Xamarin.Forms.IElementController)e).LogicalChildren.SelectMany(Tree));

        /// <summary>
        /// Hamburger, Exit, OK: waits until the app has closed.
        /// </summary>
        public static async Task Exit(this AppFixture app)
        {
            await app.Hamburger(i => i.MenuItemIcon == "exit");
            var confirm = await app.Popup<PopupDialogViewModel>();
            await app.Run(() => confirm.OkButtonCommand.Execute(null));
            Assert.True(app.Loop.Thread.Join(TimeSpan.FromSeconds(30)));
        }

        /// <summary>
        /// Hamburger, Settings: the settings menu.
        /// </summary>
        public static async Task<MenuViewModel> OpenSettings(this AppFixture app)
        {
            await app.Hamburger(i => (i as Command)?.Name == "Settings");
            return await app.WaitFor(() => !App.INSTANCE.NavigationInProgress && App.INSTANCE.CurrentViewModel is MenuViewModel m && m.Title == Translate.getTranslation("app_settings") ? m : null);
        }

        /// <summary>
        /// Answers OK to the message or question that is up, once it is gone; its text.
        /// </summary>
        public static async Task<string> Ok(this AppFixture app)
        {
            var dialog = await app.Popup<PopupDialogViewModel>();
            var text = await app.Run(() => dialog.Message);
            await app.Run(() => dialog.OkButtonCommand.Execute(null));
            await app.WaitFor(() => App.INSTANCE.popupPage?.BindingContext != dialog);
            return text;
        }

        /// <summary>
        /// Taps the Sync tile of the start page, once its charts are in: a sync started while a
        /// chart loads is refused.
        /// </summary>
        public static async Task TapSync(this AppFixture app)
        {
            await app.Home();
            var menu = (TilesMenuViewModel)await app.ViewModel();
            await app.Run(() => menu.ItemTappedCmd.Execute(menu.Items.Single(c => c?.Name == "Sync")));
        }

        /// <summary>
        /// Taps the Sync tile and waits until the sync is done.
        /// </summary>
        public static async Task RunSync(this AppFixture app)
        {
            var sent = await app.Run(() => Connection.ActiveConnection.SyncTimestamp);
            await app.TapSync();
            await app.WaitFor(() => !Sync.SyncInProgress && Connection.ActiveConnection.SyncTimestamp != sent, 60);
        }

        /// <summary>
        /// The view model shown next, once its page is pushed: a tap while a page is being pushed
        /// is dropped, as on the device.
        /// </summary>
        public static Task<T> Next<T>(this AppFixture app, BaseViewModel from) where T : BaseViewModel =>
            app.WaitFor(() => !App.INSTANCE.NavigationInProgress && App.INSTANCE.CurrentViewModel is T vm && vm != from ? vm : null);

        /// <summary>
        /// The column's text in the rows shown, once the list has its rows.
        /// </summary>
        public static Task<string[]> Column(this AppFixture app, RecordListViewModel list, string column) =>
            app.WaitFor(() => list.Items == null ? null : Values(list, column));

        public static string[] Values(RecordListViewModel list, string column) =>
            list.Items?.Select(r => r.ListFields.Single(f => f.ColumnName == column).DisplayText).ToArray() ?? new string[0];

        public static string Shown(PageViewModel page, string column) => page.Items.Single(f => f.ColumnName == column).DisplayText;

        /// <summary>
        /// Opens the group of the filter popup and ticks the value.
        /// </summary>
        public static Task Check(this AppFixture app, FilterPopupViewModel filter, string group, string value) => app.Run(() =>
        {
            var values = filter.ListedItems.Single(g => g.Title == group);
            values.TitleCommand.MenuItemCommand.Execute(values.TitleCommand.MenuItemCommandParameter);
            var tick = values.Single(v => v.Name == value);
            tick.MenuItemCommand.Execute(tick.MenuItemCommandParameter);
        });

        /// <summary>
        /// The rows of the table as the replacement server holds them now.
        /// </summary>
        public static string[][] ServerRows(this AppFixture app, string table)
        {
            using var doc = JsonDocument.Parse(File.ReadAllText(Path.Combine(app.ServerData, "state.json")));
            return doc.RootElement.GetProperty("Rows").GetProperty(table).EnumerateObject().Select(p => p.Value)
                .Where(r => !r.GetProperty("del").GetBoolean())
                .Select(r => r.GetProperty("d").EnumerateArray().Select(v => v.GetString()).ToArray()).ToArray();
        }
    }
}
