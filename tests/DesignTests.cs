using System.Linq;
using System.Threading.Tasks;
using PriraLix.MobileErp.Models;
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
        public async Task MovedTileAndPageCommandKeepTheirPlaceAfterSaveAndSync()
        {
            // The app tells a developer connection when it opens one: at its start.
            await app.LogIn(DeveloperPhone);
            app.Loop.Quit();
            Assert.True(app.Loop.Thread.Join(System.TimeSpan.FromSeconds(30)));
            await app.Start();
            var before = await tiles();
            var moved = new[] { before[2] }.Concat(before.Where(n => n != before[2])).ToArray();
            // Cancelled, the move is dropped.
            await moveTile(before[2], before[0], false);
            Assert.Equal(before, await tiles());
            // Left, the designer leaves the start page listening once to record changes.
            var home = await app.ViewModel();
            Assert.Single(await app.Run(() => ((System.Collections.IEnumerable)typeof(App).GetField("delegates", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null)).Cast<System.Delegate>().Where(d => d.Target == home).ToList()));
            try
            {
                // The third tile, dropped on the first, takes its place; the save syncs.
                await moveTile(before[2], before[0]);
                Assert.Equal(moved, await tiles());
                await app.RunSync();
                Assert.Equal(moved, await tiles());
            }
            finally
            {
                // The definitions are every connection's: dropped on the tile now third, the tile
                // goes back to its place.
                await moveTile(before[2], before[1]);
            }

            // A command chosen from the designer's list of commands is a new tile after the save's
            // sync; hidden again, it is gone.
            await addTile("ListUserGuides");
            Assert.Equal(before.Append("ListUserGuides"), await tiles());
            await hideTile("ListUserGuides");
            Assert.Equal(before, await tiles());

            // On a record page, a toolbar command dropped on the first takes its place.
            var commands = await toolbar(await app.Order("1001"));
            try
            {
                await moveCommand("CloseOrder", commands[0]);
                Assert.Equal(new[] { "CloseOrder" }.Concat(commands.Where(n => n != "CloseOrder")), await toolbar(await app.Order("1001")));
            }
            finally
            {
                await moveCommand("CloseOrder", commands[commands.IndexOf("CloseOrder") - 1]);
            }

            // In the designer of the orders list's menu, its last command dropped on the first
            // takes its place.
            var listMenu = await listMenuCommands();
            try
            {
                await moveListMenuCommand(listMenu[^1], listMenu[0]);
                Assert.Equal(listMenu.TakeLast(1).Concat(listMenu.SkipLast(1)), await listMenuCommands());
            }
            finally
            {
                await moveListMenuCommand(listMenu[^1], listMenu[^2]);
            }

            // Hidden there, it leaves the menu; the designer offers it again among the hidden
            // commands, and dropped on the first it takes its place.
            await designListMenu(listMenu[^1], menu => menu.DesignDeleteCommand(menu.Items.Single(c => c?.Name == listMenu[^1])));
            Assert.Equal(listMenu.SkipLast(1), await listMenuCommands());
            try
            {
                await designListMenu(listMenu[0], menu => menu.DesignExchangeItems(menu.Items.Single(c => c?.Name == listMenu[^1]), menu.Items.Single(c => c?.Name == listMenu[0])));
                Assert.Equal(listMenu.TakeLast(1).Concat(listMenu.SkipLast(1)), await listMenuCommands());
            }
            finally
            {
                await moveListMenuCommand(listMenu[^1], listMenu[^2]);
            }
        }

        /// <summary>
        /// The visible tiles of the start page, once no sync runs.
        /// </summary>
        Task<string[]> tiles() => app.WaitFor(() => !Sync.SyncInProgress && App.INSTANCE.CurrentViewModel is TilesMenuViewModel m
            ? m.Items.Where(c => c?.MenuItemIcon != null).Select(c => c.Name).ToArray() : null);

        Task<System.Collections.Generic.List<string>> toolbar(PageViewModel page) =>
            app.Run(() => page.PageToolbarCommands.Where(c => !BaseViewModel.isEmptyCommand(c)).Select(c => c.Name).ToList());

        async Task moveTile(string source, string destination, bool save = true)
        {
            await app.Home();
            var menu = (TilesMenuViewModel)await app.ViewModel();
            await design(menu, () => app.Run(() => menu.DesignExchangeItems(menu.Items.Single(c => c?.Name == source), menu.Items.Single(c => c?.Name == destination))), save);
        }

        /// <summary>
        /// The designer's add button, then the command's row in the list of commands it opens.
        /// </summary>
        async Task addTile(string command)
        {
            await app.Home();
            var menu = (TilesMenuViewModel)await app.ViewModel();
            await design(menu, async () =>
            {
                await app.Run(() => { _ = menu.DesignAddCommand(); });
                var list = await app.Next<RecordListViewModel>(menu);
                await app.Row<TilesMenuViewModel>(await app.WaitFor(() => list.Items?.Count > 0 ? list : null), "CommandName", command);
            });
        }

        async Task hideTile(string name)
        {
            await app.Home();
            var menu = (TilesMenuViewModel)await app.ViewModel();
            await design(menu, () => app.Run(() => menu.DesignDeleteCommand(menu.Items.Single(c => c?.Name == name))));
        }

        async Task moveCommand(string source, string destination)
        {
            var page = await app.Order("1001");
            await design(page, () => app.Run(() => page.DesignExchangeCommands(page.PageToolbarCommands.Single(c => c?.Name == source), page.PageToolbarCommands.Single(c => c?.Name == destination))));
        }

        async Task<string[]> listMenuCommands()
        {
            var list = await app.Tile<RecordListViewModel>("Orders");
            return await app.Run(() => list.ToolbarItems.OfType<CommandLink>().Where(c => c.LinkType == CommandLinkType.ListMenu).Select(c => c.Name).ToArray());
        }

        Task moveListMenuCommand(string source, string destination) =>
            designListMenu(source, menu => menu.DesignExchangeItems(menu.Items.Single(c => c?.Name == source), menu.Items.Single(c => c?.Name == destination)));

        /// <summary>
        /// A long press on a command of the orders list's menu opens the menu's designer; there the
        /// change, then OK, back to the list.
        /// </summary>
        async Task designListMenu(string pressed, System.Action<MenuViewModel> change)
        {
            var list = await app.Tile<RecordListViewModel>("Orders");
            await design(list, async () =>
            {
                await app.Run(() => { _ = list.DesignShowMenuForCommand(list.ToolbarItems.OfType<CommandLink>().Single(c => c.Name == pressed)); });
                var menu = await app.Next<MenuViewModel>(list);
                await app.WaitFor(() => menu.DesignModeEnabled);
                await app.Run(() => change(menu));
                await app.Run(() => menu.DesignOkCommand.Execute(null));
                await app.Next<RecordListViewModel>(menu);
            });
        }

        /// <summary>
        /// The magic wand, the drop, then OK, which saves and syncs, or Cancel and yes to dropping
        /// the changes.
        /// </summary>
        async Task design(BaseViewModel vm, System.Func<Task> drop, bool save = true)
        {
            await app.Run(() => vm.ToolbarItems.OfType<Command>().Single(i => i.Name == BaseViewModel.DesignModeCommandName).MenuItemCommand.Execute(null));
            await app.WaitFor(() => vm.DesignModeEnabled);
            await drop();
            if (!save)
            {
                await app.Run(() => vm.DesignCancelCommand.Execute(null));
                Assert.Equal("cancel_changes_question", await app.Ok());
                await app.WaitFor(() => !vm.DesignModeEnabled);
                return;
            }
            var sent = await app.Run(() => Connection.ActiveConnection.SyncTimestamp);
            await app.Run(() => vm.DesignOkCommand.Execute(null));
            await app.WaitFor(() => !vm.DesignModeEnabled && !Sync.SyncInProgress && Connection.ActiveConnection.SyncTimestamp != sent, 60);
        }
    }
}
