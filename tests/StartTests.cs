using System;
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace PriraLix.MobileErp.Tests
{
    /// <summary>
    /// The app started through the start project's own setup, on a machine where it never ran.
    /// </summary>
    [Collection("App")]
    public class StartTests
    {
        readonly AppFixture app;

        public StartTests(AppFixture app) => this.app = app;

        [Fact]
        public void FirstStartShowsTheLoginPage()
        {
            Assert.IsType<LoginViewModel>(app.FirstViewModel);
            Assert.True(File.Exists(Path.Combine(app.AppData, "databases", "priralix.db3")));
        }

        /// <summary>
        /// A store an older version left (27: its connections have no company code) is brought up
        /// to date at the next start, and the connection opens as before.
        /// </summary>
        [Fact]
        public async Task StoreOfAnOlderVersionIsUpgradedAndKeepsItsConnection()
        {
            await app.LogIn();
            await app.Run(() =>
            {
                Database.ExecuteNonQuery("alter table Connection drop column CompanyCode");
                Database.ExecuteNonQuery("pragma user_version = 27");
            });
            // The user closes the app, and opens it again.
            await app.Run(() => { _ = App.INSTANCE.ConfirmExitAndCloseApp(); });
            var exit = await app.Popup<PopupDialogViewModel>();
            await app.Run(() => exit.OkButtonCommand.Execute(null));
            Assert.True(app.Loop.Thread.Join(TimeSpan.FromSeconds(30)));
            await app.Start();
            await app.WaitFor(() => App.INSTANCE.CurrentViewModel is TilesMenuViewModel);
            Assert.Equal(29, await app.Run(() => Database.GetSchemaVersion()));
            Assert.Equal("demo", await app.Run(() => Connection.ActiveConnection.Id));
        }
    }
}
