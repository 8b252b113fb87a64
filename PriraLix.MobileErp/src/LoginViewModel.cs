/*
 * Runs a two-stage device login: a phone number, email or chosen Google account is sent to the
 * portal service, then a confirmation code is sent with it, and the returned portal connections
 * are checked and written into the local database. Bound properties expose the screen state (hint,
 * message, keyboard, error flag, button visibility), and the commands route into loginAction,
 * retryNumber, sendGoogleAccount or the Android enterprise path. The numberEntered flag selects
 * which stage the main button runs. The origPhoneNumber and serverData fields carry the identifier
 * and the server timestamp from the first stage into sendCode. The public static helpers use only
 * static state, so the fetch, the check and the connection setup also work outside this view
 * model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace PriraLix.MobileErp
{
    public class LoginViewModel : BaseViewModel
    {
        /// <summary>
        /// Used as a prefix on Google-account identifiers sent in place of a phone number, and as
        /// the iOS country code value that initLoginData replaces with the app's stored code.
        /// </summary>
        private const string iosErroCountryCode = "--";

        /// <summary>
        /// The identifier that sendCode sends with the code. It is set from the entered number by
        /// setSmsFeedState, from the first configured portal email on the enterprise path, or to
        /// the prefixed Google email. retryNumber puts it back into the entry.
        /// </summary>
        private string origPhoneNumber = string.Empty;

        private MobileErp.Models.PortalConnections _serverData;
        /// <summary>
        /// Holds the last service response. sendCode passes its Timestamp back with the code, or
        /// makes a fresh timestamp when this is null.
        /// </summary>
        private MobileErp.Models.PortalConnections serverData
        {
            get => _serverData;
            set => SetProperty(ref _serverData, value, "SmsSent");
        }

        private string _hint;
        public string Hint
        {
            get => _hint;
            set => SetProperty(ref _hint, value);
        }

        private string _backbtntext;
        public string BackBtnText
        {
            get => _backbtntext;
            set => SetProperty(ref _backbtntext, value);
        }

        private string _retrybtntext;
        public string RetryBtnText
        {
            get => _retrybtntext;
            set => SetProperty(ref _retrybtntext, value);
        }

        private string _phoneNumber;
        public string PhoneNumber
        {
            get => _phoneNumber;
            set => SetProperty(ref _phoneNumber, value);
        }

        private Keyboard _keyboardType;
        public Keyboard KeyboardType
        {
            get => _keyboardType;
            set => SetProperty(ref _keyboardType, value);
        }

        private bool _hasError;
        public bool HasError
        {
            get => _hasError;
            set => SetProperty(ref _hasError, value);
        }

        private bool _accountsmode;
        /// <summary>
        /// AccountsMode and SmsSent both feed the two computed properties below, so each setter
        /// raises their change notifications only when its own value actually changed.
        /// </summary>
        public bool AccountsMode
        {
            get => _accountsmode;
            set
            {
                if (SetProperty(ref _accountsmode, value))
                {
                    OnPropertyChanged("ShowAuthenticateButtons");
                    OnPropertyChanged("MayBack");
                }
            }
        }

        /// <summary>
        /// The authentication buttons show only on the first stage, with SmsSent and AccountsMode
        /// both false. MayBack is the exact complement of this.
        /// </summary>
        public bool ShowAuthenticateButtons => !SmsSent && !AccountsMode;

        public bool MayBack => SmsSent || AccountsMode;

        private string _message;
        public string Message
        {
            get => _message;
            set => SetProperty(ref _message, value);
        }

        private string _smstitle;
        public string SmsTitle
        {
            get => _smstitle;
            set => SetProperty(ref _smstitle, value);
        }

        private string _emailtitle;
        public string EmailTitle
        {
            get => _emailtitle;
            set => SetProperty(ref _emailtitle, value);
        }

        private string _googletitle;
        public string GoogleTitle
        {
            get => _googletitle;
            set => SetProperty(ref _googletitle, value);
        }

        private string retryToLoginString;

        /// <summary>
        /// False while the entry holds the phone number or email, and true once the entry expects
        /// the confirmation code. loginAction branches on it.
        /// </summary>
        private bool numberEntered { get; set; }

        private bool _smsSent;
        public bool SmsSent
        {
            get => _smsSent;
            set
            {
                if (SetProperty(ref _smsSent, value))
                {
                    OnPropertyChanged("ShowAuthenticateButtons");
                    OnPropertyChanged("MayBack");
                }
            }
        }
        /// <summary>
        /// Counts consecutive wrong codes. setSmsFeedState, retryNumber and the Google path reset
        /// it, and the third failure sends the user back to the start.
        /// </summary>
        private int errorCount { get; set; }

        /// <summary>
        /// Static, so every instance and the static fetch helpers share it. This class only ever
        /// sets it to true, after the server answers RETRYLOGIN, and every later
        /// GetPortalConnections call receives that value.
        /// </summary>
        private static bool ignoreConfiguration { get; set; }

        /// <summary>
        /// Resets the screen. When App.INSTANCE already has custom portal URLs, it starts the
        /// enterprise login at once instead of waiting for input.
        /// </summary>
        public override void Init(object args = null)
        {
            base.Init(args);
            Preference.SetOldIdMethodIfEmptry(false);
            init();
            if (App.INSTANCE.CustomPortalUrls?.Count > 0)
            {
                AndroidEnterpriseCommand.Execute(null);
            }
        }

        /// <summary>
        /// Returns every field to the first-stage state. Clearing serverData makes the next
        /// sendCode create a new timestamp, and smsKeyboard selects the phone keyboard again.
        /// BackCommand runs this, so going back discards the entered number and any error.
        /// </summary>
        private void init()
        {
            // Translations hold a literal backslash-n sequence, which is replaced with the
            // platform newline here and in the other message texts.
            Message = TranslateExtensions.translateDictKey("welcome_login_msg").Replace("\\n", Environment.NewLine);
            Hint = TranslateExtensions.translateDictKey("login_phone_placeholder");
            numberEntered = false;
            PhoneNumber = string.Empty;
            HasError = false;
            BackBtnText = TranslateExtensions.translateDictKey("login_back_button_text");
            RetryBtnText = TranslateExtensions.translateDictKey("login_retry_button_text");
            SmsTitle = TranslateExtensions.translateDictKey("sms_verification");
            EmailTitle = TranslateExtensions.translateDictKey("email_verification");
            GoogleTitle = TranslateExtensions.translateDictKey("google_verification");
            retryToLoginString = TranslateExtensions.translateDictKey("retryToLogin");
            SmsSent = false;
            AccountsMode = false;
            serverData = null;
            smsKeyboard();
        }

        /// <summary>
        /// Builds custom portal entries from key/value parameters, but only when a UserEmail key
        /// exists. Each key that starts with "server" and ends with "url" (any case) becomes one
        /// entry, with the lowercased email and the value as URL. The display name comes from the
        /// matching "name" key, or else from the middle of the key: for "Server1Url" with no
        /// "server1name", Substring(6, 10 - 9) gives "1". An exception is logged, and the entries
        /// added before it stay in App.INSTANCE.CustomPortalUrls.
        /// </summary>
        private void readParams(Dictionary<string, string> parameters)
        {
            string userEmail;
            List<CustomPortalConnections> customServerUrls = new List<CustomPortalConnections>();
            try
            {
                if (parameters?.Count > 0 && parameters.TryGetValue("UserEmail", out userEmail))
                {
                    foreach (var url in parameters.Where(p => p.Key.StartsWith("server", StringComparison.CurrentCultureIgnoreCase) && p.Key.EndsWith("url", StringComparison.CurrentCultureIgnoreCase)))
                    {
                        CustomPortalConnections c = new CustomPortalConnections();
                        c.UserEmail = userEmail.ToLower();
                        c.ServerURL = url.Value;
                        var srvName = parameters.FirstOrDefault(p => p.Key.ToLower().Equals(url.Key.ToLower().Replace("url", "name")));
                        c.ServerDisplayName = string.IsNullOrEmpty(srvName.Value) ? url.Key.Substring(6, url.Key.Length - 9) : srvName.Value;
                        customServerUrls.Add(c);
                        App.INSTANCE.CustomPortalUrls.Add(c);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.AddErrorToLog(ex);
            }
        }

        /// <summary>
        /// Enterprise path: skips sendPhoneNumber and sends an empty confirmation code for the
        /// first configured portal's lowercased email. If permissions are refused the app closes
        /// and nothing is sent; an empty email also sends nothing. Because init left serverData
        /// null, sendCode creates a fresh timestamp.
        /// </summary>
        private async Task tryGetConnectionsByConfiguration()
        {
            if (App.INSTANCE.CustomPortalUrls.Count > 0)
            {
                /// Preparar conexiones por configuración de dispositivo android
                if (!await PermissionsCheck.askPermissionsAsync(true))
                {
                    App.INSTANCE.CloseApp(false);
                    return;
                }
                origPhoneNumber = App.INSTANCE.CustomPortalUrls[0].UserEmail.ToLower();
                if (!string.IsNullOrEmpty(origPhoneNumber))
                {
                    await sendCode(string.Empty);
                }
            }
        }

        private ICommand androidEnterpriseCommand;
        public ICommand AndroidEnterpriseCommand
        {
            get
            {
                return androidEnterpriseCommand ?? (androidEnterpriseCommand = new Xamarin.Forms.Command(async () =>
                {
                    await tryGetConnectionsByConfiguration();
                }));
            }
        }
        /// <summary>
        /// Each command is created on its first get and then reused, so every binding receives the
        /// same instance.
        /// </summary>
        private ICommand _btnCommand;
        public ICommand BtnCommand
        {
            get
            {
                return _btnCommand ?? (_btnCommand = new Xamarin.Forms.Command(async () =>
                 {
                     await loginAction();
                 }));
            }
        }

        private ICommand _backCommand;
        public ICommand BackCommand
        {
            get
            {
                return _backCommand ?? (_backCommand = new Xamarin.Forms.Command(() =>
                 {
                     init();
                 }));
            }
        }

        private ICommand _retryCommand;
        public ICommand RetryCommand
        {
            get
            {
                return _retryCommand ?? (_retryCommand = new Xamarin.Forms.Command(async () =>
                 {
                     await retryNumber();
                 }));
            }
        }
        private ICommand _smsCommand;
        public ICommand SmsCommand
        {
            get
            {
                return _smsCommand ?? (_smsCommand = new Xamarin.Forms.Command(smsKeyboard));
            }
        }

        private ICommand _emailCommand;
        public ICommand EmailCommand
        {
            get
            {
                return _emailCommand ?? (_emailCommand = new Xamarin.Forms.Command(emailKeyboard));
            }
        }

        private ICommand _accountCommand;
        public ICommand AccountCommand
        {
            get
            {
                // Receives an email as the command parameter and goes straight to
                // sendGoogleAccount, without showing the account picker.
                return _accountCommand ?? (_accountCommand = new Command<string>(async (email) =>
                {
                    await sendGoogleAccount(email);
                }));
            }
        }

        private ICommand _googleCommand;
        public ICommand GoogleCommand
        {
            get
            {
                return _googleCommand ?? (_googleCommand = new Xamarin.Forms.Command(GoogleAccounts));
            }
        }

        /// <summary>
        /// Puts the original identifier back into the entry and rewinds to the first stage.
        /// loginAction then resends it through sendPhoneNumber, so a new code is requested.
        /// </summary>
        private async Task retryNumber()
        {
            PhoneNumber = origPhoneNumber;
            numberEntered = false;
            HasError = false;
            errorCount = 0;
            SmsSent = false;
            await loginAction();
        }

        /// <summary>
        /// The first stage needs a non-empty entry and goes on only when
        /// WebServiceClient.ErrorIfNotConnected returns false. The second stage sends the entry as
        /// the code without that check. An empty entry does nothing in either stage.
        /// </summary>
        private async Task loginAction()
        {
            if (!numberEntered)
            {
                if (!string.IsNullOrEmpty(PhoneNumber) && !await WebServiceClient.ErrorIfNotConnected(true))
                {
                    await sendPhoneNumber(PhoneNumber);
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(PhoneNumber))
                {
                    await sendCode(PhoneNumber);
                }
            }
        }

        /// <summary>
        /// serverData is cleared first, so a failed request leaves no old timestamp for sendCode.
        /// After an exception the message and error flag are set and the method returns; finally
        /// still hides the loading popup.
        /// </summary>
        private async Task sendPhoneNumber(string phonenumber)
        {
            serverData = null;
            try
            {
                PopupMenu.ShowLoading(TranslateExtensions.translateDictKey("validating_msg"));
                serverData = await WebServiceClient.GetPortalConnections(initLoginData(phonenumber), false, ignoreConfiguration);
            }
            catch (Exception ex)
            {
                Message = ex?.Message;
                HasError = true;
                return;
            }
            finally
            {
                PopupMenu.HideLoading();
            }

            // Responses are handled in order. SmsSent moves to code entry. A message of exactly
            // "OK" clears the error and the message, and any other message is shown as an error.
            // No message at all shows the app's server error text and waits on the crash report
            // prompt.
            SmsSent = serverData?.SmsSent ?? false;
            if (SmsSent)
            {
                setSmsFeedState();
            }
            else if (!string.IsNullOrEmpty(serverData?.Message))
            {
                HasError = !serverData.Message.Equals("OK");
                Message = HasError ? serverData.Message : string.Empty;
            }
            else
            {
                if (App.INSTANCE != null)
                {
                    Message = App.INSTANCE.GetServerErrorMessage();

                    HasError = true;
                    await App.INSTANCE.ShowCrashReportAndWait(Translate.getTranslation("send_bug_report_label"), Translate.getTranslation("crash_report_label"));
                }
            }
        }

        /// <summary>
        /// Sends the code together with origPhoneNumber, not the entry. The timestamp comes from
        /// the first-stage response. When serverData is null, the current UTC time is formatted as
        /// fourteen digits and encrypted instead. On an exception the previous serverData stays,
        /// the error is shown and nothing else runs.
        /// </summary>
        private async Task sendCode(string code)
        {
            try
            {
                PopupMenu.ShowLoading(TranslateExtensions.translateDictKey("validating_msg"));
                serverData = await getPortalConnections(origPhoneNumber, code, serverData == null ? Database.Encrypt(DateTime.UtcNow.ToString("yyyyMMddHHmmss")) : serverData.Timestamp);
            }
            catch (Exception ex)
            {
                Message = ex.Message;
                HasError = true;
                return;
            }
            finally
            {
                PopupMenu.HideLoading();
            }

            // Connections are written only when every checksum matches this device.
            if (checkConnections(serverData))
            {
                await defineConnections(serverData);
            }
            else
            {
                // A null message or "WRONG" becomes the translated wrong-code text. Any other
                // server text is shown as is, so "RETRYLOGIN" reaches the next check unchanged.
                Message = serverData?.Message == null || serverData.Message.Equals("WRONG")
                                ? TranslateExtensions.translateDictKey("login_wrong_code").Replace("\\n", Environment.NewLine)
                                : serverData.Message;

                if (Message.Equals("RETRYLOGIN"))
                {
                    //Se reinicia el proceso de login porque el servidor indica
                    //que este reintento no contará
                    ignoreConfiguration = true;
                    // Resets to the first stage without adding this attempt to errorCount.
                    BackCommand?.Execute(null);
                }
                else
                { 
                    // Example: with errorCount at 0 after setSmsFeedState, three wrong codes raise
                    // it to 1, 2 and 3. The third passes the greater-than-2 test, shows the retry
                    // message and runs BackCommand, which resets to the first stage.
                    HasError = true;
                    errorCount++;
                    if (errorCount > 2)
                    {
                        await App.INSTANCE.ShowErrorAndWait(retryToLoginString, true, "message_title");
                        BackCommand?.Execute(null);
                    }
                }
            }
        }

        /// <summary>
        /// A caller on the UI thread has the work moved to the thread pool through Task.Run; other
        /// callers run it directly, and both await the same result. reload is passed on to the
        /// service, and onlysns skips storing the database password and portal data.
        /// </summary>
        public async static Task<MobileErp.Models.PortalConnections> getPortalConnections(string phonenum, string code, string timestamp, bool reload = false, bool onlysns = false)
        {
            if (App.IsMainThread)
            {
                return await Task.Run(async () => await _getPortalConnections(phonenum, code, timestamp, reload, onlysns));
            }
            else
            {
                return await _getPortalConnections(phonenum, code, timestamp, reload, onlysns);
            }
        }

        /// <summary>
        /// Builds login data with the encrypted code and the given timestamp. When the response has
        /// connections and a non-empty arch value, that value is decrypted, stored as the database
        /// password, and the database is rekeyed.
        /// </summary>
        private static async Task<MobileErp.Models.PortalConnections> _getPortalConnections(string phonenum, string code, string timestamp, bool reload = false, bool onlysns = false)
        {
            MobileErp.Models.LoginData data = initLoginData(phonenum);
            data.ConfirmationCode = Database.Encrypt(code);
            data.Timestamp = timestamp;
            MobileErp.Models.PortalConnections connections = await WebServiceClient.GetPortalConnections(data, reload, ignoreConfiguration);
            if (!onlysns && connections != null)
            {
                if (connections.Connections?.Count > 0 && !string.IsNullOrEmpty(connections.arch))
                {
                    var pwd = Database.Decrypt(connections.arch);
                    await DependencyService.Get<ISystemMethods>().StoreDBPassword(pwd, null);
                    Database.Rekey(true);
                }
            }
            if (!onlysns)
            {
                // Unless onlysns is set, each AdditionalDataTypes name gets a stored value under
                // "PortalData_" plus the name, matched by index. With three names and two values,
                // the third is stored empty. With no connections or no data, every name is stored
                // empty.
                string[] dataTypes = Enum.GetNames(typeof(MobileErp.Models.AdditionalDataTypes));
                string[] values = connections?.Connections?.Count > 0 && connections.AdditionalData?.Length > 0 ? connections.AdditionalData : new string[dataTypes.Length];
                for (int i = 0; i < dataTypes.Length; i++)
                {
                    string data1 = i < values.Length && !string.IsNullOrEmpty(values[i]) ? Database.Decrypt(values[i]) : string.Empty;
                    await DependencyService.Get<ISystemMethods>().StoreDBPassword(data1, "PortalData_" + dataTypes[i]);
                }
                ScannerPageView.ResetLicense();
            }
            // Runs even when onlysns is true, so SNS values can still be saved on that path.
            await saveSnsData(data, connections);
            ScannerPageView.InitLicenseForIos();
            return connections;
        }

        /// <summary>
        /// A connection passes when its ChecksumHash equals the hash of the device id followed by
        /// its decrypted URL and its decrypted id. The first mismatch logs that connection's name
        /// and fails the whole set. A null response or an empty list also fails, so sendCode only
        /// calls defineConnections with at least one checked connection.
        /// </summary>
        public static bool checkConnections(MobileErp.Models.PortalConnections serverData)
        {
            var deviceId = DependencyService.Get<ISystemMethods>().DeviceId;
            if (serverData?.Connections != null && serverData.Connections.Count > 0)
            {
                foreach (MobileErp.Models.PortalConnectionData conn in serverData.Connections)
                {
                    if (!conn.ChecksumHash.Equals(Database.ComputeHash(deviceId + Database.Decrypt(conn.ConnectionUrl) + Database.Decrypt(conn.ConnectionId))))
                    {
                        Logger.AddMessageToLog("Illegal connection added - " + Database.Decrypt(conn.ConnectionName));
                        return false;
                    }
                }
                return true;
            }
            Logger.AddMessageToLog("Error in server data connections: " + (serverData == null ? "server data is null" : "0 connections received"));

            return false;
        }

        /// <summary>
        /// Switches to code entry. The entered number moves into origPhoneNumber before the entry
        /// is cleared, because sendCode and retryNumber read it from there.
        /// </summary>
        private void setSmsFeedState()
        {
            RetryBtnText = TranslateExtensions.translateDictKey("login_retry_button_text");
            numberEntered = true;
            Hint = TranslateExtensions.translateDictKey("login_confirmation_code_placeholder");
            Message = TranslateExtensions.translateDictKey("login_confirmation_code_message").Replace("\\n", Environment.NewLine);
            origPhoneNumber = PhoneNumber;
            PhoneNumber = string.Empty;
            HasError = false;
            errorCount = 0;
            KeyboardType = Keyboard.Telephone;
        }

        /// <summary>
        /// Uses the same thread rule as getPortalConnections.
        /// </summary>
        public async static Task defineConnections(MobileErp.Models.PortalConnections serverData)
        {
            if (App.IsMainThread)
            {
                await Task.Run(async () =>
                {
                    await defineConnectionsInner(serverData);
                });
            }
            else
            {
                await defineConnectionsInner(serverData);
            }
        }

        /// <summary>
        /// Replaces all local connections. Each existing connection's database is closed and
        /// deleted, and its files are deleted first only when it is valid. The Connection,
        /// ConnectionPages and Phones tables are then emptied. If the response has no connection
        /// list the method stops there and leaves no connections. Exceptions are logged and not
        /// rethrown to the caller.
        /// </summary>
        private async static Task defineConnectionsInner(MobileErp.Models.PortalConnections serverData)
        {
            try
            {
                foreach (var conn in Database.Connections)
                { 
                    if (conn == null)
                    {
                        Logger.AddMessageToLog("LoginViewModel.defineConnections: Database.Connections has null in list");
                        continue;
                    }
                    if (conn.IsValid)
                    {
                        conn.DeleteAssociatedFiles();
                    }
                    conn.CloseConnection();
                    conn.DeleteDB();
                }
                Database.ExecuteNonQuery("delete from Connection;");
                Database.ExecuteNonQuery("delete from ConnectionPages;");
                Database.ExecuteNonQuery("delete from Phones;");
                if (serverData?.Connections == null)
                {
                    return;
                }
                foreach (MobileErp.Models.PortalConnectionData conn in serverData.Connections)
                {
                    if (conn == null)
                    {
                        Logger.AddMessageToLog("LoginViewModel.defineConnections: serverData.Connections has null in list");
                        continue;
                    }
                    // The sixteen placeholders are bound in column order below. Name is the
                    // decrypted connection name, then space-dash-space, then the decrypted login,
                    // or only the login when no name is sent. ChecksumHash, ServerVersion and the
                    // OIDC settings are stored as received, with empty strings or 0 when OidcDefs
                    // is missing.
                    string query = @"insert into Connection(Id,Name,URL,Login,
                                                    PasswordHint,HasPassword,ChecksumHash,AppName,ServerVersion,
                                                    OauthBaseUrl , OauthScopes , OidcIdentClaimType , OauthClientId, OidcUserId, OauthTokenType, CompanyCode) values(?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?);";

                    Database.ExecuteNonQuery(query, conn.ConnectionId == null ? null : Database.Decrypt(conn.ConnectionId),
                            (string.IsNullOrEmpty(conn.ConnectionName) ? string.Empty : (Database.Decrypt(conn.ConnectionName) + " - ")) + (conn.Login == null ? null : Database.Decrypt(conn.Login)),
                            conn.ConnectionUrl == null ? null : Database.Decrypt(conn.ConnectionUrl),
                            conn.Login == null ? null : Database.Decrypt(conn.Login),
                            Database.Decrypt(conn.PasswordHint),
                            conn.HasPassword,
                            conn.ChecksumHash,
                            conn.AppName == null ? null : Database.Decrypt(conn.AppName),
                            conn.ServerVersion,
                            conn.OidcDefs?.BaseUrl ?? string.Empty,
                            conn.OidcDefs?.Scopes ?? string.Empty,
                            conn.OidcDefs?.IdentClaimType ?? string.Empty,
                            conn.OidcDefs?.ClientId ?? string.Empty,
                            conn.OidcDefs?.OidcId ?? string.Empty,
                            conn.OidcDefs?.TokenType ?? 0,
                            Database.Decrypt(conn.CustomerCode));
                }

                // Read back from the database after the inserts. A single connection that passes
                // Validate(true, true) restarts the app, but only while the login screen is still
                // current and the connection reports valid. A single connection that fails
                // validation, or several connections, lead to the connections screen.
                var connections = Database.Connections;
                if (connections != null && connections.Count > 0)
                {
                    if (connections.Count == 1 && await connections[0].Validate(true, true))
                    {
                        if (App.INSTANCE.CurrentViewModel is LoginViewModel && connections.FirstOrDefault().IsValid)
                        {
                            await App.Restart();
                        }
                    }
                    else
                    {
                        // If the connections screen is already shown, it is set up again in place
                        // with no back button and the favorite menu on, and its views are reset on
                        // the UI thread. Otherwise navigation is reset and that screen is opened.
                        var view = App.INSTANCE?.CurrentViewModel as ConnectionsViewModel;
                        if (view != null)
                        {
                            view.Init();
                            view.HasBackButton = false;
                            view.HasFavoriteMenu = true;
                            if (App.IsMainThread)
                                (App.INSTANCE.CurrentPage as ConnectionsView).ResetViews();
                            else
                                Device.BeginInvokeOnMainThread(() => (App.INSTANCE.CurrentPage as ConnectionsView).ResetViews());
                        }
                        else if (App.INSTANCE != null)
                        {
                            App.INSTANCE.ResetNavigation = true;
                            await App.INSTANCE.NavigateTo<ConnectionsViewModel>();
                        }
                        else
                        {
                            Logger.AddMessageToLog("LoginViewModel.defineConnections: How can it be that INSTANCE is null?");
                        }
                    }
                }
                else
                {
                    Logger.AddMessageToLog("LoginViewModel.defineConnections: Database.Connections is " + (connections == null ? "null" : "empty"));
                }
            }
            catch (Exception ex)
            {
                Logger.AddErrorToLog(ex);
            }
        }

        /// <summary>
        /// Phone-number input mode. It changes only the hint, message and keyboard, so the entry
        /// text and the stage are kept.
        /// </summary>
        private void smsKeyboard()
        {
            Hint = TranslateExtensions.translateDictKey("login_phone_placeholder");
            Message = TranslateExtensions.translateDictKey("welcome_login_msg").Replace("\\n", Environment.NewLine);
            KeyboardType = Keyboard.Telephone;
        }

        /// <summary>
        /// Email input mode. Like smsKeyboard, it leaves the entry and the stage unchanged.
        /// </summary>
        private void emailKeyboard()
        {
            Hint = TranslateExtensions.translateDictKey("login_email_placeholder");
            Message = TranslateExtensions.translateDictKey("welcome_email_msg").Replace("\\n", Environment.NewLine);
            KeyboardType = Keyboard.Email;
        }

        /// <summary>
        /// Resets the screen but carries over the current error flag and message, so a failure from
        /// the previous Google attempt stays visible while the picker is shown. The picker runs on
        /// the UI thread, and an empty result ends the flow without sending anything.
        /// </summary>
        private void GoogleAccounts()
        {
            bool oHasError = HasError;
            string oMessage = Message;
            init();
            HasError = oHasError;
            Message = oMessage;
            Device.BeginInvokeOnMainThread(async () =>
             {
                 var account = await DependencyService.Get<PriraLix.MobileErp.IGoogleAccounts>().SelectGoogleAccount();
                 if (!string.IsNullOrEmpty(account))
                 {
                     await sendGoogleAccount(account);
                     return;
                 }

             });
        }

        /// <summary>
        /// Runs both stages without user input. The email with the iosErroCountryCode prefix is
        /// sent as the phone number, and the code is six characters of ComputeHash of the
        /// unprefixed email, starting at index 5. A failure at either stage reopens the account
        /// picker through GoogleAccounts.
        /// </summary>
        private async Task sendGoogleAccount(string email)
        {
            string oemail = email;
            email = iosErroCountryCode + email;
            await sendPhoneNumber(email);
            if (HasError)
            {
                GoogleAccounts();
            }
            else
            {
                // Set directly rather than through setSmsFeedState, so the entry and hint stay as
                // they are. origPhoneNumber must hold the prefixed email because sendCode sends it
                // with the code.
                numberEntered = true;

                origPhoneNumber = email;
                HasError = false;
                errorCount = 0;
                await sendCode(Database.ComputeHash(oemail).Substring(5, 6));
                if (HasError)
                {
                    GoogleAccounts();
                }
            }
        }

        /// <summary>
        /// The country code comes from the device. It falls back to
        /// App.INSTANCE.DeviceIsoCountryCode when empty, or on iOS when the device reports the
        /// iosErroCountryCode value. The phone number, device id, the model string
        /// "Model(Manufacturer), OS", the app version and the push notification id are encrypted. A
        /// missing push id is sent as an empty string.
        /// </summary>
        public static MobileErp.Models.LoginData initLoginData(string phonenumber)
        {
            string isoCountryCode = DependencyService.Get<ISystemMethods>().DeviceCountryCode;
            if (string.IsNullOrEmpty(isoCountryCode) || (Device.RuntimePlatform == "iOS" && iosErroCountryCode.Equals(isoCountryCode)))
            {
                isoCountryCode = App.INSTANCE?.DeviceIsoCountryCode;
            }
            MobileErp.Models.LoginData login = new MobileErp.Models.LoginData()
            {
                PhoneNum = Database.Encrypt(phonenumber),
                Country = isoCountryCode,
                DeviceId = Database.Encrypt(DependencyService.Get<ISystemMethods>().DeviceId),
            };
            var devicemodel = DependencyService.Get<ISystemMethods>().Model + "(" + DependencyService.Get<ISystemMethods>().Manufacturer + "), " + DependencyService.Get<ISystemMethods>().OperatingSystem;
            login.DeviceModel = Database.Encrypt(devicemodel);
            login.AppVersion = Database.Encrypt(DependencyService.Get<ISystemMethods>().Version);
            login.DeviceType = (int)Connection.CalcDeviceType();
            var PushNotificationId = Preference.GetValue(MobileErp.Models.SNS.PreferenceKey);
            login.PushNotificationId = string.IsNullOrEmpty(PushNotificationId) ? "" : Database.Encrypt(PushNotificationId);
            return login;
        }

        /// <summary>
        /// Stores the response's SNS values only when it carries them and none are stored yet, so
        /// the first stored set is kept on later logins.
        /// </summary>
        private static async Task saveSnsData(Models.LoginData login, Models.PortalConnections data)
        {
            if (data != null && data.sns != null && login != null && !await DependencyService.Get<ISystemMethods>().HasSnsValues())
            {
                await DependencyService.Get<ISystemMethods>().StoreSnsValues(login, data);
            }
        }
    }
}
