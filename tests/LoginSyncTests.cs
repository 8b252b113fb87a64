using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Xunit;

namespace PriraLix.MobileErp.Tests
{
    /// <summary>
    /// A new user logs in through the portal with the code sent to the phone, the connection is
    /// defined and synced, and the data set's main menu comes up over the local copy of its data.
    /// </summary>
    [Collection("App")]
    public class LoginSyncTests
    {
        readonly AppFixture app;

        public LoginSyncTests(AppFixture app) => this.app = app;

        [Fact]
        public async Task LoginAndFirstSyncShowTheTilesMenuOverTheData()
        {
            await app.LogIn();

            var set = JsonDocument.Parse(File.ReadAllText(app.DataSetFile)).RootElement.GetProperty("Tables").EnumerateArray()
                .ToDictionary(t => t.GetProperty("Name").GetString(), t => t.GetProperty("Rows").EnumerateArray().ToList());
            var tiles = set["EntityCommands"].Where(r => r[1].GetString() == "MainMenu").OrderBy(r => int.Parse(r[4].GetString())).Select(r => r[2].GetString()).ToArray();
            var menu = Assert.IsType<TilesMenuViewModel>(await app.ViewModel());
            Assert.Equal(tiles, await app.Run(() => menu.Items.Select(c => c.Name).ToArray()));

            var customers = await app.Run(() => Connection.ActiveConnection.ExecuteQuery("select count(*) from Customers").Single()[0]);
            Assert.Equal(set["Customers"].Count, System.Convert.ToInt32(customers));

            // By the enterprise configuration, as the README runs the start: with settings.json
            // in a new data folder, it logs in by the e-mail alone and shows the start page.
            var data = Directory.CreateDirectory(Path.Combine(Path.GetDirectoryName(app.AppData), "enterprise")).FullName;
            File.WriteAllText(Path.Combine(data, "settings.json"), JsonSerializer.Serialize(new Dictionary<string, string> { ["Server1\tServer1Url"] = app.ServerUrl + "/furniture/PriraLixService.svc", ["Server1\tServer1Name"] = "Local ERP", ["UserEmail"] = "dana@example.com" }));
            using var start = Process.Start(new ProcessStartInfo(System.Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
            {
                ArgumentList = { typeof(Start.Program).Assembly.Location },
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                Environment = { ["PRIRALIX_DATA"] = data, ["XDG_DATA_HOME"] = data }
            });
            try
            {
                var shown = Task.Run(() => { string l; do l = start.StandardOutput.ReadLine(); while (l != null && !l.EndsWith("(TilesMenuViewModel)")); return l; });
                Assert.NotNull(await shown.WaitAsync(System.TimeSpan.FromSeconds(60)));
            }
            finally
            {
                start.Kill(true);
            }
        }
    }
}
