using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace PriraLix.MobileErp.Tests
{
    /// <summary>
    /// The command engine over the synced definitions: which command starts the app, what a
    /// command's items carry into what it opens, which links a record is offered, and names that
    /// no command has.
    /// </summary>
    [Collection("App")]
    public class CommandTests
    {
        readonly AppFixture app;

        public CommandTests(AppFixture app) => this.app = app;

        [Fact]
        public async Task CommandItemsCarryTheRecordIntoTheListAndThePageTheyOpen()
        {
            await app.LogIn();
            var customer = await app.Row<PageViewModel>(await app.Tile<RecordListViewModel>("Customers"), "CustName", "Green Office Ltd");

            // CustomerOrders: CustNo -> CustNo, so only this customer's orders are listed.
            var orders = await app.Tap<RecordListViewModel>(customer, "CustomerOrders");
            var numbers = await app.Column(orders, "OrderNo");
            Assert.Contains("1001", numbers);
            Assert.DoesNotContain("1003", numbers);
            Assert.All(await app.Column(orders, "CustName"), n => Assert.Equal("Green Office Ltd", n));
            await app.Run(() => App.INSTANCE.NavigateBack());
            await app.WaitFor(() => App.INSTANCE.CurrentViewModel == customer);

            // NewOrder: CustNo and CustName are copied into the new order.
            var order = await app.Tap<PageViewModel>(customer, "NewOrder");
            Assert.True(await app.Run(() => order.IsEditMode));
            Assert.Equal("C1001", await app.Run(() => Taps.Shown(order, "CustNo")));
            Assert.Equal("Green Office Ltd", await app.Run(() => Taps.Shown(order, "CustName")));
            await app.Run(() => order.EditCancelCommand.Execute(null));
            var ask = await app.Popup<PopupDialogViewModel>();
            await app.Run(() => ask.OkButtonCommand.Execute(null));
            await app.WaitFor(() => App.INSTANCE.CurrentViewModel == customer);
        }

        [Fact]
        public async Task StartCommandLinkConditionsAndUnknownNamesDecideWhatRuns()
        {
            await app.LogIn();
            var list = await app.Tile<RecordListViewModel>("Orders");

            // No command of type Start: the start command is the main menu command of StartCommands.
            Assert.Null(await app.Run(() => Command.GetStartCommand(false)));
            await app.Run(() => { _ = Command.ExecuteStartCommand(); });
            var start = await app.Next<TilesMenuViewModel>(list);
            Assert.Equal(("Demo Furniture", false), await app.Run(() => (start.Title, start.HasBackButton)));

            // CloseOrder has the condition Status = 'Open'.
            list = await app.Tile<RecordListViewModel>("Orders");
            var status = await app.Run(() => Taps.Values(list, "OrderNo").Zip(Taps.Values(list, "Status")).ToList());
            var open = await app.Row<PageViewModel>(list, "OrderNo", status.First(s => s.Second == "Open").First);
            Assert.Contains("CloseOrder", await app.Run(() => open.PageToolbarCommands.Select(c => c.Name).ToList()));
            list = await app.Tile<RecordListViewModel>("Orders");
            var closed = await app.Row<PageViewModel>(list, "OrderNo", status.First(s => s.Second == "Closed").First);
            var offered = await app.Run(() => closed.PageToolbarCommands.Select(c => c.Name).ToList());
            Assert.DoesNotContain("CloseOrder", offered);
            Assert.Contains("PrintOrder", offered);

            await app.Run(() => { _ = new CommandLink("NoSuchCommand").Execute(); });
            var error = await app.Popup<PopupDialogViewModel>();
            Assert.EndsWith(" NoSuchCommand", await app.Run(() => error.Message));
            await app.Run(() => error.OkButtonCommand.Execute(null));
            await app.WaitFor(() => App.INSTANCE.popupPage == null);
        }
    }
}
