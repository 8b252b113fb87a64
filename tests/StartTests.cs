using System;
using System.IO;
using System.Threading.Tasks;
using PriraLix.MobileErp.Start;
using Xunit;

namespace PriraLix.MobileErp.Tests
{
    /// <summary>
    /// The app started through the start project's own setup, on a machine where it never ran.
    /// The app is one per process (Xamarin.Forms and the app keep it in statics), so every test
    /// that starts it belongs to the "App" collection.
    /// </summary>
    [Collection("App")]
    public class StartTests
    {
        [Fact]
        public async Task FirstStartShowsTheLoginPage()
        {
            var data = Directory.CreateTempSubdirectory("priralix-start").FullName;
            Environment.SetEnvironmentVariable("PRIRALIX_DATA", data);
            // Nothing listens there: the version check stays on this machine.
            Environment.SetEnvironmentVariable("PRIRALIX_PORTAL_URL", "http://127.0.0.1:9");
            var loop = Program.Setup();
            loop.Start();

            object vm = null;
            for (int i = 0; i < 100 && !(vm is LoginViewModel); i++)
            {
                await Task.Delay(100);
                vm = await loop.InvokeAsync(() => App.INSTANCE?.CurrentViewModel);
            }

            Assert.IsType<LoginViewModel>(vm);
            Assert.True(File.Exists(Path.Combine(data, "databases", "priralix.db3")));
        }
    }
}
