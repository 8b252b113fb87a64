/*
 * Represents one stored server connection and, through static members, tracks which connection is
 * active. Each instance opens its own password-keyed SQLite file lazily; the file is named from
 * its Id. It checks and upgrades that file's schema, and it caches icons, fonts, translations and
 * change lists read from it. Connect and Validate run the login path: password or OAuth check,
 * local validation, then server validation whose reply fills limits, then sync. A failed
 * validation usually closes the handle and restores the previously active connection. Setting
 * ActiveConnection closes the old handle, flags the chosen row in the Connection table and runs
 * initialize, which resets the caches; static helpers log start and end rows to ExecutionLog.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using PriraLix.MobileErp.Models;
using Xamarin.Forms;

namespace PriraLix.MobileErp
{
       /// <summary>
       /// Also serves as a menu item through ICommandMenuItem: its title is Name and its command
       /// connects this instance. PropertyChanged is raised only for FormattedName.
       /// </summary>
       public class Connection : ICommandMenuItem, INotifyPropertyChanged
    {
        public OauthInfo OauthInfo { get; set; }
        public string Id { get; set; }
        public string Name { get; set; }

        internal const string PhoneSyncStateKey = "PhoneSync_";
            List<SpanStyle> formattedName;

        /// <summary>
        /// Spans that show Name with search hits highlighted. UpdateFormattedText rebuilds them,
        /// and setting the property notifies bound views.
        /// </summary>
        public List<SpanStyle> FormattedName { 
            get => formattedName; 
            set { formattedName = value; OnPropertyChanged(nameof(FormattedName)); } }
        /// <summary>
        /// Splits Name into plain and highlighted spans. Example: Name "Main Server", search
        /// "serv", no terms: one match at index 5 gives "Main " plain, "Serv" marked, then the tail
        /// "er" plain. With neither search nor terms, the whole Name becomes one plain span.
        /// </summary>
        public void UpdateFormattedText(string search, String[] terms)
        {
            var ret = new List<SpanStyle>();
            var currIndex = 0;

            // Terms take priority and are turned into one pattern. Otherwise search itself is used
            // as a regular expression, so characters such as '.' or '(' in it keep their regex
            // meaning.
            var regexStr = (terms != null && terms.Any() ) ? RecordListViewModel.getRegexForTextMatchMark(terms, false, false) : search;

            if (!String.IsNullOrEmpty(regexStr))
            {
                // Both Name and the pattern are lowercased so matching ignores case. The spans are
                // then cut from the original Name at the same indices, which keeps the user's
                // casing.
                var matches = System.Text.RegularExpressions.Regex.Matches(Name?.ToLower(), regexStr.ToLower());
                if (matches != null && matches.Count > 0)
                {
                    foreach (Match m in matches)
                    {
                        var value = "";

                        // The text between the previous match end and this match start becomes an
                        // unmarked span. Nothing is added when two matches touch.
                        if (m.Index != currIndex)
                        {
                            var add = Name.Substring(currIndex, m.Index - currIndex);

                            // On iOS in right-to-left mode, only the very first span gets a
                            // leading U+200F right-to-left mark.
                            if (Translate.RTL && Device.RuntimePlatform == Device.iOS && ret.Count == 0)
                                add = ("\u200F" + add);

                            ret.Add(ListField.CreateSpanDefaultStyle(Name, add, false, false));
                        }

                        var sub = Name?.Substring(m.Index, m.Length);
                        // loc works out to m.Index + 1. It selects the single character that is
                        // tested below before a trailing mark is added.
                        var loc = currIndex + m.Index - currIndex + 1;

                        // Matched text that is already RTL gets no leading mark, even when it is
                        // the first span.
                        var shoulBeNotMarked = sub.IsRTLString();
                        if (Translate.RTL && !shoulBeNotMarked && Device.RuntimePlatform == Device.iOS && ret.Count == 0)
                            value = ("\u200F" + sub);
                        else
                            value = sub;

                        // This applies only off iOS in RTL mode, when loc + 1 is still inside Name
                        // and the character at loc is not RTL.
                        if (Device.RuntimePlatform != Device.iOS && Translate.RTL && loc + 1 < Name.Length && !Name.Substring(loc, 1).IsRTLString())
                            value = value + "\u200E"; // add left-to-right mark after the marked text

                        ret.Add(ListField.CreateSpanDefaultStyle(Name, value, true, false));
                        // Moving currIndex past the match is what makes the next gap, and the
                        // final tail, start at the right place.
                        currIndex = m.Index + m.Length;
                    }
                }
            }

            // Whatever follows the last match, or the whole Name when nothing matched, becomes the
            // final plain span. Its last argument is true only when no earlier text was consumed.
            if (Name!=null && currIndex != Name.Length)
            {
                var add = Name.Substring(currIndex, Name.Length - currIndex);
                ret.Add(ListField.CreateSpanDefaultStyle(Name, add, false, currIndex ==0));
            }

            FormattedName = ret;
        }

        /// <summary>
        /// Compares this connection's ServerVersion, or the active one's, using an ordinal
        /// character-by-character string comparison. Example: "21.1" against "21.0" returns true.
        /// With no connection at all, the null version sorts before any non-null version, so the
        /// result is false.
        /// </summary>
        public static bool ServerVersionIsOrGreaterThan(string version, Connection connection = null)
        {
            var c = connection ?? (HasActiveConnection ? ActiveConnection : null);
            return string.CompareOrdinal(c?.ServerVersion, version) >= 0;
        }

        public string URL { get; set; }
        public bool IsCurrent { get; set; }

        public string Login { get; set; }
        public string Password { get; set; }
        public string PasswordHint { get; set; }
        public string PasswordHash { get; set; }
        public bool HasPassword { get; set; }
        public string ChecksumHash { get; set; }
        public int Timeout { get; set; }

        public string SyncTimestamp { get; set; }

        public string IdToRunFromURL { get; set; }
        public string ServerVersion { get; set; }
        public bool NeedsFullChangeTrace { get; set; }
        public ServerTypes ServerType { get; set; }

        /// <summary>
        /// Returns an empty string, not null, when nothing is active. It reads the field directly,
        /// so it never triggers the lazy load in ActiveConnection.
        /// </summary>
        public static string CurrentCompanyCode => _activeConnection == null ? string.Empty : _activeConnection.CompanyCode;

        public string CompanyCode { get; set; }
        public string AppName { get; set; }
        public int MaxFileSize { get; set; }
        public const int SchemaVersion = 20;
        static string _deviceCountryCode;
        /// <summary>
        /// Fetched from the platform service and upper-cased. An empty result is not kept, so the
        /// service is asked again on the next read.
        /// </summary>
        public static string DeviceCountryCode => string.IsNullOrEmpty(_deviceCountryCode)?(_deviceCountryCode = DependencyService.Get<ISystemMethods>().DeviceCountryCode.ToUpper()):_deviceCountryCode;

        public string NameToDisplayInList => Name;

        ISQLite _dbconn;
        /// <summary>
        /// Opens the handle on first use from a new service instance, with the file named by
        /// DBFileName and Password, or an empty key when none was given. While Id is empty nothing
        /// is opened. Setting null is how CloseConnection and the validation code force the next
        /// access to reopen.
        /// </summary>
        public ISQLite DB
        {
            get
            {
                if (_dbconn == null && !string.Empty.Equals(Id))
                {
                    _dbconn = DependencyService.Get<ISQLite>(DependencyFetchTarget.NewInstance);
                    _dbconn.OpenConnection(DBFileName, Password ?? string.Empty, true);
                }
                return _dbconn;
            }
            set => _dbconn = value;
        }

        /// <summary>
        /// Replaces this connection's stored page list, keyed by Name, with the page ids BaseTable
        /// reports. The delete and the inserts run in one transaction, so they are committed
        /// together.
        /// </summary>
        internal void SyncConnectionPages()
        {
            Database.RunInTransaction(() =>
            {
                // Removing old pages
                Database.ExecuteNonQuery("delete from \"ConnectionPages\" where ConnectionName = ?", Name);

                // Inserting new pages
                var pages = BaseTable.GetAllPageIds();
                foreach (var page in pages)
                    Database.ExecuteNonQuery("insert or replace into \"ConnectionPages\" (\"ConnectionName\", \"PageName\") values(?, ?)", Name, page);
            });
        }
        /// <summary>
        /// Uses the same replace pattern for companies, keyed by Id. When compTable is null, has no
        /// rows or lacks a Company column, the old rows are still deleted and the list stays empty.
        /// </summary>
        internal void SyncConnectionCompanies(Table compTable)
        {
            Database.RunInTransaction(() =>
            {
                // Removing old companies
                Database.ExecuteNonQuery("delete from \"ConnectionCompanies\" where ConnectionId = ?", Id);

                // Inserting new companies
                if (compTable?.Rows?.Count > 0 && compTable.ContainsColumn("Company"))
                {
                    foreach (var row in compTable.Rows)
                        Database.ExecuteNonQuery("insert or replace into \"ConnectionCompanies\" (\"ConnectionId\", \"Company\") values(?,?)", Id, row["Company"]);
                }
            });
        }

        /// <summary>
        /// Any database error is reported as having no pages instead of being thrown.
        /// </summary>
        internal bool HasConnectionPages()
        {
            try
            {
                return Database.ExecuteQuery("select 1 from \"ConnectionPages\" where ConnectionName = ? limit 1",Name).Count() > 0;
            }
            catch (Exception )
            {
                return false;
            }
        }

        /// <summary>
        /// Deletes the local file only if it exists, then drops the stored OAuth tokens of this
        /// connection.
        /// </summary>
        public void DeleteDB()
        {
            if (Database.DBExists(DBFileName))
                Database.DeleteDB(DBFileName);
            removeOauthTokens();
        }
        /// <summary>
        /// The login manager is created on demand because OauthInfo can exist without one. With no
        /// OauthInfo there is nothing to remove.
        /// </summary>
        internal void removeOauthTokens()
        {
            if (OauthInfo != null)
            {
                if (OauthInfo.LoginManager == null)
                    OauthInfo.LoginManager = new OauthLogin(this);
                OauthInfo.LoginManager.removeTokens();
            }
        }
        public void DeleteAssociatedFiles()
        {
        }

        /// <summary>
        /// Derived from Id, e.g. Id "abc" gives "db_abc.db3". After ReassignId changes Id, later
        /// opens use a different file name.
        /// </summary>
        string DBFileName => "db_" + Id + ".db3";

        /// <summary>
        /// Built anew on every read from the current fields and platform info. OptionalData carries
        /// SyncTimestamp, so clearing the timestamp changes what the next request sends.
        /// </summary>
        public ConnectionParameters Params
        {
            get
            {
                var sys = DependencyService.Get<ISystemMethods>();
                var p = new ConnectionParameters
                {
                    ClientId = Id,
                    Login = Login,
                    Password = Password,
                    OptionalData = this.SyncTimestamp,
                    ClientAppVersion = sys.Version,
                    DeviceModel = sys.Model + "(" + sys.Manufacturer + ")",
                    DeviceId = sys.DeviceId,
                    PushNotificationId = Preference.GetValue(SNS.PreferenceKey),
                    AppName = AppName,
                    DeviceType = CalcDeviceType(sys),
                    Language = Translate.LocaleShort,
                    OidcId = OauthInfo?.OidcId ?? string.Empty,
                    CompanyCode = CompanyCode
                };
                return p;
            }
        }

        /// <summary>
        /// Lowercase fragments that CalcDeviceType looks for inside the lowercased manufacturer
        /// name.
        /// </summary>
        static readonly string[] barcodeDevices = new[] { "zebra", "cipherlab", "charcoal", "bluebird", "mobiwire", "honeywell", "(VS)", "bullit", "doogee", "chainway", "wtk"};
        static readonly string[] desktopDevices = new[] { "x86", "inch", "magento", "andywin", "all series" };
        public const string WtkDeviceName = "wtk";
        /// <summary>
        /// Process-wide cache: the first computed type is reused for every later call and for every
        /// connection.
        /// </summary>
        static ConnectionParameters.DevType? deviceType;
        public static ConnectionParameters.DevType CalcDeviceType()
        {
            var sys = DependencyService.Get<ISystemMethods>();
            return CalcDeviceType(sys);
        }

        /// <summary>
        /// the device type was set based of the Idiom 
        /// but after implementing xamarin forms 3.0.0.482042 this not always works correctly.(for example it can be define as a phone when it is a tav
        /// in case that the idiom return unkown, we should define the device type base on the manufacturing</summary>
        static ConnectionParameters.DevType CalcDeviceType(ISystemMethods sys)
        {
            // Once a type is cached, the manufacturer and idiom are not looked at again.
            if (deviceType != null)
                return deviceType.Value;
            
            string manuf = sys.Manufacturer.ToLower();
            var isBarcodeDevice = barcodeDevices.Any(name => manuf.Contains(name));
            var isDesktopDevice = Device.RuntimePlatform == Device.UWP || desktopDevices.Any(name => manuf.Contains(name));
            // Precedence: barcode scanner, then desktop (UWP or a desktop fragment), then tablet
            // by idiom, else phone. Example: manufacturer "Zebra Technologies" lowercases to
            // contain "zebra", so it yields BarcodeScanner even on a tablet.
            deviceType = isBarcodeDevice ? ConnectionParameters.DevType.BarcodeScanner :
                        isDesktopDevice ? ConnectionParameters.DevType.Desktop :
            Device.Idiom == TargetIdiom.Tablet ? ConnectionParameters.DevType.Tablet : ConnectionParameters.DevType.Phone;
            return deviceType.Value;
        }

        /// <summary>
        /// Strings default to empty rather than null, so Equals and IsNullOrEmpty checks work.
        /// Password null means not yet entered. Timeout starts at 60, the same fallback Validate
        /// applies.
        /// </summary>
        public Connection()
        {
            Name = string.Empty;
            URL = string.Empty;
            Login = string.Empty;
            Password = null;
            Id = string.Empty;
            SyncTimestamp = string.Empty;
            MaxFileSize = 0;
            Timeout = 60;
            IdToRunFromURL = string.Empty;
            AppName = string.Empty;
            ServerVersion = string.Empty;
            NeedsFullChangeTrace = false;
            ServerType = ServerTypes.Priority;
        }

        /// <summary>
        /// Only rebuilds FormattedName without any highlight, then returns the same instance, which
        /// allows chaining.
        /// </summary>
        public Connection Decrypt()
        {
            UpdateFormattedText(null, null);
            return this;
        }

        /// <summary>
        /// Reads the field, so unlike ActiveConnection it never loads the stored current
        /// connection.
        /// </summary>
        static public bool IsActiveAndValid => _activeConnection != null && _activeConnection._isValid;
        bool _isValid;
        public bool IsValid => _isValid;
        /// <summary>
        /// Checks this connection's local database, upgrades its schema when needed and records the
        /// validity. Cheap checks come first: a missing Name, URL or Login, a missing file, or a
        /// password still to be entered all fail before anything is opened. A file that cannot be
        /// read, has lost one of the three core tables, or reports a negative schema version is
        /// deleted, and the connection gets a new Id.
        /// </summary>
        internal bool UpdateValidation(bool opened_just_now = false)
        {
            bool bad = false;
            Exception ex = null;
            try
            {
                // When a different instance with the same Id is active, that instance decides: its
                // cached validity is reused or it is validated, and the result is copied here.
                if (_activeConnection != null && Id == _activeConnection.Id && _activeConnection != this )
                    return _isValid = _activeConnection.IsValid || _activeConnection.UpdateValidation(false); //an active connection with the same id
                if (String.IsNullOrEmpty(Name) || String.IsNullOrEmpty(URL) || String.IsNullOrEmpty(Login))
                    return _isValid = false;

                if (!Database.DBExists(DBFileName))
                    return _isValid = false;
                // Password stays null until GetPassword accepts one. Opening before that would use
                // an empty key.
                if (HasPassword && Password == null)
                    return _isValid = false;
                // Reading DB here opens the file if needed. A null result means Id is empty.
                if (DB == null || !Database.DBExists(DBFileName))
                    return _isValid = false;

                // A value of -1 means the version could not be read, even after the migration
                // attempt in GetSchemaVersion.
                int schema_ver = GetSchemaVersion(); //pragma user_version;

                var strs = ExecuteQuery("select name from sqlite_master where type = 'table' and name in ('StartCommands', 'Commands', 'Icons')");
                // All three tables must exist. A failed read, a count other than 3 or a negative
                // version marks the file as bad; it is logged here and acted on below.
                if (strs==null || strs.Count() != 3 || schema_ver <0)
                {
                    bad = true;
                    Logger.AddMessageToLog($"Connection isvalid has error: s==null:{strs==null}, s.Count: {(strs!=null ? strs.Count() : -1) }, schema_ver: {schema_ver}");
                }

                // The upgrade only runs on a readable file. SetSchemaVersion applies each step
                // above schema_ver and finally stamps SchemaVersion.
                if (!bad && schema_ver < SchemaVersion)
                    SetSchemaVersion(schema_ver);

                // For files at versions 1 to 4 that contain theme tables, the sync timestamp is
                // cleared in memory and in the Connection table, so the next Params sends an empty
                // OptionalData.
                if (!bad && schema_ver > 0 && schema_ver < 5)
                {
                    if (hasThemeTables())
                    {
                        SyncTimestamp = string.Empty;
                        Database.ExecuteNonQuery("update Connection set SyncTimestamp = ? where Id = ?", string.Empty, Id);
                    }
                }

            }
            catch (Exception e)
            {
                ex = e;
            }

            // Recovery for a bad or unreadable file: clear the cache, close and delete the file,
            // drop the handle and the cached schema, then ReassignId so a fresh file name is used.
            // Errors during cleanup are ignored, and false is returned either way.
            if ((ex != null || bad))
            {
                try
                {
                    if (ex != null)
                        Logger.AddErrorToLog(ex);
                    DB.ClearQueryCache();
                    DB.CloseConnection();
                    DB.DeleteDB();
                    DB = null;
                    BaseTable.resetSchema();
                    ReassignId();
                   
                }
                catch
                {
                }
                    return _isValid = false;
            }

            // A connection with no main menu command gets its handle closed here. So does a handle
            // opened only for this check, when opened_just_now is true.
            _isValid = !String.IsNullOrEmpty(Command.GetMainMenuCommandName(this));
            if (!_isValid || opened_just_now)
            {
                try
                {
                    CloseConnection();
                }
                catch
                {
                }
            }

            // The tint cache is cleared so HamburgerTintColor reads again from the checked file.
            InitHamburgerTint();
            App.INSTANCE.SetApplicationWindowTitle();
            _isValid = true;
            return true;
        }
        /// <summary>
        /// Gives the connection a fresh 32-hex-digit Id and a checksum hashed from device id, URL
        /// and the new Id, the same formula Validate checks. The row is updated by the old Id
        /// before the fields change, and the sync timestamp is cleared in the same statement.
        /// </summary>
        public void ReassignId()
        {
            string newId = Guid.NewGuid().ToString("N");
            Logger.AddMessageToLog($"Database {Id}.db3 is deleted. New id is {newId}");
            var newChecksum = Database.ComputeHash(DependencyService.Get<ISystemMethods>().DeviceId + URL + newId);
            Database.ExecuteNonQuery("update Connection set SyncTimestamp = ?, Id = ?, ChecksumHash = ? where Id = ?",
                    string.Empty, newId , newChecksum, Id);
            Id = newId;
            ChecksumHash = newChecksum;
        }
        /// <summary>
        /// True if either theme table exists. It is used only for files at schema versions 1 to 4.
        /// </summary>
        bool hasThemeTables()
        {
            return BaseTable.TableExists("Themes") || BaseTable.TableExists("ThemeItems");
        }
        /// <summary>
        /// Compared by Id, so a different instance with the same Id also counts as active.
        /// </summary>
        public bool IsActive => _activeConnection != null && Id.Equals(_activeConnection.Id);

        static object phonesDBLock = new object();

        public static bool HasActiveConnection => _activeConnection != null;

        /// <summary>
        /// The one active connection shared by all static helpers. It is null until
        /// ActiveConnection loads it or is given one.
        /// </summary>
        static Connection _activeConnection;

        public static Connection ActiveConnection
        {
            get
            {
                // The first read loads the stored connection flagged IsCurrent and initializes it.
                // A failure is logged and leaves null, so the next read tries again.
                if (_activeConnection == null)
                {
                    try
                    {
                        _activeConnection = Database.Connections?.FirstOrDefault(c => c.IsCurrent);
                        if (_activeConnection != null)
                            _activeConnection.initialize();
                    }
                    catch (Exception e)
                    {
                        Logger.AddErrorToLog(e);
                        _activeConnection = null;
                    }
                }
                return _activeConnection;
            }
            set
            {
                // The old handle is closed only when switching to null or to another Id.
                // Reassigning an instance with the same Id keeps the handle open.
                if (_activeConnection != null)
                    if (value == null || _activeConnection.Id != value.Id)
                        _activeConnection.CloseConnection();
                _activeConnection = value;
                // One update sets IsCurrent to 1 on the new row and 0 on every other, so at most
                // one stored row is current. Setting null leaves the stored flags unchanged.
                if (_activeConnection != null)
                    Database.ExecuteNonQuery("update Connection set IsCurrent = (case when Id = ? then 1 else 0 end);",
                        _activeConnection.Id);
                // initialize runs on every non-null assignment, even for the same Id, so caches
                // are reset and the web service client is recreated.
                if (_activeConnection != null)
                    _activeConnection.initialize();
            }
        }

        /// <summary>
        /// Returns false when OAuth validation fails, when the password prompt is cancelled, or
        /// when the typed text does not hash to PasswordHash. With no stored hash, any text is
        /// accepted. Without HasPassword, or with a password already set, it passes once OAuth
        /// succeeds.
        /// </summary>
        public async Task<bool> GetPassword()
        {
            if (!await validateOauthLogin())
            {
                //! Remove saved tokens for this login only if we are trying to
                //! login explicitly (when not validating local login).
                if (!_isValid)
                    removeOauthTokens();
                return false;
            }
            
            if (HasPassword && Password == null)
            {
                var pwdResult = await new PopupEntryDialogModel(string.Format(Translate.getTranslation("password_label"), Name), string.Empty, true, false)
                { Hint = PasswordHint , IsPassword = true}.Present();
                if (pwdResult == null)
                    return false;

                var pwStr = pwdResult.ToString();
                // Example: with a stored hash, a wrong password shows the incorrect password error
                // and leaves Password null, so the next attempt prompts again.
                if (!string.IsNullOrEmpty(PasswordHash) && !PasswordHash.Equals(Database.ComputeHash(pwStr)))
                {
                    await App.INSTANCE.ShowErrorAndWait("incorrect_password");
                    return false;
                }
                Password = pwStr;

                // The active instance may be another object with the same Id, so it gets the
                // password too. Otherwise its DB getter would open with an empty key; a handle it
                // opened so before the password was given is closed.
                if (_activeConnection !=null && _activeConnection.Id == Id && _activeConnection.Password == null)
                {
                    _activeConnection.Password = pwStr;
                    if (_activeConnection._dbconn != null)
                        _activeConnection.CloseConnection();
                }
            }
            return true;
        }

        /// <summary>
        /// Returns null without OAuth. TokenType 2 selects the access token and any other value the
        /// id token; the result is also kept in LastToken.
        /// </summary>
        public async Task<string> OauthToken(bool ignoreConnectionError = false)
        {
            if (OauthInfo == null)
                return null;
            if (OauthInfo.LoginManager == null)
                OauthInfo.LoginManager = new OauthLogin(this);
            LastToken = OauthInfo.TokenType == 2 ?
                await OauthInfo.LoginManager.AccessToken(ignoreConnectionError) :
                await OauthInfo.LoginManager.IdToken(ignoreConnectionError);
            return LastToken;
        }

        public string LastToken;
        /// <summary>
        /// Succeeds when there is no OAuth configuration. A false validation or a cancelled task
        /// shows the same authorization error and returns false. Other exceptions reach the caller.
        /// </summary>
        async Task<bool> validateOauthLogin()
        {
            if (OauthInfo == null)
                return true;
            if (OauthInfo.LoginManager == null)
                OauthInfo.LoginManager = new OauthLogin(this);
            try
            {
                if (!await (OauthInfo?.LoginManager?.ValidateUser() ?? Task.FromResult(false)))
                {
                    await App.INSTANCE.ShowErrorAndWait("authorization_failed");
                    return false;
                }
            }
            catch (TaskCanceledException)
            {
                await App.INSTANCE.ShowErrorAndWait("authorization_failed");
                return false;
            }

            return true;
        }


        /// <summary>
        /// Validates with forceToRefresh set. Returns true when no OAuth is configured.
        /// </summary>
        public async Task<bool> RefreshAuthorizationToken()
        {
            if (OauthInfo == null)
                return true;
            if (OauthInfo.LoginManager == null)
                OauthInfo.LoginManager = new OauthLogin(this);
            return await OauthInfo.LoginManager.ValidateUser(forceToRefresh: true);
        }

        /// <summary>
        /// Runs a full server validation with this connection made active: password, network,
        /// checksum, server call, then an optional sync. The previously active connection is kept
        /// in currentConnection so failure paths can put it back.
        /// </summary>
        public async Task<bool> Validate(bool toSync = true, bool hideLoading = true)
        {
            var currentConnection = ActiveConnection;
            // Assigning ActiveConnection closes the previous handle and initializes this one,
            // which includes creating the web service client used below.
            if (ActiveConnection != this)
                ActiveConnection = this;

            ErpConnectionHandler handler = null;
            bool ret;
            try
            {
                ret = await GetPassword();
                // ErrorIfNotConnected returns true when there is no connectivity, hence the
                // negation.
                ret = ret && !await WebServiceClient.ErrorIfNotConnected(true, false);

                if (ret)
                {
                    // The stored checksum must equal the hash of device id, URL and Id, as
                    // ReassignId writes it. A mismatch, for example when the device id differs,
                    // stops here and restores the earlier connection.
                    if (string.IsNullOrEmpty(ChecksumHash) || !ChecksumHash.Equals(Database.ComputeHash(DependencyService.Get<ISystemMethods>().DeviceId + URL + Id)))
                    {
                        if (App.INSTANCE != null)
                            await App.INSTANCE.ShowErrorAndWait(Translate.getTranslation("connection_not_valid_please_reload"));
                        CloseConnection();
                        if (ActiveConnection != currentConnection)
                            ActiveConnection = currentConnection;

                        return false;
                    }

                    PopupMenu.ShowLoading(TranslateExtensions.translateDictKey("validating_msg"), false, true);
                    handler = await WebServiceClient.INSTANCE.Validate();
                }
            }
            finally
            {
                // When hideLoading is false, the loading popup is left for the caller to hide.
                if (hideLoading)
                    PopupMenu.HideLoading();
            }

            if (handler != null)
            {
                // On success the server packs settings into ErrorMsg as semicolon-separated
                // fields: [0] MaxFileSize, [1] Timeout if positive, [2] encrypted IdToRunFromURL,
                // [3] image size limit, [4] server type name or a boolean. Example: "2048;0" sets
                // MaxFileSize to 2048, keeps the previous Timeout because 0 is rejected, and
                // clears IdToRunFromURL.
                if (handler.RetVal)
                {
                    int tmp = 0;
                    bool boolVal = false;
                    if (!String.IsNullOrEmpty(handler.ErrorMsg))
                    {
                        string[] arr = handler.ErrorMsg.Split(';');
                        if (int.TryParse(arr[0], out tmp))
                            MaxFileSize = tmp;
                        if ((arr.Length > 1) && int.TryParse(arr[1], out tmp) && tmp > 0)
                            Timeout = tmp;
                        // Replaces a Timeout that is not positive, whether stored earlier or kept
                        // above, with 60.
                        if (Timeout <= 0)
                            Timeout = 60;
                        if (arr.Length > 2)
                            IdToRunFromURL = Database.Decrypt(arr[2]);
                        else
                            IdToRunFromURL = string.Empty;
                        if (arr.Length > 3 && int.TryParse(arr[3], out tmp))
                            AdvancedSettings.SetImageMaxFileSizeValue(tmp);
                        if (arr.Length > 4)
                        {
                            // Field 4 first resets the server type to the default, then accepts
                            // only an exact enum name. One server type always turns on full change
                            // tracing. Otherwise a value that parses as true turns it on, and
                            // anything else leaves NeedsFullChangeTrace as it was.
                            ServerType = ServerTypes.Priority;
                            if (Enum.GetNames(typeof(ServerTypes)).Contains(arr[4]) && Enum.TryParse(arr[4], out ServerTypes stype))
                                ServerType = stype;

                            if (ServerType == ServerTypes.Georgian)
                                NeedsFullChangeTrace = true;
                            else if (bool.TryParse(arr[4], out boolVal))
                            {
                                if (boolVal)
                                    NeedsFullChangeTrace = true;
                            }
                        }
                    }
                    // Persists the server-supplied settings and the hash of the password, or null
                    // when none was given. GetPassword compares typed passwords against this hash.
                    Database.ExecuteNonQuery("update Connection set MaxFileSize = ?, PasswordHash = ?, Timeout = ?, IdToRunFromURL = ?, NeedsFullChangeTrace = ?, ServerType = ? where Id = ?;"
                        , MaxFileSize, Password != null ? Database.ComputeHash(Password) : null, Timeout, IdToRunFromURL, NeedsFullChangeTrace, ServerType.ToString(), Id);

                    // Runs after every successful server validation. Its statements tolerate
                    // tables and indexes that already exist.
                    EnsureCreateInternalTables();

                    if (toSync)
                    {
                        var syncFinished = await Sync.Synchronize(false, false);

                        var mainCommand = Command.GetMainMenuCommandName(this);
                        // When sync did not finish, hasStartCommand is forced true. Example:
                        // syncFinished false only logs the state; syncFinished true with no main
                        // command shows no_start_command_msg. In both cases the handle is closed,
                        // the earlier connection restored and the app restarted.
                        var hasStartCommand = !syncFinished || !string.IsNullOrEmpty(mainCommand);
                        //not bothering showing the first error. if there are more errors, they'll be displayed.
                        if (!syncFinished || !hasStartCommand)
                        {
                            if (!hasStartCommand && App.INSTANCE != null)
                                await App.INSTANCE.ShowErrorAndWait(Translate.getTranslation("no_start_command_msg"));
                            else
                                Logger.AddMessageToLog($"Connection: {Name}, Validate issue mainCommand: {mainCommand}, syncFinished: {syncFinished}, hasStartCommand: {hasStartCommand}");

                            CloseConnection();
                            ActiveConnection = currentConnection;
                            await App.Restart();
                        }

                        return syncFinished && hasStartCommand;

                    }
                    else
                    {
                        return true;
                    }
                }
                else if (!string.IsNullOrEmpty(handler?.ErrorMsg))
                {
                    // This exact server text causes the stored OAuth tokens of this connection to
                    // be dropped.
                    if (handler.ErrorMsg == "You were not authorized to access this server. Please contact your system administrator")
                        removeOauthTokens();
                    // Connectivity-type server messages go to the network error screen when
                    // DisplayHandleNetworkError allows it. Any other message is shown to the user
                    // as is.
                    if (CheckNetworkSettings.DisplayHandleNetworkError(this)
                        && (handler.ErrorMsg.Contains("Can't communicate with the Mobile4ERP Application Server") || handler.ErrorMsg.Contains("Can't connect to Priority - authorization failed")))
                    {
                        CheckNetworkSettings.ShowConnectionError(URL, false, handler.ErrorMsg, handler.ErrorMsg);
                        return false;
                    }
                    else // there was a response from the server - show the error to the user
                    {
                        if (App.INSTANCE != null)
                            await App.INSTANCE.ShowErrorAndWait(handler.ErrorMsg);
                    }
                }

                // Failure cleanup: forget the password, close the handle and put the earlier
                // active connection back.
                Password = null;
                CloseConnection();
                ActiveConnection = currentConnection;
                return false;
            }

            Password = null;
            CloseConnection();
            ActiveConnection = currentConnection;
            return false;
        }

        const string maxChangesColumnName = "MaxChanges";
        const string maxChangesWarningColumnName = "MaxChangesWarning";
        /// <summary>
        /// Cached tint; null or empty means not computed yet. CloseConnection stores the theme
        /// default here, and InitHamburgerTint clears it.
        /// </summary>
        static string _hamburgerTintColor;

        public static string HamburgerTintColor
        {
            get 
            {
                // Computed only for an active, valid connection. Otherwise the theme default is
                // returned without being cached.
                if (string.IsNullOrEmpty(_hamburgerTintColor) && HasActiveConnection && ActiveConnection._isValid)
                    _hamburgerTintColor = ActiveConnection?.getHamburgerTint();

                return (!HasActiveConnection || string.IsNullOrEmpty(_hamburgerTintColor)) ? Theme.IconButtonDefaultTintColor : _hamburgerTintColor; 
            }
        }
        public static void InitHamburgerTint()
        {
            _hamburgerTintColor = null;
        }

        /// <summary>
        /// Runs whenever a connection becomes active. It marks the connection current in memory,
        /// binds the web service client, drops cached change lists and temp files, and resets the
        /// tint. The background token fetch and the external editor cleanup start only when the
        /// connection was already validated.
        /// </summary>
        void initialize()
        {
            IsCurrent = true;
            WebServiceClient.Create(this);
            ResetErrors();
            ResetPendingChanges();
            DependencyService.Get<IFileManagement>().CleanTempFiles();

            InitHamburgerTint();
            App.INSTANCE?.SetApplicationWindowTitle();

            if (_isValid)
            {
                //? Validate current user in the background.
                //! Can't wait for it to finish, because the activity indicator is shown until the current task is completed
#pragma warning disable 4014
                Task.Run(async () => await OauthToken(true));
#pragma warning restore 4014
                Task.Run(() => cleanExternalEditorFiles());
            }

        }

        private void cleanExternalEditorFiles()
        {
            ExecuteNonQuery("delete from ExternalEditorFiles");
        }

        /// <summary>
        /// Reads a per-connection colour only when more than one connection is stored, from
        /// HexColor in the first StartCommands row. Empty and "000000" fall back to the theme
        /// default.
        /// </summary>
        string getHamburgerTint()
        {
            string hexColor = string.Empty;

            if (Database.Connections?.Count > 1 && _isValid)
            {
                if (BaseTable.StartCommandHasColumnName("HexColor"))
                {
                    hexColor = (ExecuteQuery("select HexColor from StartCommands", typeof(string))?.FirstOrDefault()?.FirstOrDefault()) as string;
                }
            }

            return !string.IsNullOrEmpty(hexColor)&& !"000000".Equals(hexColor) ? hexColor : Theme.IconButtonDefaultTintColor;
        }

        /// <summary>
        /// Icons and fonts are overwritten entry by entry rather than cleared, while translations
        /// are cleared first. MaxChanges and WarningChanges are read again on next access.
        /// </summary>
        public void RefreshCache()
        {
            retrieveIcons();
            retrieveFonts();
            retrieveTranslations();
            ResetMaxChanges();
            BaseTable.resetSchema();
            BaseTable.getDateFormat();
        }

        public void ClearQueryCache()
        {
            _dbconn?.ClearQueryCache();
        }
        /// <summary>
        /// Works when nothing is open: if the file is gone, the handle is just dropped. Close
        /// errors are logged, and DB ends null in every case, so the next access reopens lazily.
        /// </summary>
        public void CloseConnection()
        {
            _hamburgerTintColor = Theme.IconButtonDefaultTintColor;
            BaseTable.resetSchema();
            if (!Database.DBExists(DBFileName))
            {
                DB = null;
                return;
            }
            try
            {
                ClearQueryCache();
                DB.CloseConnection();
            }
            catch (Exception e)
            {
                Logger.AddErrorToLog(e);
            }
            DB = null;
        }

        /*========================================AppTranslations========================================*/

        public Dictionary<String, Dictionary<String, String>> AppTranslations
        {
            get => _appTranslations ?? (_appTranslations = new Dictionary<string, Dictionary<string, string>>());
        }
        /// <summary>
        /// Rebuilds AppTranslations as language, then resource name, then text. Rows for one
        /// message are joined with spaces in PrimaryKey order, e.g. ("en", 7, "Hello") and ("en",
        /// 7, "world") give "Hello world". Message numbers not defined in EnumResources are
        /// skipped, and on an error the partly filled dictionary is kept.
        /// </summary>
        void retrieveTranslations()
        {
            AppTranslations.Clear();
            if (BaseTable.TableExists("AppTranslations"))
                try
                {
                    foreach (var record in ExecuteQuery("select Language, MessageNum, Text from AppTranslations order by Language, MessageNum, PrimaryKey",
                        typeof(string), typeof(int), typeof(string)))
                    {
                        var language = (string)record[0];
                        var messageNum = (int)record[1];
                        var text = (string)record[2];
                        Dictionary<String, String> dict = null;
                        AppTranslations.TryGetValue(language, out dict);
                        if (dict == null)
                        {
                            dict = new Dictionary<String, String>();
                            AppTranslations[language] = dict;
                        }
                        if (Enum.IsDefined(typeof(EnumResources), messageNum))
                        {
                            string name = ((EnumResources)messageNum).ToString();
                            if (dict.ContainsKey(name))
                                dict[name] = dict[name] + " " + text;
                            else
                                dict[name] = text;
                        }
                    }
                }
                catch (Exception)
                {
                }
        }
        /*========================================Icons========================================*/

        public Dictionary<String, String> Icons
        {
            get => _icons ?? (_icons = new Dictionary<string, string>());
        }
        /// <summary>
        /// Maps IconName to Text; a later row with the same name overwrites an earlier one. A read
        /// error leaves whatever was loaded so far.
        /// </summary>
        void retrieveIcons()
        {
            try
            {
                foreach (var record in ExecuteQuery("select Text, IconName from Icons", typeof(string), typeof(string)))
                    Icons[(string)record[1]] = (string)record[0];
            }
            catch (Exception)
            {
            }

        }
        /*========================================Fonts========================================*/

        public Dictionary<string, FontStyle> FontsDictionary
        {
            get => _fontDictionary ?? (_fontDictionary = new Dictionary<string, FontStyle>());
            set => _fontDictionary = value;
        }
        /// <summary>
        /// Older files lack IsStrikethrough, so a literal 0 is selected in its place and every
        /// style reads as not struck through.
        /// </summary>
        void retrieveFonts()
        {
            try
            {
                //Backward Compatability
                bool hasNewColumn = BaseTable.TableHasColumnName("FontStyles", "IsStrikethrough");
                foreach (var fontStyle in ExecuteQuery(@"select FontStyles.FontStyle as FontStyleName, FontStyles.FontColor as FontColorIndex,
                                FontStyles.IsBold, FontStyles.IsItalic, FontStyles.BackGroundColor as BackGroundColorIndex, " +
                                (hasNewColumn ? "FontStyles.IsStrikethrough " : "0 ") + "from FontStyles",
                                typeof(string), typeof(int), typeof(bool), typeof(bool), typeof(int), typeof(bool)).Select(r =>
                               new FontStyle
                               {
                                   FontStyleName = (string)r[0],
                                   FontColorIndex = (int)r[1],
                                   IsBold = (bool)r[2],
                                   IsItalic = (bool)r[3],
                                   BackGroundColorIndex = (int)r[4],
                                   IsStrikethrough = (bool)r[5]
                               }))
                {
                    FontsDictionary[fontStyle.FontStyleName] = fontStyle;
                }
            }
            catch (Exception)
            {
                Logger.AddMessageToLog("Connection retrieveFonts exception occured");
            }
        }

        /// <summary>
        /// will return null if icon was not defined
        /// </summary>
        public string GetIconText(string iconName)
        {
            // A null name gives null. Otherwise the cache is checked first, then the database if
            // the connection is valid. A null result is not cached, so a missing icon is queried
            // again on each call.
            if (iconName == null)
                return null;
            if (Icons.ContainsKey(iconName))
                return Icons[iconName];
            string ret;
            if (!_isValid)
                return null;
            try
            {
                ret = ExecuteQuery("select Text from Icons where IconName = ?", iconName, typeof(string)).Select(r => (string)r[0]).FirstOrDefault();
            }
            catch (Exception e)
            {
                Logger.AddErrorToLog(e);
                ret = null;
            }
            if (ret != null)
                Icons[iconName] = ret;
            return ret;
        }
        /// <summary>
        /// Drops only the cached text, so the next GetIconText reads the database again.
        /// </summary>
        public void DeleteCachedIcon(string iconName)
        {
            if (iconName == null)
                return;
            if (Icons.ContainsKey(iconName))
                Icons.Remove(iconName);
        }


        /*========================================Changes========================================*/

        List<Change> _allErrorsIncludeClient;
        /// <summary>
        /// Lazy caches behind the All* properties; null means stale. ResetErrors clears the two
        /// error lists, and ResetPendingChanges clears the pending and processing ones.
        /// </summary>
        List<Change> _allPendingChangesIncludeClient;
        List<Change> _allErrors;
        List<Change> _allPending;
        List<Change> _allProcessing;
        List<Change> _allProcessingIncludeClient;
        /// <summary>
        /// True when there are pending changes or errors that are not client-only. A null
        /// connection gives false.
        /// </summary>
        public static bool HasAnyChange(Connection c)
        {
            return c?.ChangesPending()==true || c?.AllErrors?.Count() > 0;
        }

        /// <summary>
        /// An iterator: the file check and the query run only when the result is enumerated, and
        /// again on each enumeration. Client-only changes are filtered out unless includeClientOnly
        /// is true.
        /// </summary>
        public IEnumerable<Change> GetPendingChanges(Status stat, bool includeClientOnly = false)
        {
            string whereClientOnly = includeClientOnly ? string.Empty : "and IsClientOnly = 0";
            string query = $@"select rowid as RowId, TableName, PrimaryKey, ColumnName, Value, Status, Timestamp, FatherKey, HasFile, Deleted, OrigValue,Message, HideInLog, PageName from Change where Status = ? {whereClientOnly}";
            if (Database.DBExists(DBFileName))
            {
                foreach (var record in ExecuteQuery(query, (int)stat, typeof(int), typeof(string), typeof(string), typeof(string), typeof(string),
                    typeof(int), typeof(string), typeof(string),
                    typeof(bool), typeof(bool), typeof(string), typeof(string), typeof(bool), typeof(string)))
                {
                    var change = new Change(record);
                    yield return change;
                }
            }
        }
        /// <summary>
        /// Each list is read once and reused until the matching Reset method runs. ChangesPending,
        /// AssignStatus and the Find methods read through these lists.
        /// </summary>
        public List<Change> AllErrorsIncludeClient => _allErrorsIncludeClient ?? (_allErrorsIncludeClient = GetPendingChanges(Status.Error, true).ToList());
        public List<Change> AllPendingChangesIncludeClient => _allPendingChangesIncludeClient ?? (_allPendingChangesIncludeClient = GetPendingChanges(Status.Pending, true).ToList());
        public List<Change> AllErrors => _allErrors ?? (_allErrors = GetPendingChanges(Status.Error).ToList());
        public List<Change> AllPendingChanges => _allPending ?? (_allPending = GetPendingChanges(Status.Pending).ToList());
        public List<Change> AllProcessingChanges => _allProcessing ?? (_allProcessing = GetPendingChanges(Status.Processing).ToList());
        public List<Change> AllProcessingChangesIncludeClient => _allProcessingIncludeClient ?? (_allProcessingIncludeClient = GetPendingChanges(Status.Processing, true).ToList());

        public void ResetErrors()
        {
            _allErrors = null;
            _allErrorsIncludeClient = null;
        }

        /// <summary>
        /// this function goes over the current list of errors and retries each one.
        /// at the end of the sync, we will see which changes were not sent and display them in the change list
        /// </summary>
        public void RetryErrors(ref Record firstFailedRecord)
        {
            // Each retry is started without waiting, and ContinueWith attaches only an empty
            // continuation. The first record still in Error status is reported only if ChangeList
            // lists it among refreshFailedRecords; otherwise firstFailedRecord stays null.
            var l = new ChangeList();
            foreach (var rec in l.Items)
            {
                ChangeListViewModel.RetryChange(rec, true).ContinueWith(x=> { });
            }
            firstFailedRecord = null;
            var failedRec = l.Items.FirstOrDefault(r => r.RecordStatus == Status.Error);
            if (failedRec != null && failedRec is ChangeRecord cr && ChangeList.refreshFailedRecords.Contains(cr.Rec))
            {
                firstFailedRecord = failedRec;
            }
        }
        public void ResetPendingChanges()
        {
            _allPending = null;
            _allPendingChangesIncludeClient = null;

            _allProcessing = null;
            _allProcessingIncludeClient = null;
        }

        /// <summary>
        /// This function sets the record.temporarySortingStatus for all records in the list
        /// </summary>
        public void AssignStatus(List<ListRecord> recList)
        {
            // Later loops overwrite earlier entries, so the effective precedence is error over
            // processing over pending. Changes on a child table mark the parent row through
            // FatherKey. Example: an error on a child row with FatherKey "17" gives the listed
            // record whose PK is "17" the status Error.
            var foundRecs = new Dictionary<string, Status>();
            if (recList.Count == 0)
                return;
            var firstRec = recList[0];
            var tableName = firstRec.TableName;

            foreach (var ch in AllPendingChanges) //first look for pending changes
            {
                if (ch.TableName.Equals(tableName))
                    foundRecs[ch.PrimaryKey] = ch.PrimaryKey.StartsWith("\u2000New\u2001") ? Status.PendingCreation : Status.PendingUpdate;
                else if (BaseTable.GetFatherName(ch.TableName).Equals(tableName))
                    foundRecs[ch.FatherKey] = ch.PrimaryKey.StartsWith("\u2000New\u2001") ? Status.PendingCreation : Status.PendingUpdate;
            }

            foreach (var ch in AllProcessingChanges) //now look for processing changes
            {
                if (ch.TableName.Equals(tableName))
                    foundRecs[ch.PrimaryKey] = Status.Processing;
                else if (BaseTable.GetFatherName(ch.TableName).Equals(tableName))
                    foundRecs[ch.FatherKey] = Status.Processing;
            }

            foreach (var ch in AllErrors) //second - look for errors - override assigmnent in case there are both errors and pending
            {
                if (ch.TableName.Equals(tableName))
                    foundRecs[ch.PrimaryKey] = Status.Error;
                else if (BaseTable.GetFatherName(ch.TableName).Equals(tableName))
                    foundRecs[ch.FatherKey] = Status.Error;
            }

            // When no change matches, statuses are cleared only if the first record carries one;
            // otherwise the list is left as it is.
            if (foundRecs.Count > 0)
            {
                foreach (ListRecord rec in recList)
                {
                    Status stat;
                    if (foundRecs.TryGetValue(rec.PK.Value.ToString(), out stat))
                        rec.temporarySortingStatus = stat;
                    else
                        rec.temporarySortingStatus = Status.None;
                }
            }
            else if (firstRec.temporarySortingStatus != Status.None)
            {
                foreach (ListRecord rec in recList)
                {
                    rec.temporarySortingStatus = Status.None;
                }
            }
        }

        public Change FindError(string tablename, string pk = null, bool check_sons = false)
        {
            // The error and pending lookups include client-only changes, while the processing
            // lookup uses the list without them.
            return FindChange(AllErrorsIncludeClient?.ToList(), tablename, null, pk, check_sons);
        }
        public Change FindPendingChange(string tablename, string pk = null, bool check_sons = false)
        {
            return FindChange(AllPendingChangesIncludeClient?.ToList(), tablename, null, pk, check_sons);
        }
        public Change FindProcessingChange(string tablename, string pk = null, bool check_sons = false)
        {
            return FindChange(AllProcessingChanges?.ToList(), tablename, null, pk, check_sons);
        }
        /// <summary>
        /// An exact match on table, optional column and optional key comes first. Only when none is
        /// found and check_sons is true are child-table changes matched by FatherKey. A null or
        /// empty set returns null.
        /// </summary>
        public static Change FindChange(List<Change> changes_set, string tablename, string columnname, string pk, bool check_sons)
        {
            if (changes_set?.Count > 0)
            {
                var retVal = changes_set.FirstOrDefault(c => c.TableName.Equals(tablename) &&
                    (columnname == null || c.ColumnName.Equals(columnname)) &&
                        (pk == null || c.PrimaryKey.Equals(pk)));
                if (retVal != null)
                    return retVal;
                if (check_sons)
                {
                    retVal = changes_set.FirstOrDefault(c => BaseTable.GetFatherName(c.TableName).Equals(tablename) &&
                        (pk == null || c.FatherKey.Equals(pk)));
                }
                return retVal;
            }
            return null;
        }

        /// <summary>
        /// Errors are searched before pending changes, and the first hit is returned; processing
        /// changes are never searched. A combined stat such as Error | Pending searches both lists.
        /// </summary>
        public Change FindChange(string tablename, string columnname, string key, Status stat)
        {
            if (stat.HasFlag(Status.Error))
            {
                Change retChange = FindChange(AllErrorsIncludeClient?.ToList(), tablename, columnname, key, false);
                if (retChange != null)
                    return retChange;
            }
            if (stat.HasFlag(Status.Pending))
            {
                Change retChange = FindChange(AllPendingChangesIncludeClient?.ToList(), tablename, columnname, key, false);
                if (retChange != null)
                    return retChange;
            }

            return null;
        }

        /// <summary>
        /// An error while reading the change table is reported as no pending changes.
        /// </summary>
        public bool ChangesPending()
        {
            try
            {
                return AllPendingChanges?.Count > 0;
            }
            catch (Exception ) { return false; }
        }


        /// <summary>
        /// Thin wrappers over DB; each call opens the file lazily through the DB getter.
        /// </summary>
        public IEnumerable<List<object>> ExecuteQuery(string query, params object[] args)
        {
            return DB.ExecuteQuery(query, args);
        }

        public bool ExecuteNonQuery(string query, params object[] args)
        {
            return DB.ExecuteNonQuery(query, args);
        }

        // **************** Launching SQLCipher ***************************

        public int GetSchemaVersion()
        {
            bool retrievedValue = false;
            IEnumerable<List<object>> result = null;
            try
            {
                result = DB.ExecuteQuery("pragma user_version", typeof(int));
                retrievedValue = result != null && result.Count() > 0;
            }
            catch (Exception e)
            {
                Logger.AddErrorToLog(e);
            }
            if (!retrievedValue) // this might be because of an older version of SqlCipher.net, where the sqlite3 version was 3.8.8.1
            {// 1. CloseConnection
                try
                {
                    Logger.AddMessageToLog("Trying to upgrade sqlcipher");
                    DB.CloseConnection();
                    DB = null;

                    // Reopened here without the third OpenConnection argument that the DB getter
                    // passes.
                    _dbconn = DependencyService.Get<ISQLite>(DependencyFetchTarget.NewInstance);
                    _dbconn.OpenConnection(DBFileName, Password ?? string.Empty);
                    // 2. Run the special query - which will cause an upgrade
                    result = DB.ExecuteQuery("pragma cipher_migrate", typeof(int)).ToList();
                    int resCnt = result.Count();
                    // status starts at 1, so an empty migrate result counts as failure.
                    int status = 1;
                    if (resCnt > 0)
                    {
                        status = ((int)result.First()[0]);
                        Logger.AddMessageToLog($"sqlcipher upgraded - {resCnt}, {status}");
                    }
                    else
                        Logger.AddMessageToLog($"sqlcipher upgraded - no results");

                    DB.CloseConnection();
                    DB = null;

                    if (status != 0)
                        return -1;

                    // DB was just set to null, so this read goes through the getter and opens a
                    // fresh handle.
                    result = DB.ExecuteQuery("pragma user_version", typeof(int));
                    if (result.Count() == 0)
                    {
                        Logger.AddMessageToLog("pragma user_version failed");
                        return -1;
                    }

                    retrievedValue = true;
                }
                catch (Exception e)
                {
                    Logger.AddErrorToLog(e);
                }
            }

            if (retrievedValue)
            {
                int retVal = result.Select(v => (int)v[0]).First();
                Logger.AddMessageToLog($"pragma user_version succeeded - return value is {retVal}");

                //switch off slow securiy options
                DB.ExecuteNonQuery("PRAGMA cipher_memory_security = OFF");
                return retVal;

            }

            return -1;
        }
        /// <summary>
        /// Applies an upgrade step for every version threshold above old_version. Each step has its
        /// own try, so a step that fails, for example on a column that already exists, does not
        /// stop later ones. Example: old_version 16 runs the steps for 17, 18 and 19 and
        /// EnsureCreateInternalTables, then stamps SchemaVersion.
        /// </summary>
        public void SetSchemaVersion(int old_version)
        {
            Logger.AddMessageToLog($"Updating schema from {old_version} to {SchemaVersion}");

            // Workaround for users with old versions
            // The right way would have been to have a separate function for each step, to query the schema version and execute the alters
            try
            {
                if (old_version < 14)
                    Contact.CreateBackupTable(this);
            }
            catch (Exception )
            {
            }

            try
            {
                if (old_version < 15)
                    DB.ExecuteNonQuery("alter table \"TableColumn\" add column \"HideInTableMode\" integer");
            }
            catch (Exception )
            {
            }

            try
            {
                if (old_version < 16)
                    Templates.UpdateTableStructure(DB);
            }
            catch (Exception )
            {
            }

            try
            {
                if (old_version < 17)
                {
                    updateExecutionLogTable();
                }
            }
            catch (Exception) { }

            try
            {
                if (old_version < 18)
                {
                    UpdateChangeTableStructure(this);
                }
            }
            catch (Exception) { }

            try
            {
                if (old_version < 19)
                {
                    createExternalEditorTable();
                }
            }
            catch (Exception) { }

            try
            {   //  This must come last
                if (old_version < SchemaVersion)
                    EnsureCreateInternalTables();
            }
            catch (Exception )
            {
            }


            setSchemaVersionInDB();
        }
        void createExternalEditorTable()
        {
            ExecuteNonQuery("create table if not exists \"ExternalEditorFiles\"( \"PageName\" varchar , \"RecordId\" varchar, \"FileName\" varchar)");
            ExecuteNonQuery("create unique index if not exists \"ExternalEditorFiles_PageName_RecordId_Idx\" on \"ExternalEditorFiles\" (\"PageName\", \"RecordId\")");
            ExecuteNonQuery("create index if not exists \"ExternalEditorFiles_FileName_Idx\" on \"ExternalEditorFiles\" (\"FileName\")");
        }
        /// <summary>
        /// isUpdated adds the two client columns; EnsureCreateInternalTables always passes true.
        /// </summary>
        void createExecutionLogTable(bool isUpdated = false)
        {
            if (isUpdated)
                ExecuteNonQuery(@"create table if not exists ""ExecutionLog""(""StartTime"" varchar, ""ActionName"" varchar, ""TableName"" varchar, ""PrimaryKey"" varchar, ""InputValues"" varchar, ""EndTime"" varchar, ""Message"" varchar, ""ClientEndTime"" varchar, ""ClientErrorMessage"" varchar)");
            else
                ExecuteNonQuery(@"create table if not exists ""ExecutionLog""(""StartTime"" varchar, ""ActionName"" varchar, ""TableName"" varchar, ""PrimaryKey"" varchar, ""InputValues"" varchar, ""EndTime"" varchar, ""Message"" varchar)");

            ExecuteNonQuery("create index if not exists ExecutionLog_TimeIdx on ExecutionLog(StartTime)");
        }
        void updateExecutionLogTable()
        {
            DB.ExecuteNonQuery(@"alter table ""ExecutionLog"" add column ""ClientEndTime"" varchar");
            DB.ExecuteNonQuery(@"alter table ""ExecutionLog"" add column ""ClientErrorMessage"" varchar");
        }

        void addChangePageName()
        {
            DB.ExecuteNonQuery(@"alter table ""Change"" add column ""PageName"" varchar");
        }

        void addIsCreatedSeparately()
        {
            DB.ExecuteNonQuery(@"alter table ""Table"" add column ""IsCreatedSeparately"" integer");
        }

        /// <summary>
        /// Writes the constant inline; no caller value reaches this statement.
        /// </summary>
        void setSchemaVersionInDB()
        {
            DB.ExecuteNonQuery("pragma user_version = " + SchemaVersion);
        }
        public void RunInTransaction(System.Action a)
        {
            DB.RunInTransaction(a);
        }
        public void BeginTransaction()
        {
            DB.BeginTransaction();
        }
        public void EndTransaction()
        {
            DB.EndTransaction();
        }

        public IEnumerable<List<object>> ExecuteQuery(string query, IEnumerable<Models.DataModel.TableField> inArgs, IEnumerable<ColType> outTypes)
        {
            return DB.ExecuteQuery(query, inArgs, outTypes);
        }
        public String[] ParseQuery(string query, ref string error)
        {
            return DB.ParseQuery(query, ref error);
        }

        // *************** End Of Launching SQLCipher **********************


        /***************************** sql logging ************************/
        internal static void RecordActionEnd(int rowid, string message, bool addClientEndTime = false)
        {
            // rowid comes from RecordActionStart or RecordSyncStart; -1 from a failed start, or 0,
            // skips the update. Times come from the device clock when the file service exists and
            // from DateTime.Now otherwise, formatted to the second.
            if (rowid <= 0)
                return;

            if (IsActiveAndValid)
            {
                var df = DependencyService.Get<IFileManagement>();
                var currTime = (df != null) ? df.DeviceCurrentTime : DateTime.Now;
                var endTime = currTime.ToString("yyyy-MM-dd HH:mm:ss");
                if (addClientEndTime)
                    ActiveConnection.ExecuteNonQuery("update ExecutionLog set EndTime = ?, ClientEndTime = ?, Message = ? where rowid = ?", endTime, endTime, message ?? string.Empty, rowid);
                else
                    ActiveConnection.ExecuteNonQuery("update ExecutionLog set EndTime = ?, Message = ? where rowid = ?", endTime, message ?? string.Empty, rowid);
            }
            else
                Logger.AddMessageToLog($"RecordActionEndClient(int, string, bool): connection not active.  rowid: {rowid}, message: {message}, addClientEndTime: {addClientEndTime}");
        }
        /// <summary>
        /// Fills only the client-side columns. A non-null error also stores ClientErrorMessage.
        /// </summary>
        internal static void RecordActionEndClient(int rowid, string error = null)
        {
            if (rowid <= 0)
                return;

            if (IsActiveAndValid)
            {
                var df = DependencyService.Get<IFileManagement>();
                var currTime = (df != null) ? df.DeviceCurrentTime : DateTime.Now;
                var endTime = currTime.ToString("yyyy-MM-dd HH:mm:ss");
                if (error != null)
                    ActiveConnection.ExecuteNonQuery("update ExecutionLog set ClientEndTime = ?, ClientErrorMessage = ? where rowid = ?", endTime, error, rowid);
                else
                    ActiveConnection.ExecuteNonQuery("update ExecutionLog set ClientEndTime = ? where rowid = ?", endTime, rowid);
            }
            else
                Logger.AddMessageToLog($"RecordActionEndClient(int, string): connection not active.  rowid: {rowid}, error: {error}");
        }
        /// <summary>
        /// Inserts a Sync row, then looks up its rowid by the same start time and action name.
        /// Times have one-second resolution, so when several rows share a second, the first row the
        /// query returns is used.
        /// </summary>
        internal static int RecordSyncStart()
        {
            if (!IsActiveAndValid)
                return -1;

            var commandName = "Sync";
            var startTime = DependencyService.Get<IFileManagement>().DeviceCurrentTime.ToString("yyyy-MM-dd HH:mm:ss");
            ActiveConnection.ExecuteNonQuery("insert into ExecutionLog(StartTime,ActionName) values(?,?)", startTime, commandName);
            var ret = -1;
            var res = ActiveConnection.ExecuteQuery("select rowid from ExecutionLog where StartTime = ? and ActionName = ? ", startTime, commandName, typeof(int));
            if (res != null && res.Count() > 0)
                ret = (int)res.First()[0];

            return ret;
        }
        /// <summary>
        /// Returns the new ExecutionLog rowid. It returns -1 when request is null, when no valid
        /// connection is active, or when the row cannot be found again.
        /// </summary>
        internal static int RecordActionStart(ActionRequest request, string inputStr)
        {
            if (request == null || !IsActiveAndValid)
            {
                Logger.AddMessageToLog($"RecordActionStart(ActionRequest, string): error.  request is null: {request == null}, connection is active: {IsActiveAndValid}, inputStr: {inputStr}");
                return -1;
            }
            var startTime = DependencyService.Get<IFileManagement>().DeviceCurrentTime.ToString("yyyy-MM-dd HH:mm:ss");
            ActiveConnection.ExecuteNonQuery("insert into ExecutionLog(StartTime,ActionName,TableName,PrimaryKey, InputValues) values(?,?,?,?,?)", startTime, request.ActionName, request.TableName, request.PrimaryKey, inputStr);
            var ret = -1;
            var res = ActiveConnection.ExecuteQuery("select rowid from ExecutionLog where StartTime = ? and ActionName = ? and TableName = ? and PrimaryKey = ?",
                startTime, request.ActionName, request.TableName, request.PrimaryKey, typeof(int));
            if (res != null && res.Count() > 0)
                ret = (int)res.First()[0];

            return ret;
        }
        internal static int RecordActionStart(string actionName, string inputStr)
        {
            if (string.IsNullOrEmpty(actionName) || !IsActiveAndValid)
            {
                Logger.AddMessageToLog($"RecordActionStart(string, string): error.  actionName: {actionName}, connection is active: {IsActiveAndValid}, inputStr: {inputStr}");
                return -1;
            }
            var startTime = DependencyService.Get<IFileManagement>().DeviceCurrentTime.ToString("yyyy-MM-dd HH:mm:ss");
            ActiveConnection.ExecuteNonQuery(@"insert into ExecutionLog(StartTime,ActionName, InputValues) values(?,?,?)", startTime, actionName, inputStr);
            var ret = -1;
            var res = ActiveConnection.ExecuteQuery("select rowid from ExecutionLog where StartTime = ? and ActionName = ?", startTime, actionName, typeof(int));
            if (res != null && res.Count() > 0)
                ret = (int)res.First()[0];

            return ret;
        }

        /// <summary>
        /// Creates the internal tables and indexes when missing, so it can run on new and existing
        /// files alike. The older Change index is dropped in favour of one that also covers
        /// IsClientOnly. It finishes by stamping SchemaVersion.
        /// </summary>
        internal void EnsureCreateInternalTables()
        {
            ExecuteNonQuery(@"create table if not exists ""TableColumn""( ""TableName"" varchar , ""Name"" varchar , ""Type"" integer ,
                ""IsPK"" integer , ""IsFK"" integer , ""IsUrl"" integer , ""IsFileDesc"" integer, ""IsDeletionMarker"" integer, ""IsId"" integer, 
                ""IncludeAlways"" integer, ""IsLongitude"" integer, ""IsLatitude"" integer, ""Decimal"" integer, ""HideInTableMode"" integer)");
            ExecuteNonQuery(@"create unique index if not exists ""TableColumn_TableName_Name"" on ""TableColumn""(""TableName"", ""Name"")");

            ExecuteNonQuery(@"create table if not exists ""Change""( ""TableName"" varchar , ""PrimaryKey"" varchar , ""FatherKey"" varchar ,
                ""OrigValue"" varchar , ""Value"" varchar , ""ColumnName"" varchar , ""Status"" integer , ""Timestamp"" varchar ,
                ""Message"" varchar , ""HasFile"" integer , ""Deleted"" integer, ""HideInLog"" integer, ""PageName"" varchar, ""IsClientOnly"" integer, ""RowId"" integer primary key autoincrement )");

            ExecuteNonQuery("create index if not exists Change_Status_TableName_PrimaryKey_ColumnName on Change(Status, TableName, PrimaryKey, ColumnName)");
            ExecuteNonQuery("create index if not exists Change_TableName_ColumnName_PrimaryKey on Change(TableName, ColumnName, PrimaryKey, Status)");
            ExecuteNonQuery("drop index if exists Change_TableName_PrimaryKey_Status");
            ExecuteNonQuery("create index if not exists Change_TableName_PrimaryKey_Status_IsClientOnly on Change(TableName, PrimaryKey, Status, IsClientOnly)");
            ExecuteNonQuery("create index if not exists Change_Timestamp on Change(Timestamp)");
            ExecuteNonQuery("create index if not exists Change_IsClientOnly_Status on Change(IsClientOnly, Status)");


            ExecuteNonQuery(@"create table if not exists ""Table""(""Name"" varchar primary key not null ,""FatherName"" varchar, ""IsCreatedSeparately"" integer )");
            ExecuteNonQuery(@"create  index if not exists ""Table_FatherName"" on ""Table""(""FatherName"")");

            ExecuteNonQuery(@"create table if not exists ""CatalogAutoSave""( ""TableName"" varchar , ""PrimaryKey"" varchar , ""FatherKey"" varchar ,
                ""OrigValue"" varchar , ""Value"" varchar , ""ColumnName"" varchar , ""Status"" integer , ""Timestamp"" varchar ,
                ""Message"" varchar , ""HasFile"" integer , ""Deleted"" integer, ""HideInLog"" integer, ""PageName"" varchar, 
                ""IsClientOnly"" integer, ""RowId"" integer primary key autoincrement, ""CommandName"" varchar)");

            NewRecordsList.CreateNewRecordsTable(this);
            InterestedInNewRecords.CreateTable(this);
            Templates.CreateTemplatesTable(this);
            createExecutionLogTable(true);
            Contact.CreateBackupTable(this);
            createExternalEditorTable();

            setSchemaVersionInDB();

        }

        /// <summary>
        /// Adds IsClientOnly to Change. On a file that already has the column the alter throws, and
        /// SetSchemaVersion catches that.
        /// </summary>
        internal static void UpdateChangeTableStructure(Connection connection)
        {
            if (connection != null)
                connection.ExecuteNonQuery(@"alter table ""Change"" add column ""IsClientOnly"" integer");
        }

        // here to resolve compatibility issues with WWP
        public bool IsPrimary { get => false; set => _=value; }

        /// <summary>
        /// Connect flow for a menu pick: warn about pending changes on the current connection, ask
        /// for the password, check local validity, then try App.Connect and fall back to a full
        /// Validate. On success it rechecks permissions once, syncs only if the local file was
        /// already valid, restarts contact sync and caches design mode. Returns false when the app
        /// has no instance.
        /// </summary>
        public async Task<bool> Connect()
        {
            if (App.INSTANCE != null)
            {
                // Applies only when switching to a connection with another Name while the active
                // one is valid and has pending changes or errors. Declining the warning cancels
                // the connect.
                if (Connection.IsActiveAndValid && !this.Name.Equals(Connection.ActiveConnection?.Name) && Connection.HasAnyChange(Connection.ActiveConnection))
                {
                    if (! await App.INSTANCE.ShowWarningAndWait("exist_pending_changes_warning"))
                        return false;
                }
                // we check password BEFORE actually calling IsValid as it overwrite current connection 
                if (! await GetPassword())
                    return false;

                bool retVal = IsValid || UpdateValidation(false);
                // Captured before App.Connect or Validate can change _isValid; it gates the
                // sync-on-connect below.
                bool newIsValidState = _isValid;

                // If local validation failed, or App.Connect rejects, the server Validate decides
                // the result.
                if (retVal && await App.Connect(this))
                    retVal = true;
                else 
                    retVal = await Validate();
                
                // initialization priority {HamburgerColor, PermissionsCheck, oldDebugMode, SyncOnConnection, DesignMode}
                InitHamburgerTint();
                // The flag is cleared before checking, so permissions are rechecked only once per
                // request.
                if (retVal && App.INSTANCE.CheckPermissionsAfterConnect)
                {
                    App.INSTANCE.CheckPermissionsAfterConnect = false;
                    PermissionsCheck.Reset();//reset the state so all permission will be checked again on this connection
                    PermissionsCheck.CheckPermissionAtStart(false);
                }
                App.UpdateDebugState(false);

                if (newIsValidState && retVal && SyncSettings.SyncOnConnection)
                {
                    await Sync.Synchronize(false, false);
                }

                // Contact sync starts on a background task and is not awaited, so Connect returns
                // without waiting for it.
                if (IsValid && SyncSettings.SyncContactState)
                {
                    Task.Run(() => Contact.ContinueSyncIfStoped());
                }

                // recover screen state from previous session independently of the ConfigureScreenStateFromPreviousSession setting
                var _ = DisplaySettings.DeviceScreenState;
                DisplaySettings.ResetScreenState();

                // cached the value
                if (retVal)
                    UpdateDesignMode();
                
                return retVal;
            }
            return false;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        Dictionary<string, string> _icons;
        Dictionary<String, Dictionary<String, String>> _appTranslations;
        Dictionary<string, FontStyle> _fontDictionary;

        /// <summary>
        /// Created once. Xamarin's Command&lt;Connection&gt; receives this instance through
        /// MenuItemCommandParameter and runs Connect on it. The empty setters make these interface
        /// properties read-only in effect.
        /// </summary>
        public ICommand MenuItemCommand { get => _connectCommand ?? (_connectCommand = new Xamarin.Forms.Command<Connection>(async (c) => await c.Connect())); set { } }
        ICommand _connectCommand;
        public string MenuItemIcon { get => string.Empty; set { } }
        public string MenuItemTitle { get => Name; set { } }
        public object MenuItemCommandParameter { get => this; set { } }

        public bool AddSeparatorAfter { get => false; set { } }
        public bool HidePrimary { get; set; }
        public bool IsExpandable { get; set;  }

        int? _maxChanges;
        /// <summary>
        /// Read once from StartCommands and cached, including the -1 returned when the connection
        /// is not valid or the column is missing. ResetMaxChanges, called from RefreshCache, forces
        /// a new read.
        /// </summary>
        public int MaxChanges
        {
            get
            {
                if (_maxChanges == null)
                    _maxChanges = getMaxChanges(isWarning:false);
                return _maxChanges.Value;
            }
        }
        int? _warningChanges;
        public int WarningChanges
        {
            get
            {
                if (_warningChanges == null)
                    _warningChanges = getMaxChanges(isWarning:true);
                return _warningChanges.Value;
            }
        }
        /// <summary>
        /// The result is also -1 when the first value is not an int, such as NULL.
        /// </summary>
        int? getMaxChanges(bool isWarning)
        {
            var maxChangesCol = isWarning ? maxChangesWarningColumnName : maxChangesColumnName;
            var retVal = -1;
            if (_isValid && BaseTable.StartCommandHasColumnName(maxChangesCol))
                if (ExecuteQuery($"select {maxChangesCol} from StartCommands", typeof(int))?.FirstOrDefault()?.FirstOrDefault() is int maxChangesVal)
                    retVal = maxChangesVal;

            return retVal;
        }

        internal void ResetMaxChanges()
        {
            _maxChanges = _warningChanges = null;
        }

        public bool ValidForDebugModeOnly { get => false; set { } }
        public string ReasonForNotDisplaying { get => string.Empty; set { } }
        public bool IsDesignerMode { get; private set; }

        /// <summary>
        /// Updates only for an active, valid connection; otherwise the previous IsDesignerMode
        /// stays.
        /// </summary>
        internal void UpdateDesignMode()
        {
            if (!IsActiveAndValid)
                return;

            var isDesingMode = Sync.isDeveloperApp();
            
            IsDesignerMode = isDesingMode;
        }
    }
}
