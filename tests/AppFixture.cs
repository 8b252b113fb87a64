using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using PriraLix.MobileErp.Models;
using PriraLix.MobileErp.Start;
using Xamarin.Forms.Platform.Headless;
using Xunit;

namespace PriraLix.MobileErp.Tests
{
    /// <summary>
    /// The app is one per process (Xamarin.Forms and the app keep it in statics), so every test
    /// that starts it shares this fixture through the "App" collection.
    /// </summary>
    [CollectionDefinition("App")]
    public class AppCollection : ICollectionFixture<AppFixture> { }

    /// <summary>
    /// The replacement ERP server on a free loopback port, and the app started through the start
    /// project's own setup on a fresh data folder, pointed at that server.
    /// </summary>
    public class AppFixture : IAsyncLifetime
    {
        public const string Phone = "0501234567";

        readonly string root = Directory.CreateTempSubdirectory("priralix-e2e").FullName;
        readonly StringWriter output = new StringWriter();
        TextWriter console;
        Process server;
        string signedIn, signedInConnection;

        public MainLoop Loop { get; private set; }

        /// <summary>
        /// The server's data folder: codes/, its state.json (rows and applied changes), attachments.
        /// </summary>
        public string ServerData => Path.Combine(root, "server");

        /// <summary>
        /// The app's data folder (PRIRALIX_DATA).
        /// </summary>
        public string AppData => Path.Combine(root, "app");

        public string ServerUrl { get; private set; }

        /// <summary>
        /// The data set the server was seeded from.
        /// </summary>
        public string DataSetFile { get; private set; }

        /// <summary>
        /// The first view model the app showed.
        /// </summary>
        public BaseViewModel FirstViewModel { get; private set; }

        /// <summary>
        /// What the app printed: each page and popup shown, errors on the main loop.
        /// </summary>
        public string AppOutput
        {
            get
            {
                lock (console)
                    return output.ToString();
            }
        }

        public async Task InitializeAsync()
        {
            Console.SetOut(console = TextWriter.Synchronized(output));
            Console.SetError(console);
            var dll = typeof(AppFixture).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().First(a => a.Key == "ErpServer").Value;
            DataSetFile = Path.Combine(Path.GetDirectoryName(dll), "data", "dataset.json");
            server = Process.Start(new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet") { ArgumentList = { dll, "--port", "0", "--data", ServerData }, RedirectStandardOutput = true });
            var listening = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            server.OutputDataReceived += (s, e) =>
            {
                if (e.Data?.Contains("Now listening on:") == true)
                    listening.TrySetResult(e.Data.Substring(e.Data.IndexOf("http")).Trim());
            };
            server.BeginOutputReadLine();
            ServerUrl = await listening.Task.WaitAsync(TimeSpan.FromSeconds(30));

            Environment.SetEnvironmentVariable("PRIRALIX_PORTAL_URL", ServerUrl);
            Environment.SetEnvironmentVariable("PRIRALIX_DATA", AppData);
            // The phone's secure storage (kept in the user's local data folder) is this run's own.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(root, "home"));
            await Start();
        }

        /// <summary>
        /// Starts the app through the start project's setup, as the user opens it (again, once it
        /// closed), and waits for its start page, and for the password prompt when it asks one.
        /// </summary>
        public async Task Start()
        {
            var closed = App.INSTANCE;
            Loop = Program.Setup();
            Loop.AfterWork += () => FirstViewModel ??= App.INSTANCE?.CurrentViewModel;
            Loop.Start();
            if (await WaitFor(() => App.INSTANCE != closed ? App.INSTANCE?.CurrentViewModel : null) is ConnectionsViewModel { TryToConnectOnStart: true })
                await Popup<PopupEntryDialogViewModel>();
        }

        public Task DisposeAsync()
        {
            Loop?.Quit();
            server?.Kill(true);
            server?.WaitForExit();
            try { Directory.Delete(root, true); }
            catch (IOException) { }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Runs the work on the app's main loop, as the platform's UI thread would.
        /// </summary>
        public Task Run(System.Action work) => Loop.InvokeAsync(() => { work(); return 0; });

        public Task Run(Func<Task> work) => Loop.InvokeAsync(work).Unwrap();

        public Task<T> Run<T>(Func<T> work) => Loop.InvokeAsync(work);

        public Task<T> Run<T>(Func<Task<T>> work) => Loop.InvokeAsync(work).Unwrap();

        public Task<BaseViewModel> ViewModel() => Run(() => App.INSTANCE?.CurrentViewModel);

        /// <summary>
        /// Evaluates the condition on the main loop until it gives a value other than null or false,
        /// and returns that value; fails after the timeout naming the view model then current.
        /// </summary>
        public async Task<T> WaitFor<T>(Func<T> condition, double seconds = 30)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (true)
            {
                var value = await Run(condition);
                if (!EqualityComparer<T>.Default.Equals(value, default))
                    return value;
                if (DateTime.UtcNow > end)
                    throw new TimeoutException($"Waited {seconds}s; the current view model is {(await ViewModel())?.GetType().Name ?? "none"}; the app printed:\n{AppOutput}\nits log:\n{await Run(() => Database.LastMinutesLog())}");
                await Task.Delay(50);
            }
        }

        /// <summary>
        /// Another user of the company changes the ERP's data through a sync of their own device;
        /// the server's answer.
        /// </summary>
        public async Task<SyncData> BackOffice(params Change[] changes)
        {
            var stamp = Guid.NewGuid().ToString("N");
            for (int i = 0; i < changes.Length; i++)
                (changes[i].RowId, changes[i].Timestamp) = (i + 1, stamp);
            var sd = new SyncData { ConnParams = new ConnectionParameters { ClientId = "demo", Login = "dana", Password = "", DeviceId = "back-office" }, ClientChanges = changes.ToList() };
            using var http = new HttpClient();
            var reply = await http.PostAsync(ServerUrl + "/sync", new StringContent(sd.toJson()));
            return SyncData.fromJson(await reply.Content.ReadAsStringAsync());
        }

        /// <summary>
        /// The back office adds a record (with more changes in the same request); its key.
        /// </summary>
        public async Task<string> BackOfficeAdds(string table, string idColumn, string id, params Change[] more)
        {
            var key = Table.NEW_RECORD_PREFIX + "1";
            var made = await BackOffice(new[] { new Change { TableName = table, PrimaryKey = key, ColumnName = "PrimaryKey", Value = key } }
                .Concat(more.Select(c => { c.PrimaryKey ??= key; return c; })).ToArray());
            return made.Tables.First(t => t.Name == table).Rows.First(r => r[idColumn] == id)["PrimaryKey"];
        }

        /// <summary>
        /// Logs in as a new user does: phone number, the code the portal sent, then the connection
        /// (its password, when it has one; the first, when the user has several), and waits until
        /// the first sync is done and the start page is current. When that user is already in on
        /// that connection, goes Home instead; when the app was
        /// closed, starts it again first; when another user is in, signs out first.
        /// </summary>
        public async Task LogIn(string phone = Phone, string password = null)
        {
            if (!Loop.Thread.IsAlive)
                await Start();
            if (await Run(() => signedIn == phone && Connection.ActiveConnection?.Id == signedInConnection && Connection.IsActiveAndValid && !string.IsNullOrEmpty(Connection.ActiveConnection?.SyncTimestamp)))
            {
                await Home();
                return;
            }
            await LogOut();
            var login = (LoginViewModel)await ViewModel();
            await Run(() =>
            {
                login.PhoneNumber = phone;
                login.BtnCommand.Execute(null);
            });
            await WaitFor(() => login.SmsSent);
            var code = File.ReadAllText(Path.Combine(ServerData, "codes", phone + ".txt"));
            await Run(() =>
            {
                login.PhoneNumber = code;
                login.BtnCommand.Execute(null);
            });
            if (password != null)
            {
                var prompt = await Popup<PopupEntryDialogViewModel>();
                await Run(() =>
                {
                    prompt.Message = password;
                    prompt.OkButtonCommand.Execute(null);
                });
            }
            // A popup's view model is current while it is up: the page comes once none is.
            var shown = await WaitFor(() => App.INSTANCE?.CurrentViewModel is LoginViewModel || App.INSTANCE?.CurrentViewModel is PopupBaseViewModel ? null : App.INSTANCE?.CurrentViewModel);
            if (shown is ConnectionsViewModel list)
                await Run(() => list.ItemTappedCmd.Execute(list.Items.First()));
            await WaitFor(() => !string.IsNullOrEmpty(Connection.ActiveConnection?.SyncTimestamp)
                && App.INSTANCE?.CurrentViewModel is BaseViewModel vm && !(vm is LoginViewModel || vm is ConnectionsViewModel) && settled(), 60);
            signedIn = phone;
            signedInConnection = await Run(() => Connection.ActiveConnection.Id);
        }

        /// <summary>
        /// Signs out as Settings, Advanced, "reset" does, unless the login page is up already;
        /// leaves the login page asking for the phone number.
        /// </summary>
        public async Task LogOut()
        {
            signedIn = null;
            await Settle();
            if (!(await ViewModel() is LoginViewModel))
            {
                await Run(() => new AdvancedSettings().Commands.First(c => c.Name == "LoadConnections").MenuItemCommand.Execute(null));
                var confirm = await Popup<PopupDialogViewModel>();
                await Run(() => confirm.OkButtonCommand.Execute(null));
            }
            var login = await WaitFor(() => App.INSTANCE.CurrentViewModel as LoginViewModel);
            await Run(() => login.BackCommand.Execute(null));
        }

        /// <summary>
        /// The view model of the popup shown on the current page, once it is of the given type.
        /// </summary>
        public Task<T> Popup<T>() where T : class => WaitFor(() => App.INSTANCE?.popupPage?.BindingContext as T);

        /// <summary>
        /// Back to the connection's start page, as the hamburger menu's Home does.
        /// </summary>
        public async Task Home()
        {
            await Settle();
            await Run(() => ToolbarView.GoHome());
            await WaitFor(() => App.INSTANCE.CurrentViewModel is TilesMenuViewModel && settled());
        }

        /// <summary>
        /// Declines what a popup still asks, as the user closes it, until none is left and the app
        /// has settled.
        /// </summary>
        Task Settle() => WaitFor(() =>
        {
            (App.INSTANCE.popupPage?.BindingContext as PopupBaseViewModel)?.CancelButtonCommand?.Execute(null);
            return App.INSTANCE.popupPage == null && settled();
        });

        /// <summary>
        /// No sync or navigation runs and the tiles' charts have come (a sync refuses to start
        /// while a chart is being fetched).
        /// </summary>
        static bool settled() => !Sync.SyncInProgress && !App.INSTANCE.NavigationInProgress
            && (App.INSTANCE.CurrentViewModel as TilesMenuViewModel)?.Items?.All(c => c?.NeedsWebView != true || !string.IsNullOrEmpty(c.Url)) != false;
    }
}
