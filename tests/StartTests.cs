using System.IO;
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
    }
}
