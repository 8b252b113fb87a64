using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace PriraLix.MobileErp.Tests
{
    /// <summary>
    /// Device jobs from lists and records: scanning a barcode, maps and routes, calling,
    /// navigating and mailing.
    /// </summary>
    [Collection("App")]
    public class DeviceTests
    {
        readonly AppFixture app;

        public DeviceTests(AppFixture app) => this.app = app;

        /// <summary>
        /// Taps the item of the popup menu that is up, by title or command name, as its menu button
        /// does (run, then close).
        /// </summary>
        async Task TapMenu(string title)
        {
            var menu = await app.WaitFor(() => App.INSTANCE.popupPage?.BindingContext as PopupMenuViewModel);
            await app.Run(() =>
            {
                var item = menu.ItemsMenuItemCommand.First(i => i.MenuItemTitle == title || (i as Command)?.Name == title);
                item.MenuItemCommand.Execute(item.MenuItemCommandParameter);
                App.INSTANCE.RemovePopup();
            });
        }

        /// <summary>
        /// The portal hands out no decoder licence, so the barcode button reads the code through
        /// the camera fallback and the list is searched for it; so is a hardware scanner's code.
        /// </summary>
        [Fact]
        public async Task ScannedBarcodeSearchesTheList()
        {
            await app.LogIn();
            File.WriteAllText(Path.Combine(app.AppData, "barcode.txt"), "TB-100\n");
            var list = await app.OpenList("Items");
            await app.Run(() =>
            {
                list.ShowSearchCommand.Execute(null);
                list.BarcodeCmd.MenuItemCommand.Execute(null);
            });

            var found = await app.WaitFor(() => list.SearchText == "TB-100" && list.Items.Count == 1 ? list.Items[0] : null);
            Assert.Equal("Desk", await app.Run(() => found.FindField("PartName").DisplayText));

            // A hardware scanner's code goes into the focused field, the search.
            Start.Program.Deliver("scan  CH-200 ");
            await app.WaitFor(() => list.SearchText == "CH-200" && list.Items.Count == 1 && list.Items[0].FindField("PartName").DisplayText == "Stool");

            // A find list opens the single item the scan finds by itself.
            var find = await app.OpenList("FindItem");
            await app.Run(() =>
            {
                find.ShowSearchCommand.Execute(null);
                find.BarcodeCmd.MenuItemCommand.Execute(null);
            });
            var item = await app.Next<PageViewModel>(find);
            Assert.Equal("Desk", await app.Run(() => Taps.Shown(item, "PartName")));

            // The barcode button of a field (offered while the phone has a camera) puts the scanned
            // code in it, and its triggers run.
            var picture = Path.Combine(Directory.CreateDirectory(Path.Combine(app.AppData, "pictures")).FullName, "~scan.png");
            File.WriteAllBytes(picture, new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            PageViewModel line;
            try
            {
                var lines = await app.Tap<RecordListViewModel>(await app.Order("1002"), "OrderLines");
                line = await app.Tap<PageViewModel>(lines, "NewOrderLine");
                await app.Run(() =>
                {
                    var button = Taps.Tree(App.INSTANCE.CurrentPage).OfType<PageCellView>().Where(c => (c.BindingContext as PageField)?.ColumnName == "PartNo")
                        .SelectMany(c => Taps.Tree(c).OfType<IconButton>()).Single(b => b.IconName == "barcode");
                    button.Command.Execute(button.CommandParameter);
                });
            }
            finally
            {
                File.Delete(picture);
            }
            await app.WaitFor(() => Taps.Shown(line, "PartName") == "Desk");
            Assert.Equal("TB-100", await app.Run(() => Taps.Shown(line, "PartNo")));
            await app.Run(() => line.EditCancelCommand.Execute(null));
            await app.Ok();
        }

        /// <summary>
        /// With nothing in front of the camera the scan clears the search: the whole list is back,
        /// and no scan sound is made.
        /// </summary>
        [Fact]
        public async Task AnEmptyScanLeavesTheListWhole()
        {
            await app.LogIn();
            File.WriteAllText(Path.Combine(app.AppData, "barcode.txt"), "");
            var list = await app.OpenList("Items");
            var all = await app.Run(() => list.Items.Count);
            var sounds = app.AppOutput.Split("sound: barcode").Length;
            await app.Run(() =>
            {
                list.ShowSearchCommand.Execute(null);
                list.SearchText = "desk";
            });
            await app.WaitFor(() => list.Items.Count < all);
            await app.Run(() => list.BarcodeCmd.MenuItemCommand.Execute(null));

            await app.WaitFor(() => list.SearchText == "" && list.Items.Count == all);
            Assert.Equal(sounds, app.AppOutput.Split("sound: barcode").Length);
        }

        /// <summary>
        /// A customer on the map, then the navigation route through all customers, which the
        /// server orders from the device's position (_OptimalRoute).
        /// </summary>
        [Fact]
        public async Task CustomersOnTheMapAndTheirRoute()
        {
            await app.LogIn();
            // The GPS fix goes to the app with the next sync that starts.
            File.WriteAllText(Path.Combine(app.AppData, "position.txt"), "32.0853 34.7818");
            await app.WaitFor(() => !Sync.SyncInProgress);
            await app.Run(() => ((TilesMenuViewModel)App.INSTANCE.CurrentViewModel).Items.First(c => c.Name == "Sync").MenuItemCommand.Execute(null));
            await app.WaitFor(() => !Sync.SyncInProgress && App.INSTANCE.LastKnownPosition != null);

            var list = await app.OpenList("Customers");
            var customer = await app.Run(() => list.Items.First());
            await app.Run(() => customer.ItemMenuCmd.Execute(customer));
            await TapMenu("ShowOnMap");
            var map = await app.Next<ShowMapViewModel>(list);
            Assert.Equal(await app.Run(() => customer.Description), await app.Run(() => map.PinPositions.Single().Label));

            await app.Run(() => App.INSTANCE.NavigateBack());
            await app.Next<RecordListViewModel>(map);
            await app.Run(() => list.ToolbarItems.First(c => (c as CommandLink)?.Name == "Map").MenuItemCommand.Execute(null));
            await TapMenu(await app.Run(() => Translate.getTranslation("navigation_route_title")));
            var route = await app.Next<ShowMapViewModel>(list);
            Assert.True(route.IsNavigation);
            Assert.Equal(5, route.PinPositions.Count());
            // Nearest first from the device in Tel Aviv: the Tel Aviv customer, then Rehovot; the
            // route starts and ends at the device.
            var stops = route.NavigationPositions.Select(p => (Math.Round(p.Latitude, 4), Math.Round(p.Longitude, 4))).ToList();
            Assert.Equal(7, stops.Count);
            Assert.Equal((32.0636, 34.7741), stops[1]);
            Assert.Equal((31.8947, 34.8093), stops[2]);
            Assert.Equal((32.0853, 34.7818), stops[6]);
        }

        /// <summary>
        /// Dial (the mobile number, which the app prefers when there is one) and navigate from
        /// a customer's item menu; mail, SMS, WhatsApp and the web site from the fields of its page.
        /// </summary>
        [Fact]
        public async Task CallNavigateAndMailACustomer()
        {
            await app.LogIn();
            var list = await app.OpenList("Customers");
            var customer = await app.Run(() => list.Items.First());
            var (no, address, email) = await app.Run(() => (customer.FindField("CustNo").DisplayText, customer.FindField("Address").DisplayText, customer.FindField("Email").DisplayText));
            var mobile = app.ServerRows("Customers").Single(r => r[1] == no)[10];

            await app.Run(() => customer.ItemMenuCmd.Execute(customer));
            await TapMenu("Dial");
            await app.WaitFor(() => Start.Program.Dialer.Items.LastOrDefault() == mobile);
            await app.Run(() => customer.ItemMenuCmd.Execute(customer));
            await TapMenu("Navigate");
            await app.WaitFor(() => app.AppOutput.Contains("navigate: " + address));

            await app.Run(() => list.TapCommandForRecord(customer).Execute(customer));
            var page = await app.Next<PageViewModel>(list);
            await app.Run(() => PageField.DeviceCommand.Execute(page.Items.First(f => f.ColumnName == "Email")));
            await app.WaitFor(() => app.AppOutput.Contains("open: mailto:" + email));
            var site = await app.Run(() => Taps.Shown(page, "Website"));
            await app.Run(() =>
            {
                foreach (var column in new[] { "Mobile", "WhatsApp", "Website" })
                    PageField.DeviceCommand.Execute(page.Items.First(f => f.ColumnName == column));
            });
            await app.WaitFor(() => app.AppOutput.Contains("open: sms:" + mobile));
            await app.WaitFor(() => app.AppOutput.Contains("open: whatsapp://send/?phone=" + new string(mobile.Where(char.IsDigit).ToArray()) + "&type=phone_number"));
            await app.WaitFor(() => app.AppOutput.Contains("open: " + site));
        }
    }
}
