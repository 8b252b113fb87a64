/*
 * Provides a network-diagnostics menu and the connection-error helpers used elsewhere in the app.
 * The menu commands can run a download speed test, open the server's test page in a browser,
 * validate the server, clear the OAuth token, or request a server time sync. The public static
 * helpers recognise SSL failures, compare the device clock against an NTP server, and build the
 * warning popup and buttons shown on network errors. Most of these paths act on the given
 * Connection and fall back to Connection.ActiveConnection when it is null. Results reach the user
 * through App.INSTANCE dialogs and are also written to Logger.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using System.Net.Sockets;
using System.Net;
using PriraLix.MobileErp.Models;

namespace PriraLix.MobileErp
{
	/// <summary>
	/// Network check
	/// </summary>
	public class CheckNetworkSettings : Settings
	{
		public const string CheckNetworkTitle = "network_check_menu";
		/// <summary>
		/// Holds the connection the menu was opened for; null means the active connection is used.
		/// </summary>
		private Connection alternativeConnection = null;

		private const string sslErrorAndroid = "chain validation failed";
		private const string sslExpiring = "certificate expir";
		private const string sslUWPRevoked = "certificate has been revoked";
		private const string httpsTimeError = "Chain validation failed";
		private const string ntpServer = "pool.ntp.org";
		/// <summary>
		/// Minimum server version at which the custom network-error popup with the verify button is
		/// used instead of a plain SSL message.
		/// </summary>
		private const string newNetworkErrorServerVersion = "3.3.0.0";

		/// <summary>
		/// Network check
		/// </summary>
		/// <param name="c">Input Param</param>
		public CheckNetworkSettings(Connection c = null) : base(null)
        {
			Title = Translate.getTranslation(CheckNetworkTitle);
			alternativeConnection = c;
			// The command list is built once here from the connection given to the constructor, so
			// it is not rebuilt if that connection changes later.
			Commands = createCommands(c);
			IsMainMenu = false;
		}

		private static List<CommandLink> createCommands(Connection c = null)
		{
			// The speed test, test page and server check are always offered; the remaining
			// commands depend on the connection.
			var list = new List<CommandLink>
			{
				createCommand("CheckNetwork", "network_check", "connectionIcon", async () => await NetworkCheckAsync(false, c)),
				createCommand("CheckServer", "server_check", "webService", async () => await NetworkCheckAsync(true, c)),
				createCommand("DownloadTime", "download_time", "clockIcon", async () => await DownloadTimeAsync())
			};
			if (c?.OauthInfo != null)
			{
				// The token-removal command appears only when the connection carries OAuth info.
				list.Add(createCommand("RefreshToken", "remove_authorization_token", "cancel_mark", () =>
				{
					c.removeOauthTokens();
				}));
			}
			if (Connection.IsActiveAndValid)
			{
				// Time sync is offered only for the active connection, matched by reference or by
				// name. When c is null and an active connection exists, neither test matches, so
				// the two sync-time commands are not added.
				if (ReferenceEquals(c, Connection.ActiveConnection)
					|| (c != null && (c.Name?.Equals(Connection.ActiveConnection?.Name) ?? false)))
				{
					list.Add(createCommand("SyncTime", "sync_time", "syncTimeIcon", async () => await syncTimeAsync(false, c)));
					list.Add(createCommand("SyncTimeMail", "sync_time_mail", "syncTimeIcon", async () => await syncTimeAsync(true, c)));
				}
			}
			return list;
		}

		public static async Task ShowMenuForConnection(Connection c)
		{
			if (c == null)
			{
				return;
			}
			// The popup is titled with the connection's name and uses the same command set as the
			// settings page.
			var menu = new PopupMenuModel(createCommands(c), c.Name);
			if (menu != null)
            {
                await menu.Present();
            }
		}

		private static async Task DownloadTimeAsync()
		{
			// When called on the UI thread, the download and timing run on the thread pool so the
			// UI is not blocked while the file downloads.
			if (App.IsMainThread)
			{
				await Task.Run(async () => await _downloadTimeAsync());
			}
			else
			{
				await _downloadTimeAsync();
            }
		}

		private static async Task _downloadTimeAsync()
		{
			try
			{
				// A true result means the not-connected error was already reported, so the test
				// stops here.
				if (await WebServiceClient.ErrorIfNotConnected(true))
				{
					return;
				}
				if (App.INSTANCE == null)
				{
					return;
				}
				// The stopwatch wraps only the download call, so the elapsed time excludes the
				// file-size lookup and the delete.
				var watch = System.Diagnostics.Stopwatch.StartNew();
				var fileName = await App.INSTANCE.downloadFile(Translate.getTranslation("download_time")
					, WsUrlConstants.DownloadTimeUrl, null);
				watch.Stop();
				var fileManager = Xamarin.Forms.DependencyService.Get<IFileManagement>();
				if (fileManager == null)
				{
					return;
				}
				long fileSize = fileManager.GetFileSize(fileName);
				// A missing or empty file ends the test silently, with no message shown.
				if (fileSize <= 0)
				{
					return;
				}
				// The downloaded file is deleted once it has been measured; only its size is kept.
				fileManager.DeleteFile(fileName);
				var ts = watch.Elapsed;

				// Format and display the TimeSpan value. //2019.2
				double elapsedSec = (ts.Minutes * 60) + ts.Seconds + (ts.Milliseconds / 1000.0);
				//Mbit/s = bit/ms ÷ 1 000 = kbit/s ÷ 1 000⁠ 2019.2
				double mbitPerSec = (((8.0 * fileSize) / elapsedSec) + 0.5) / 1000.0 / 1000.0;
				// Thresholds: below 0.1 Mb/s is red and "slow", below 1 is orange and "fair",
				// anything else is green and "good". Example: 2,500,000 bytes in 4 s gives
				// 20,000,000 bits / 4 = 5,000,000 bit/s, plus 0.5, divided by 1,000,000, which is
				// about 5.0 and displays as "5 Mb/sec" in green.
				var backgroundColor = mbitPerSec < 0.1 ? Xamarin.Forms.Color.Red : mbitPerSec < 1 ? Xamarin.Forms.Color.DarkOrange : Xamarin.Forms.Color.DarkGreen;
				var message = mbitPerSec < 0.1 ? "❌ " + Translate.getTranslation("download_slow") : mbitPerSec < 1 ? "⚠ " + Translate.getTranslation("download_fair") : "✓ " + Translate.getTranslation("download_good");
				string networkSpeed = message
					+ "\n" + Translate.getTranslation("download_total")
					+ "\n" + mbitPerSec.ToString("0.##")
					+ " Mb/sec";
				Logger.AddMessageToLog(networkSpeed, false, false, false); //2019.2
				await App.INSTANCE.ShowErrorAndWait(networkSpeed, title: "message_title", color: backgroundColor);
			}
			catch (Exception ex)
			{
				// Without an App instance there is no UI to show the failure, so it is only
				// logged.
				if (App.INSTANCE != null)
				{
					await App.INSTANCE.ShowErrorAndWait("Encountered an error: " + ex.Message);
				}
				else
				{
					Logger.AddErrorToLog(ex);
				}
			}
		}
		
		/// <summary>
		/// validate = false opens the server's test page in the system browser; validate = true
		/// runs the server validation call instead.
		/// </summary>
		private static async Task NetworkCheckAsync(bool validate, Connection c){
			if(await WebServiceClient.ErrorIfNotConnected()){
				return;
			}
			string url = networkCheckURL(c);
			Uri uri;
			// A null URL means no usable connection URL was found.
			if(url == null || !Uri.TryCreate(url, UriKind.Absolute, out uri))
			{
				Logger.AddMessageToLog(url == null ? "networkCheckURL returned null" : "Uri creation not succeed");
				if (App.INSTANCE != null)
				{
					await App.INSTANCE.ShowErrorAndWait("URL is not valid. Try again later.");
				}
				return;
			}
			if(!validate){
				string token = string.Empty;
				if (c != null)
				{
					// The token is forwarded to OpenUri with the page URL; without a connection it
					// stays empty.
					token = await c.OauthToken();
				}
				Xamarin.Forms.DependencyService.Get<ISystemMethods>().OpenUri(uri.AbsoluteUri, token);
				return;
			}

			await networkValidate(c);
		}
        
		private static async Task networkValidate(Connection con){
            // Falls back to the active connection when none was passed in.
            Connection c = con ?? Connection.ActiveConnection;
            if (c == null)
            {
				Logger.AddMessageToLog("Connection validation - could not find connection");
				if (App.INSTANCE != null)
				{
					await App.INSTANCE.ShowErrorAndWait("Could not find a connection. Please reload the connection list", true, "message_title");
				}
				return;
			}
			ErpConnectionHandler retVal = null;
			string errorMsg = string.Empty;
			// For a URL ending in "/customer/PriraLixService.svc", the second-to-last path
			// segment, "customer", is taken as the customer code. A URL with two or fewer segments
			// is used as it stands.
			string[] arr = c.URL.Split('/');
			int arrLength = arr.Length;
			string customerCode = c.URL;
			if (arrLength > 2)
			{
				customerCode = arr[arrLength - 2];
			}

			// The loading popup stays up while Validate runs. On success it is hidden just after
			// the timing is taken.
			PopupMenu.ShowLoading(Translate.getTranslation("server_check") + "...", false, true);
			var startTime = DateTime.Now;
			try // 2019.2 Added try catch
			{
				retVal = await WebServiceClient.INSTANCE.Validate(c);
			}
			catch(Exception ex)
			{
				Logger.AddErrorToLog(ex);
				if (App.INSTANCE != null)
				{
					await App.INSTANCE.ShowErrorAndWait("Failed to validate connection for " + customerCode + " - " + ex.Message);
				}
				// ShowErrorAndWait hides the loading popup shown above before it shows the error.
				return;
			}

			// The elapsed wall-clock time is formatted to three decimals, for example "1.234", and
			// shown in the result message.
			string runningTime = string.Format("{0:N3}", (DateTime.Now - startTime).TotalSeconds);
			PopupMenu.HideLoading();

			if (retVal == null)
            {
				await App.INSTANCE.ShowErrorAndWait("Failed to validate connection for " + customerCode);
				return;
			}
			// On success, ErrorMsg is a semicolon-separated string. When it has at least six
			// fields and fields 4 and 5 are integers, they are added as process counts. Example:
			// "a;b;c;d;3;8" appends the processes line with 3 and 8.
			if (retVal.RetVal)
			{
				errorMsg = string.Format(Translate.getTranslation("server_check_ok")
					, customerCode, runningTime);
				var splt = retVal.ErrorMsg.Split(';');
				if(splt.Length > 5 && int.TryParse(splt[4], out var start) 
					&& int.TryParse(splt[5], out var all))
				{ 
					errorMsg += "\n" + string.Format(Translate.getTranslation("server_check_processes"), start, all);
				}
			}
			else
			{
				errorMsg = string.Format(Translate.getTranslation("server_check_notOk")
					, customerCode, retVal.ErrorMsg);
            }

			// A successful check is shown as an OkCancel dialog; a failed one is shown as a
			// warning.
			await App.INSTANCE.ShowErrorAndWaitWithType(errorMsg, retVal.RetVal ? ErrorType.OkCancel : ErrorType.Warning);
			return;
		}

		/// <summary>
		/// Builds the browser test-page URL from the connection's service URL. Returns null when no
		/// URL is available or when it is blank after trimming.
		/// </summary>
		private static string networkCheckURL(Connection c)
		{
			string uri = string.Empty;
			if (c != null)
			{
				uri = c.URL;
			}
			else if (Connection.HasActiveConnection)
			{
				uri = Connection.ActiveConnection.URL;
			}
			if (uri != null)
			{
				uri = uri.Trim();
			}

			if (string.IsNullOrEmpty(uri))
			{
				return null;
			}
			// The current Unix time in seconds, fractional part included, is put in the query
			// string, so each generated URL differs.
			double now = (DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0)).TotalSeconds;
			// Only the "PriraLixService.svc" part is replaced. A URL without that text is returned
			// trimmed but otherwise unchanged.
			return uri?.Replace("PriraLixService.svc", "testcomm.html?v=" + now.ToString() + "&lang=" + Translate.LocaleShort);
        }

		private static async Task syncTimeAsync(bool byemail, Connection c)
		{
			if (await WebServiceClient.ErrorIfNotConnected())
			{
				return;
			}
			Connection con = c ?? Connection.ActiveConnection;
			// The request object is disposed when the method returns, including on the early
			// returns.
			using (SyncData sd = new SyncData(con?.Params, null))
			{
				string email = string.Empty;
				SyncData retVal;
				if (byemail)
				{
					// ask for the email
					Action act = new Action("SyncReportMail");
					// A present action asks the user for an address; an empty answer cancels the
					// sync. When the action is missing, an error is shown but the sync still goes
					// ahead with an empty address.
					if (act != null && !act.NonExistingAction)
					{
						object obj = await act.Present();
						email = (string)obj;
						if (string.IsNullOrEmpty(email))
						{
							return;
						}
						await App.INSTANCE.NavigateBack();
					}
					else
					{
						await App.INSTANCE.ShowErrorAndWait("Action SyncReportMail does not exist", true, "message_title");
					}
				}
				sd.ActionRequest = new ActionRequest ()
				{
					ActionName = "_SyncTime"
				};
				sd.ServerMessage = new ServerMessage()
				{
					Message = email
				};
				// The server call is bracketed by RecordActionStart/RecordActionEnd using the
				// returned row id, and the server message is stored as the result.
				int rowid = Connection.RecordActionStart(sd.ActionRequest.ActionName
					, $"syncTimeAsync, byemail: {byemail}, connection: {c.Name}");
				PopupMenu.ShowLoading(Translate.getTranslation("sync_time") + "...", false, true);
				retVal = await WebServiceClient.INSTANCE?.Post<SyncData>("sync", sd, true, con: con);
				Connection.RecordActionEnd(rowid, retVal?.ServerMessage?.Message, true);

				PopupMenu.HideLoading();
				if (!string.IsNullOrEmpty(retVal?.ServerMessage?.Message))
				{
					// The response is read according to the mode. Without email, ReturnValue 1
					// means Message is a URL, which is resolved to a full server URI if it names a
					// server file and then opened in a web view. With email, ReturnValue 0 shows
					// Message as text. Other combinations show nothing.
					if (!byemail && retVal.ServerMessage.ReturnValue == 1)
					{
						string url = retVal.ServerMessage.Message.Trim();
						if (WebServiceClient.IsServerFile(url))
						{
							url = await WebServiceClient.buildServerUriAsync(url);
						}
						await App.INSTANCE.NavigateTo<WebLinkViewModel>(new WebModelArguments(url, Translate.getTranslation("sync_time"), null, url));
					}
					else if (byemail && retVal.ServerMessage.ReturnValue == 0)
					{
						await App.INSTANCE.ShowErrorAndWait(retVal.ServerMessage.Message, true, "message_title");
					}
				}
				else { 
					Logger.AddMessageToLog("syncTimeAsync error: Server message is empty" + (con == null ? ", connection is null" : string.Empty));
					await App.INSTANCE.ShowErrorAndWait(Translate.getTranslation("syntime_network_error"), true, "message_title");
				}
			}
		}
		/// <summary>
		/// Walks the exception and each inner exception. It returns true when any lowercased
		/// message contains the platform's marker: the chain-validation text on Android, the
		/// revoked text on UWP, and the expiry text on other platforms.
		/// </summary>
		public static bool IsSSLExpire(Exception ex)
		{
			if (ex == null)
			{
				return false;
			}
			Exception current = ex;
			while(current != null)
			{
				var exMessage = Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.Android ? sslErrorAndroid : (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.UWP ? sslUWPRevoked : sslExpiring); 
				if (current.Message?.ToLower()?.Contains(exMessage) ?? false)
				{
					return true;
				}
				current = current.InnerException;
			}
			return false;
		}
		/// <summary>
		/// Runs the clock check before anything else, so a large clock difference is reported ahead
		/// of the SSL message. The error popup with the verify button is used only for an active
		/// connection whose server meets the version threshold.
		/// </summary>
		public static async Task ShowSSLError(Exception ex)
		{
			await ShowTimeErrorMessage();
			Logger.AddErrorToLog(ex);
			Connection c = Connection.HasActiveConnection ? Connection.ActiveConnection : null;
			if (c != null && Connection.ServerVersionIsOrGreaterThan(newNetworkErrorServerVersion, c))
			{
				await showCustomConnectionError(Translate.getTranslation("suppose_ssl_error"), c, ex.Message);
			}
			else if (App.INSTANCE != null)
			{
				await App.INSTANCE.ShowErrorAndWait(Translate.getTranslation("ssl_error"), true, "message_title");
			}
			else
			{
				Logger.AddMessageToLog(Translate.getTranslation("ssl_error"));
			}
		}

		public static void ShowConnectionError(string uri, bool isDelayed, string logMsg = null, string errorToShare = null)
		{
			// Errors for this one fixed check-version address are ignored entirely.
			if (uri?.Contains("https://portal.example/portal/PortalService.svc/checkversion") ?? false)
			{
				return;
			}
			// All UI work is marshalled to the main thread, so this method can be called from any
			// thread and returns without waiting.
			Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
			{
				if (isDelayed)
				{
					// iOS generates a message before interaal error - is that loading it is 404 and we
					// don't want to display it.
					await Task.Delay(500 * (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS ? 2 : 1));
				}
				// The connection is looked up by the failing URI when one is given, and otherwise
				// taken from the active connection.
				Connection c = !string.IsNullOrEmpty(uri) ? Database.GetConnectionByUrl(uri) : (Connection.HasActiveConnection ? Connection.ActiveConnection : null);
				if (!string.IsNullOrEmpty(logMsg))
				{
					if (!string.IsNullOrEmpty(c?.URL))
					{
						logMsg += "\n" + c?.URL;
					}
					Logger.AddMessageToLog(logMsg);
				}
				await showCustomConnectionError(GeneralNetworkErrorMessage, c, errorToShare);
				// After the warning is dismissed on the login screen, the user is also offered a
				// crash report.
				if (App.INSTANCE?.CurrentViewModel is LoginViewModel)
                {
					await App.INSTANCE.ShowCrashReportAndWait(Translate.getTranslation("send_bug_report_label"), Translate.getTranslation("crash_report_label"));
                }
			});
		}

		private static async Task showCustomConnectionError(string errorMsg, Connection c = null, string errorToShare = null)
		{
			if (App.INSTANCE == null)
			{
				return;
			}
			// The verify/dismiss buttons need a connection to check, so without one the popup
			// falls back to a plain OK button.
			OkCancelBarCustomInfo okCancel = c != null ? StandartNetworkErrorButtons(c) : null;
			await App.INSTANCE.ShowWarningAndWait(errorMsg, "warning_title", true, c != null ? OkCancelMode.CustomMode : OkCancelMode.Ok, okCancel, false, true, errorToShare);
		}
		
		/// <summary>
		/// The bar has five button slots. Only the first (dismiss, which navigates back) and the
		/// fifth (verify, which opens this settings page for c) are visible and have commands. The
		/// middle three are hidden and have null commands.
		/// </summary>
		public static OkCancelBarCustomInfo StandartNetworkErrorButtons(Connection c = null)
		{
			OkCancelBarCustomInfo okCancel = new OkCancelBarCustomInfo();
			string verify = Translate.getTranslation("verify");
			okCancel.SetButtonsNames(Translate.getTranslation("dismiss"), "up_arrow", "plus", "down_arrow", verify);
			okCancel.SetButtonsIcons("cancel_mark", "up_arrow", "plus", "down_arrow", "ok_mark");
			okCancel.SetButtonsColors(Theme.CancelButtonColor, null, null, null, Theme.OkButtonColor);
			okCancel.SetVisibleButtons(true, false, false, false, true);
			System.Windows.Input.ICommand cmnShowMenuInvoker = new Xamarin.Forms.Command(async () =>
			{
				await new CheckNetworkSettings(c).Present();
			});

			okCancel.SetButtonsCommands(new Xamarin.Forms.Command(async () => await App.INSTANCE.NavigateBack()), null, null, null, cmnShowMenuInvoker);
			return okCancel;
		}
		/// <summary>
		/// When isNewError is true, the generic network-error text is returned. Otherwise the given
		/// message is returned, or "server not reachable" formatted with the URL when the message
		/// is empty or holds only a URL.
		/// </summary>
		private static string defaultConnectionError(bool isNewError, string url = null, string message = null)
		{
			string defEx = url ?? string.Empty;

			var defStr = emptyContent(message) ? string.Format(Translate.getTranslation("server_not_reachable"), defEx) : message;
			if (!isNewError)
			{
				return defStr;
			}
			return GeneralNetworkErrorMessage;
		}
		public static string GeneralNetworkErrorMessage => Translate.getTranslation("network_error");
		/// <summary>
		/// Returns true for null or empty text, and for text made up of nothing but a URL and
		/// whitespace. Text with no URL in it counts as content.
		/// </summary>
		private static bool emptyContent(string message)
			{
			if (string.IsNullOrEmpty(message))
			{
				return true;
			}
			string uri = PopupDialogModel.GetUrlFromMessage(message);
			if (!string.IsNullOrEmpty(uri))
			{
				return string.IsNullOrEmpty(message.Replace(uri, string.Empty)?.Trim());
			}
			return false;
			}

		public static bool CheckIsTimeError(string uri, string msg)
        {
			// True only when the URI is non-null, does not end with "/checkversion", and the
			// message equals the chain-validation text exactly, case included. A null URI yields
			// false because null == false is false.
			return uri?.EndsWith("/checkversion") == false && httpsTimeError.Equals(msg);
        }


		public static async Task<bool> ShowTimeErrorMessage()
        {
			// A difference of more than 120 minutes in either direction counts as a wrong device
			// clock. If the NTP query fails, getNetworkTime returns the device time, the
			// difference is about zero, and no message is shown.
			if(Math.Abs((getNetworkTime() - DateTime.UtcNow).TotalMinutes) > 120)
            {
				await App.INSTANCE.ShowErrorAndWait(Translate.getTranslation("device_time_doesnt_match_network_time"));
				return true;
            }
			return false;
        }

		/// <summary>
		/// Gets the current UTC time from an NTP server.
		/// </summary>
		private static DateTime getNetworkTime()
		{
			try
			{
				// NTP message size is 48 bytes (RFC 2030)
				var ntpData = new byte[48];

				//Setting the Leap Indicator, Version Number and Mode values
				ntpData[0] = 0x1B; //LI = 0 (no warning), VN = 3 (IPv4 only), Mode = 3 (Client Mode)

				// Blocking DNS lookup; only the first returned address is used, over an IPv4
				// socket.
				var addresses = Dns.GetHostEntry(ntpServer).AddressList;

				//The UDP port number assigned to NTP is 123
				var ipEndPoint = new IPEndPoint(addresses[0], 123);
				//NTP uses UDP

				var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
				//Stops code hang if NTP is blocked
				socket.ReceiveTimeout = 3000;
				// On a UDP socket, Connect only fixes the default destination. If no reply
				// arrives, Receive throws after the timeout and the catch returns the local time.
				socket.Connect(ipEndPoint);

				socket.Send(ntpData);
				socket.Receive(ntpData);
				socket.Close();

				//Offset to get to the "Transmit Timestamp" field (time at which the reply 
				//departed the server for the client, in 64-bit timestamp format."
				const byte serverReplyTime = 40;

				//Get the seconds part (big-endian)
				ulong intPart = ((ulong)ntpData[serverReplyTime] << 24) | ((ulong)ntpData[serverReplyTime + 1] << 16)
					| ((ulong)ntpData[serverReplyTime + 2] << 8) | ntpData[serverReplyTime + 3];

				//Get the seconds fraction (big-endian)
				ulong fractPart = ((ulong)ntpData[serverReplyTime + 4] << 24) | ((ulong)ntpData[serverReplyTime + 5] << 16)
					| ((ulong)ntpData[serverReplyTime + 6] << 8) | ntpData[serverReplyTime + 7];

				// Converts the NTP timestamp to milliseconds: whole seconds times 1000, plus the
				// 32-bit fraction scaled by 1000/2^32. Example: a fraction of 0x80000000 adds 500
				// ms.
				var milliseconds = (intPart * 1000) + ((fractPart * 1000) / 0x100000000L);

				//**UTC** time
				var networkDateTime = (new DateTime(1900, 1, 1)).AddMilliseconds((long)milliseconds);

				return networkDateTime;
			}
			catch(Exception ex)
            {
				Logger.AddErrorToLog(ex);
            }
			// Any failure (DNS, socket, timeout) falls back to the device's own UTC time.
			return DateTime.UtcNow;
		}

		/// <summary>
		/// Tells callers whether the connection's server is new enough for the custom network-error
		/// handling.
		/// </summary>
		public static bool DisplayHandleNetworkError(Connection con = null)
        {
			return Connection.ServerVersionIsOrGreaterThan(newNetworkErrorServerVersion, con);
        }

		public static async Task LogNetworkError(string requestUri, HttpResponseMessage response)
        {
			if (string.IsNullOrEmpty(requestUri) || response == null)
            {
				return;
            }
			// The response body is read as text and logged together with the reason phrase, the
			// numeric status code and the request URI.
			var returnValue = await response?.Content?.ReadAsStringAsync();
			Logger.AddMessageToLog(string.Format("Server returned an error : {0}, statusCode: {1}. URI: {2}.\nData: {3}",
				response.ReasonPhrase, (int)response.StatusCode, requestUri, returnValue));
		}
	}
}
