/*
 * Each test logs in through the shared fixture, opens a tile, list or record, and works the view
 * models inside app.Run, waiting on conditions with app.WaitFor and answering message dialogs with
 * app.Ok, which also gives back the message. Most tests then run a sync and read the server's rows
 * to check that the edit arrived. The field, shows and choose helpers find a page field by column
 * name, read what the page shows for it, and pick a value in a chooser popup. Tests in the "App"
 * collection share one fixture instance, and xUnit does not run them in parallel.
 */
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace PriraLix.MobileErp.Tests
{
    /// <summary>
    /// Editing data: a record page's edit mode, OK and the sync that carries the change to the
    /// server; choosing a value from a chooser; the page's field triggers; what guards a save and
    /// a delete.
    /// </summary>
    [Collection("App")]
    public class EditTests
    {
        /// <summary>
        /// Injected by xUnit through the constructor; the same fixture serves every test class in
        /// the "App" collection.
        /// </summary>
        readonly AppFixture app;

        public EditTests(AppFixture app) => this.app = app;

        /// <summary>
        /// First throws when the page has no field with that column name, so a misspelt column
        /// fails the test here.
        /// </summary>
        Task<PageField> field(PageViewModel page, string column) => app.Run(() => page.Items.First(f => f.ColumnName == column));

        /// <summary>
        /// Reads the text the page shows, which for chosen or computed fields can differ from the
        /// value that was set.
        /// </summary>
        Task<string> shows(PageViewModel page, string column) => app.Run(() => Taps.Shown(page, column));

        /// <summary>
        /// Taps the field, and in the chooser that comes up the row whose first line starts with
        /// the text; gives the rows the chooser offered.
        /// </summary>
        async Task<string[]> choose(PageViewModel page, string column, string text)
        {
            var f = await field(page, column);
            // Tapping the field through the page's tap command is what opens the chooser popup
            // awaited on the next line.
            await app.Run(() => page.ItemTappedCmd.Execute(f));
            var chooser = await app.Popup<ChooseListViewModel>();
            var rows = await app.Run(() =>
            {
                // The titles are copied before the row's command runs, so the result lists what
                // the chooser offered at the moment of choosing.
                var items = chooser.ItemsMenuItemCommand.ToList();
                // Matches on the start of the title, e.g. "Harbour Cafe" picks the row whose first
                // line begins with it; First throws when no row matches.
                var row = items.First(c => c.MenuItemTitle.StartsWith(text));
                row.MenuItemCommand.Execute(row.MenuItemCommandParameter);
                return items.Select(c => c.MenuItemTitle).ToArray();
            });
            // Waiting for the popup to close ensures that later reads see the chosen value on the
            // page.
            await app.WaitFor(() => App.INSTANCE.popupPage == null);
            return rows;
        }

        [Fact]
        public async Task EditACustomerAndTheChangeReachesTheServerOnSync()
        {
            await app.LogIn();
            var page = await app.Row<PageViewModel>(await app.Tile<RecordListViewModel>("Customers"), "CustName", "Harbour Cafe");
            // The page must be in edit mode before SetValue, or there is no edit for OK to save.
            await app.Run(() => page.StartEditCommand());
            Assert.True(await app.Run(() => page.IsEditMode));
            var phone = await field(page, "Phone");
            await app.Run(() => phone.SetValue("+972-4-5550000"));
            await app.Run(() => page.EditOkCommand.Execute(null));
            // Edit mode ends only once the save is accepted, so this wait is the check that OK
            // succeeded.
            await app.WaitFor(() => !page.IsEditMode);
            Assert.Equal("+972-4-5550000", await shows(page, "Phone"));

            await app.RunSync();
            // Server rows are read by position: index 1 holds the customer number and index 3 the
            // phone.
            Assert.Equal("+972-4-5550000", app.ServerRows("Customers").Single(r => r[1] == "C1002")[3]);
        }

        [Fact]
        public async Task ChooseTheCustomerOfANewOrderFromTheChooser()
        {
            await app.LogIn();
            var orders = await app.Tile<RecordListViewModel>("Orders");
            var page = await app.Tap<PageViewModel>(orders, "NewOrder");
            Assert.True(await app.Run(() => page.IsEditMode));

            var rows = await choose(page, "CustNo", "Harbour Cafe");
            // The chooser offered five customers, the full customer list.
            Assert.Equal(5, rows.Length);
            Assert.Equal("C1002", await shows(page, "CustNo"));
            Assert.Equal("Harbour Cafe", await shows(page, "CustName"));

            // The customer's name is shown only: the server fills it in from the customer number.
            await app.Run(() => page.EditOkCommand.Execute(null));
            // The first OK is refused because the order date is empty; the page stays in edit
            // mode.
            Assert.Equal("Date must be filled in", await app.Ok());
            // The async lambda awaits SetValue before OK, so the date is stored before the save
            // runs.
            await app.Run(async () =>
            {
                await page.Items.First(f => f.ColumnName == "OrderDate").SetValue("2026-12-14");
                page.EditOkCommand.Execute(null);
            });
            await app.WaitFor(() => !page.IsEditMode);
            // Order ids are taken before the sync, so the new order is the single server row whose
            // id is not in this list.
            var before = app.ServerRows("Orders").Select(r => r[0]).ToList();
            await app.RunSync();
            var made = app.ServerRows("Orders").Single(r => !before.Contains(r[0]));
            // Index 2 is the customer number and index 3 the name, which the server filled in
            // because the device only showed it.
            Assert.Equal(("C1002", "Harbour Cafe"), (made[2], made[3]));
            orders = await app.OpenList("Orders");
            Assert.Equal("Harbour Cafe", await app.Run(() => orders.Items.Single(r => r.FindField("OrderNo").DisplayText == made[1]).FindField("CustName").DisplayText));
        }

        [Fact]
        public async Task AddANoteOnTheTextPageOfAnOrder()
        {
            await app.LogIn();
            var order = await app.Row<PageViewModel>(await app.Tile<RecordListViewModel>("Orders"), "OrderNo", "1001");
            var notes = await app.Tap<TextPageViewModel>(order, "OrderNotes");
            Assert.Contains("Call the office before delivery.", await app.Run(() => notes.HtmlText));
            // Text shared from another app becomes the text of the text page shown.
            Start.Program.Deliver("share Ring twice at the back door");
            await app.WaitFor(() => notes.HtmlText.Contains("Ring twice at the back door"));
            await app.Run(() =>
            {
                var add = notes.ToolbarItems.OfType<Command>().Single(c => c.Name == "Add");
                add.MenuItemCommand.Execute(add.MenuItemCommandParameter);
            });
            var editor = await app.Popup<PopupEditorDialogViewModel>();
            await app.Run(() =>
            {
                editor.Message = "Gate code 4521";
                editor.OkButtonCommand.Execute(null);
            });
            await app.WaitFor(() => notes.HtmlText.Contains("Gate code 4521"));

            await app.RunSync();
            // Index 1 of a note row is the order number and index 2 the note text.
            Assert.Contains(app.ServerRows("OrderNotes"), r => r[1] == "1001" && r[2] == "Gate code 4521");
        }

        /// <summary>
        /// The order line page's triggers: the chosen item fills its name and price; a quantity
        /// sets the line total, and a quantity of zero is refused with the trigger's message.
        /// </summary>
        [Fact]
        public async Task OrderLineTriggersFillTheChosenItemAndCheckTheQuantity()
        {
            await app.LogIn();
            var order = await app.Row<PageViewModel>(await app.Tile<RecordListViewModel>("Orders"), "OrderNo", "1003");
            var lines = await app.Tap<RecordListViewModel>(order, "OrderLines");
            var page = await app.Tap<PageViewModel>(lines, "NewOrderLine");

            await choose(page, "PartNo", "Stool");
            Assert.Equal("Stool", await shows(page, "PartName"));
            Assert.Equal("120", await shows(page, "Price"));
            var quantity = await field(page, "Quantity");
            await app.Run(() => quantity.SetValue("2"));
            // The line total is quantity times price: 2 × 120 = 240.
            Assert.Equal("240", await shows(page, "LineTotal"));
            await app.Run(() => { quantity.SetValue("0"); });
            Assert.Equal("The quantity must be above zero", await app.Ok());
            // The refused zero is rolled back to the previous quantity, 2.
            Assert.Equal("2", await shows(page, "Quantity"));
            await app.Run(() => quantity.SetValue("3"));
            // 3 × 120 = 360, so the trigger runs again after a refusal.
            Assert.Equal("360", await shows(page, "LineTotal"));

            await app.Run(() => page.EditCancelCommand.Execute(null));
            // Cancelling an edited page asks for confirmation; Ok answers it and the page returns
            // to the lines list.
            await app.Ok();
            await app.WaitFor(() => App.INSTANCE.CurrentViewModel == lines);
        }

        /// <summary>
        /// A new record is not saved while a mandatory field is empty; a new line deleted before
        /// any sync leaves no change behind; an order that has lines cannot be deleted.
        /// </summary>
        [Fact]
        public async Task SaveNeedsTheMandatoryFieldsAndDeleteSparesOrdersWithLines()
        {
            await app.LogIn();
            // Baseline count of pending rows in the Change table, compared after the insert and
            // the deletes.
            var changes = await app.Run(() => Connection.ActiveConnection.ExecuteQuery("select count(*) from Change").Single()[0]);
            var order = await app.Row<PageViewModel>(await app.Tile<RecordListViewModel>("Orders"), "OrderNo", "1002");
            var lines = await app.Tap<RecordListViewModel>(order, "OrderLines");
            var page = await app.Tap<PageViewModel>(lines, "NewOrderLine");
            await choose(page, "PartNo", "Stool");
            await app.Run(() => page.EditOkCommand.Execute(null));
            Assert.Equal("Quantity must be filled in", await app.Ok());
            Assert.True(await app.Run(() => page.IsEditMode));

            var quantity = await field(page, "Quantity");
            await app.Run(() => quantity.SetValue("1"));
            await app.Run(() => page.EditOkCommand.Execute(null));
            // Waits until the lines list is current again and shows the saved Stool line; Items
            // may be null while it reloads.
            var row = await app.WaitFor(() => App.INSTANCE.CurrentViewModel == lines ? lines.Items?.FirstOrDefault(r => r.FindField("PartName", true)?.DisplayText == "Stool") : null);
            await app.Run(() => row.ItemMenuCmd.Execute(row));
            var menu = await app.Popup<PopupMenuViewModel>();
            await app.Run(() =>
            {
                var delete = menu.ItemsMenuItemCommand.OfType<Command>().Single(c => c.Name == "Delete");
                delete.MenuItemCommand.Execute(delete.MenuItemCommandParameter);
                // The popup is removed after the command runs, as the menu's own button does.
                App.INSTANCE.RemovePopup();
            });
            // Confirms the delete question.
            await app.Ok();
            await app.WaitFor(() => lines.Items?.Any(r => r.FindField("PartName", true)?.DisplayText == "Stool") == false);
            // Inserting a line and deleting it before any sync leaves the Change count where it
            // started.
            Assert.Equal(changes, await app.Run(() => Connection.ActiveConnection.ExecuteQuery("select count(*) from Change").Single()[0]));

            await app.Run(() => App.INSTANCE.NavigateBack());
            await app.WaitFor(() => App.INSTANCE.CurrentViewModel == order);
            await app.Run(() =>
            {
                var delete = order.PageToolbarCommands.Single(c => c.Name == "Delete");
                delete.MenuItemCommand.Execute(delete.MenuItemCommandParameter);
            });
            // The order delete is refused with this message because the order still has lines.
            Assert.Equal("rec_has_sons", await app.Ok());
            // A refused delete records no change.
            Assert.Equal(changes, await app.Run(() => Connection.ActiveConnection.ExecuteQuery("select count(*) from Change").Single()[0]));
        }
    }
}
