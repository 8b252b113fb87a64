using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace PriraLix.MobileErp.Tests
{
    /// <summary>
    /// The catalog: fast order entry over the items, its auto-save and the offer to go on with it
    /// after a crash.
    /// </summary>
    [Collection("App")]
    public class CatalogTests
    {
        readonly AppFixture app;

        public CatalogTests(AppFixture app) => this.app = app;

        static PageField quantity(CatalogListViewModel catalog, string item) =>
            catalog.Items.Single(r => r.FirstLineText.StartsWith(item + ",")).CatalogEditFields.Single(f => f.ColumnName == "Quantity");

        /// <summary>
        /// Quantities typed into an order's catalog are kept while it is open; after a crash the
        /// app offers to go on with the catalog, and its OK saves them as the order's lines.
        /// </summary>
        [Fact]
        public async Task CatalogQuantitiesSurviveACrashAndBecomeTheOrderLines()
        {
            await app.LogIn();
            var order = await app.Row<PageViewModel>(await app.Tile<RecordListViewModel>("Orders"), "OrderNo", "1002");
            var catalog = await app.Tap<CatalogListViewModel>(order, "OrderCatalog");
            await app.Run(() => quantity(catalog, "Desk lamp").SetValue("4"));
            await app.Run(() => quantity(catalog, "Stool").SetValue("2"));
            await app.WaitFor(() => Connection.ActiveConnection.ExecuteQuery("select count(*) from CatalogAutoSave where ColumnName = 'Quantity'", typeof(int)).Single()[0] is 2, 10);

            // The app dies with the catalog open; started again, it offers to go on with it.
            app.Loop.Quit();
            await app.Start();
            var ask = await app.Popup<PopupDialogViewModel>();
            Assert.Equal("continue_catalog_after_crash", await app.Run(() => ask.Message));
            await app.Run(() => ask.OkButtonCommand.Execute(null));
            catalog = await app.WaitFor(() => App.INSTANCE.NavigationInProgress ? null : App.INSTANCE.CurrentViewModel as CatalogListViewModel);
            await app.WaitFor(() => quantity(catalog, "Desk lamp").DisplayText == "4" && quantity(catalog, "Stool").DisplayText == "2");
            await app.Run(() => catalog.EditOkCommand.Execute(null));
            await app.WaitFor(() => App.INSTANCE.CurrentViewModel is TilesMenuViewModel);
            Assert.False(await app.Run(() => CatalogListViewModel.HasAutoSaveValues));

            order = await app.Row<PageViewModel>(await app.Tile<RecordListViewModel>("Orders"), "OrderNo", "1002");
            var lines = await app.Tap<RecordListViewModel>(order, "OrderLines");
            var shown = (await app.Column(lines, "PartName")).Zip(await app.Column(lines, "Quantity")).ToList();
            Assert.Contains(("Desk lamp", "4"), shown);
            Assert.Contains(("Stool", "2"), shown);
        }
    }
}
