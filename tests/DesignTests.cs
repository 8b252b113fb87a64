using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace PriraLix.MobileErp.Tests
{
    /// <summary>
    /// The in-app designer on the data set's developer connection.
    /// </summary>
    [Collection("App")]
    public class DesignTests
    {
        const string DeveloperPhone = "0509876543";
        readonly AppFixture app;

        public DesignTests(AppFixture app) => this.app = app;

        [Fact]
        public async Task MovedTileKeepsItsPlaceAfterSaveAndSync()
        {
            // The app tells a developer connection when it opens one: at its start.
            await app.LogIn(DeveloperPhone);
            app.Loop.Quit();
            await app.Start();
            var before = await tiles();
            var moved = new[] { before[2] }.Concat(before.Where(n => n != before[2])).ToArray();
            try
            {
                // The third tile, dropped on the first, takes its place; the save syncs.
                await move(before[2], before[0]);
                Assert.Equal(moved, await tiles());
                await app.RunSync();
                Assert.Equal(moved, await tiles());
            }
            finally
            {
                // The definitions are every connection's: dropped on the tile now third, the tile
                // goes back to its place.
                await move(before[2], before[1]);
            }
        }

        /// <summary>
        /// The visible tiles of the start page, once no sync runs.
        /// </summary>
        Task<string[]> tiles() => app.WaitFor(() => !Sync.SyncInProgress && App.INSTANCE.CurrentViewModel is TilesMenuViewModel m
            ? m.Items.Where(c => c?.MenuItemIcon != null).Select(c => c.Name).ToArray() : null);

        /// <summary>
        /// The magic wand, a tile dropped on another, OK.
        /// </summary>
        async Task move(string source, string destination)
        {
            await app.Home();
            var menu = (TilesMenuViewModel)await app.ViewModel();
            await app.Run(() => menu.ToolbarItems.OfType<Command>().Single(i => i.Name == BaseViewModel.DesignModeCommandName).MenuItemCommand.Execute(null));
            await app.WaitFor(() => menu.DesignModeEnabled);
            await app.Run(() => menu.DesignExchangeItems(menu.Items.Single(c => c?.Name == source), menu.Items.Single(c => c?.Name == destination)));
            var sent = await app.Run(() => Connection.ActiveConnection.SyncTimestamp);
            await app.Run(() => menu.DesignOkCommand.Execute(null));
            await app.WaitFor(() => !menu.DesignModeEnabled && !Sync.SyncInProgress && Connection.ActiveConnection.SyncTimestamp != sent, 60);
        }
    }
}
