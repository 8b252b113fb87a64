using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using PriraLix.MobileErp.Models;
using Xamarin.Forms;
using Xunit;

namespace PriraLix.MobileErp.Tests
{
    /// <summary>
    /// Server actions run from an order's page: one with an input page and a next command, and a
    /// card payment through the card company's page.
    /// </summary>
    [Collection("App")]
    public class ActionTests
    {
        readonly AppFixture app;

        public ActionTests(AppFixture app) => this.app = app;

        /// <summary>
        /// Opens the order's page from the Orders tile and runs its toolbar command.
        /// </summary>
        async Task<PageViewModel> RunOnOrder(string orderNo, string command)
        {
            var page = await app.Order(orderNo);
            await app.Run(() => page.PageToolbarCommands.First(c => c.Name == command).MenuItemCommand.Execute(null));
            return page;
        }

        /// <summary>
        /// The web view of the payment page goes to url, as when the customer taps a link there.
        /// </summary>
        Task Navigate(string url) => app.Run(() => ((IWebViewController)((ContentPage)App.INSTANCE.CurrentPage).ChildView).SendNavigating(
            new WebNavigatingEventArgs(WebNavigationEvent.NewPage, new UrlWebViewSource { Url = url }, url)));

        /// <summary>
        /// The action asks for a remark on its input page, the server writes it into the
        /// order, and its next command tells the user.
        /// </summary>
        [Fact]
        public async Task ActionWithInputPageChangesTheOrderAndRunsItsNextCommand()
        {
            await app.LogIn();
            var input = await app.Next<PageViewModel>(await RunOnOrder("1002", "AddOrderRemark"));
            Assert.Equal("Add a remark", input.Title);
            await app.Run(async () =>
            {
                await input.Items.First(f => f.ColumnName == "Remark").SetValue("Call before delivery");
                input.EditOkCommand.Execute(null);
            });

            var done = await app.Popup<PopupDialogViewModel>();
            Assert.Equal("The remark was added to the order", done.Message);
            await app.Run(() => done.OkButtonCommand.Execute(null));
            Assert.Equal("Call before delivery", app.ServerRows("Orders").Single(r => r[1] == "1002")[7]);

            // A report whose input page has an e-mail field is mailed to that address.
            input = await app.Next<PageViewModel>(await RunOnOrder("1002", "MailOrder"));
            await app.Run(async () =>
            {
                await input.Items.Single(f => f.ColumnName == "Email").SetValue("desk@bluedesk.example");
                input.EditOkCommand.Execute(null);
            });
            var mail = await app.WaitFor(() => app.AppOutput.Split('\n').LastOrDefault(l => l.StartsWith("mail: to desk@bluedesk.example")));
            Assert.EndsWith(".pdf", mail.Trim());
        }

        /// <summary>
        /// Under a warning command: another user deleted the open order before it was
        /// closed; the server's answer is shown as a warning, and accepting it ends the command.
        /// </summary>
        [Fact]
        public async Task WarningActionEndsOnceTheServersRefusalIsAccepted()
        {
            await app.LogIn();
            var key = await app.BackOfficeAdds("Orders", "Remarks", "Phoned in", new[] { ("CustNo", "C1002"), ("Status", "Open"), ("Remarks", "Phoned in") }
                .Select(c => new Change { TableName = "Orders", ColumnName = c.Item1, Value = c.Item2 }).ToArray());
            await app.RunSync();
            await app.BackOffice(new Change { TableName = "Orders", PrimaryKey = key, ColumnName = "Remarks", Deleted = true });

            var order = await app.Order(key);
            var close = app.Run(() => order.PageToolbarCommands.First(c => c.Name == "CloseOrder").Execute());
            await app.Ok();
            Assert.Equal($"Record {key} does not exist in Orders", await app.Ok());
            // The command finishes without an error once the warning is accepted.
            await close;
        }

        /// <summary>
        /// The server names the card company's page; the customer pays there, and the page it
        /// goes on to is sent back, which the server keeps as the order's payment.
        /// </summary>
        [Fact]
        public async Task CardPaymentIsConfirmedByTheServer()
        {
            await app.LogIn();
            await RunOnOrder("1003", "PayOrder");
            var pay = await app.Next<CCPaymentViewModel>(null);
            // The card company's stand-in answers unpaid: the test plays the customer who paid.
            var tx = "482913";
            var url = pay.NavigateToURL;
            await Navigate(url.Substring(0, url.IndexOf("/payment")) + "/payment/ok.html?PelecardTransactionId=" + tx);

            var done = await app.Popup<PopupDialogViewModel>();
            Assert.Equal($"Payment {tx} received for 1003", done.Message);
            await app.Run(() => done.OkButtonCommand.Execute(null));
            Assert.Contains(app.ServerRows("Payments"), r => r[1] == "1003" && r[2] == tx);
        }

        /// <summary>
        /// Nothing reaches the server when the input page is cancelled or the payment page is
        /// left; a refused payment is sent, and the server's answer is shown.
        /// </summary>
        [Fact]
        public async Task CancelledInputAndUnfinishedPaymentsChangeNothing()
        {
            await app.LogIn();
            var remark = app.ServerRows("Orders").Single(r => r[1] == "1001")[7];
            var order = await RunOnOrder("1001", "AddOrderRemark");
            var input = await app.Next<PageViewModel>(order);
            await app.Run(async () =>
            {
                await input.Items.First(f => f.ColumnName == "Remark").SetValue("Never mind");
                input.EditCancelCommand.Execute(null);
            });
            await app.WaitFor(() => App.INSTANCE.CurrentViewModel == order && !App.INSTANCE.NavigationInProgress);

            // Back leaves the input page for the order too.
            await app.Run(() => order.PageToolbarCommands.First(c => c.Name == "AddOrderRemark").MenuItemCommand.Execute(null));
            input = await app.Next<PageViewModel>(order);
            await app.Run(() => App.INSTANCE.NavigateBack());
            await app.WaitFor(() => App.INSTANCE.CurrentViewModel == order && !App.INSTANCE.NavigationInProgress);
            // So does the phone's back key, once.
            await app.Run(() => order.PageToolbarCommands.First(c => c.Name == "AddOrderRemark").MenuItemCommand.Execute(null));
            await app.Next<PageViewModel>(order);
            await app.Run(() => App.INSTANCE.MainPage.SendBackButtonPressed());
            await app.WaitFor(() => App.INSTANCE.CurrentViewModel == order && !App.INSTANCE.NavigationInProgress);
            // Pressed twice while a list is still scrolling, the back key leaves one page only.
            await app.Run(() => order.PageToolbarCommands.First(c => c.Name == "AddOrderRemark").MenuItemCommand.Execute(null));
            await app.Next<PageViewModel>(order);
            await app.Run(() =>
            {
                ContentPage.IsScrolling = true;
                App.INSTANCE.MainPage.SendBackButtonPressed();
                App.INSTANCE.MainPage.SendBackButtonPressed();
            });
            await app.WaitFor(() => !ContentPage.IsScrolling && App.INSTANCE.CurrentViewModel == order && !App.INSTANCE.NavigationInProgress);
            await Task.Delay(500);
            Assert.Same(order, await app.ViewModel());

            await app.Run(() => order.PageToolbarCommands.First(c => c.Name == "PayOrder").MenuItemCommand.Execute(null));
            await app.Next<CCPaymentViewModel>(null);
            await app.Run(() => App.INSTANCE.NavigateBack());
            await app.WaitFor(() => App.INSTANCE.CurrentViewModel == order && !App.INSTANCE.NavigationInProgress);

            await app.Run(() => order.PageToolbarCommands.First(c => c.Name == "PayOrder").MenuItemCommand.Execute(null));
            var pay = await app.Next<CCPaymentViewModel>(null);
            await Navigate(Regex.Match(await new HttpClient().GetStringAsync(pay.NavigateToURL), "href='([^']*fail.html)'").Groups[1].Value);
            var refused = await app.Popup<PopupDialogViewModel>();
            Assert.Equal("The payment was not completed", refused.Message);
            await app.Run(() => refused.OkButtonCommand.Execute(null));

            Assert.Equal(remark, app.ServerRows("Orders").Single(r => r[1] == "1001")[7]);
            Assert.DoesNotContain(app.ServerRows("Payments"), r => r[1] == "1001");

            // Home from the input page leads to the start page, and it stays.
            await app.Run(() => order.PageToolbarCommands.First(c => c.Name == "AddOrderRemark").MenuItemCommand.Execute(null));
            await app.Next<PageViewModel>(order);
            await app.Home();
            Assert.Equal((1, true), await app.Run(() => (App.INSTANCE.MainPage.Navigation.NavigationStack.Count, App.INSTANCE.CurrentViewModel is TilesMenuViewModel)));
        }
    }
}
