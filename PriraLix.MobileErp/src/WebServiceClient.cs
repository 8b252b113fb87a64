/*
 * Sends sync data, file attachments and bug reports to the ERP server through the platform
 * IHttpClient, builds attachment download URIs that can carry an OAuth bearer token, fetches
 * portal connection lists and version info, and streams tab-separated tables into a
 * caller-supplied row inserter. The action methods (Validate, Html2PDF, ReverseGeoCode,
 * OptimalRoute, GetSyncData, ExecuteAction) fill a SyncData and call Post, which moves off the
 * main thread into postInner. postInner first uploads each pending file change as its own request,
 * then sends the JSON. Every request passes through PostOneMessage, which uses the posting flag
 * and a one-slot semaphore to serialize network posts, retries unknown-host failures and keeps the
 * trials and duration statistics that the next SyncData carries. The static INSTANCE is set up by
 * Create, and static flags (HasFileError, NoEndMessage) are shared with code outside this class.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;

using Xamarin.Forms;

using PriraLix.MobileErp.Models;
using System.IO.Compression;
using System.Threading;
using System.IdentityModel.Tokens.Jwt;

namespace PriraLix.MobileErp
{
    public class WebServiceClient
    {
        public const int ServerRequestTimeout = 60;
        /// <summary>
        /// Timeout that uploadReport gives the HTTP client before each bug-report post.
        /// </summary>
        public const int DownloadFileTimeout = 180;
        const int sslErrorNumber = -2146233088;

        /// <summary>
        /// Shared client; Create replaces it only when the connection id it is compared against
        /// differs.
        /// </summary>
        public static WebServiceClient INSTANCE;

        /// <summary>
        /// Reads Connection.ActiveConnection on every access, so an instance always works against
        /// whichever connection is active at call time.
        /// </summary>
        Connection conn { get { return Connection.ActiveConnection; } }

        /// <summary>
        /// Keeps the current INSTANCE when the active connection's Id equals conn.Id. Otherwise,
        /// including on first use, it creates a new instance.
        /// </summary>
        public static void Create(Connection conn)
        {
            if (WebServiceClient.INSTANCE != null)
            {
                if (WebServiceClient.INSTANCE.conn.Id.Equals(conn.Id))
                    return;
            }
            WebServiceClient.INSTANCE = new WebServiceClient(conn);
        }

        /// <summary>
        /// True while a blocking post is in flight. PostOneMessage refuses a second call that lacks
        /// morethanonce, and ReverseGeoCode returns null while it is set.
        /// </summary>
        bool posting = false;

        /// <summary>
        /// Counts post attempts since the last non-null answer. It is reset on success and sent as
        /// the first field of SyncData.Statistics.
        /// </summary>
        int trials = 0;
        /// <summary>
        /// Seconds taken by the last successful post, negated when the server answered with
        /// RebuildRequired, and sent as the second statistics field.
        /// </summary>
        double duration = 0;
        /// <summary>
        /// Consecutive failed attempts, used by the unknown-host retry rule and reset to 0 when a
        /// call finishes.
        /// </summary>
        int post_try_counter = 0;

        /// <summary>
        /// Set when a file post throws, or when ShowConnectionError reports a non-BadRequest
        /// failure while a file is being sent. postInner clears it before each attachment post.
        /// </summary>
        public static bool HasFileError { get; set; }

        /// <summary>
        /// Decides whether a string names a file held on the server, meaning it should be fetched
        /// through the attachment endpoint. Paths must start with "..", a double backslash, "//" or
        /// a drive form such as "C:\" or "C:/". For example "C:\docs\a.pdf" passes because the
        /// second character is ':' and the third is '\\', while "docs/a.pdf" fails.
        /// </summary>
        public static bool IsServerFile(string uri)
        {
            // The minimum length of 4 also keeps the indexing of the second and third characters
            // below in range.
            if (string.IsNullOrEmpty(uri) || uri.Length < 4)
                return false;

            // This custom scheme prefix always counts as a server file, before any URL or path
            // test.
            if (uri.StartsWith("negevcloud://"))
                return true;

            if( PopupDialogModel.ContainsURL( uri ) )
              return false; // this is url not a file

            // Relative, UNC-style and "//" paths skip the drive-letter test; anything else must
            // look like a drive path.
            if (!uri.StartsWith("..") && !uri.StartsWith(@"\\") && !uri.StartsWith(@"//"))
            {
                if (!uri[1].Equals(':') || (!uri[2].Equals('/') && !uri[2].Equals('\\')))
                    return false;
            }

            // On UWP a drive path may point to a file on the device itself. Paths under the image
            // cache's parent directory, and paths whose size can be read (size >= 0), are treated
            // as local.
            if (Device.RuntimePlatform == Device.UWP)
            {
                if (uri.ToLower().Contains(Directory.GetParent(DependencyService.Get<IFileManagement>().ImageCacheDir).FullName.ToLower()))
                    return false;

                if (DependencyService.Get<IFileManagement>().GetFileSize(uri) >= 0)
                    return false;
            }

            return true;
        }
        /// <summary>
        /// Query fragments used both to build attachment URIs and to parse them back in
        /// getUriExtension, getUriFileName and buildServerUriAndTokenAsync.
        /// </summary>
        static string AttachmentPart = "/attachment?filename=";
        static string BearerPart = "&bearer=";
        static string CompanyCodePart = "&companycode=";
        static string oidcidPart = "&oidcid=";

        static string buildServerUri(string uri, ref bool needstoken)
        {
            if (!IsServerFile(uri))
                return uri;
            if (!Connection.HasActiveConnection)
                return uri;

            if (string.IsNullOrEmpty(Connection.ActiveConnection?.URL))
                return uri;

            // '#', '=', '&' and '+' are percent-encoded so the path stays a single query value. No
            // replacement produces a character handled by a later one, so their order does not
            // change the result.
            uri = Connection.ActiveConnection?.URL + WebServiceClient.AttachmentPart + uri.Replace("#", "%23").Replace("=", "%3D").Replace("&", "%26").Replace("+", "%2B");
            // A positive OAuth TokenType means the download needs a bearer token, which the
            // callers append.
            if (Connection.ActiveConnection.OauthInfo != null && Connection.ActiveConnection.OauthInfo.TokenType > 0) 
            {
                needstoken = true;
                return uri;
            }
            return uri;
        }

        /// <summary>
        /// Appends "&amp;oidcid=&lt;id&gt;&amp;bearer=&lt;token&gt;" plus
        /// "&amp;companycode=&lt;code&gt;" when a company code is set. An empty token returns uri
        /// untouched. When the active connection is not valid, the oidcid value is empty but the
        /// bearer part is still added.
        /// </summary>
        static string addTokenToServerUri(string uri, string token)
        {
            if (string.IsNullOrEmpty(token))
                return uri;
            var con = Connection.IsActiveAndValid ? Connection.ActiveConnection : null;
            return uri + oidcidPart + con?.OauthInfo?.OidcId + BearerPart + token
                + (!string.IsNullOrEmpty(con?.CompanyCode) ? CompanyCodePart + con?.CompanyCode : string.Empty);
        }

        /// <summary>
        /// Synchronous variant that uses the cached LastToken without requesting a new one.
        /// </summary>
        public static string buildServerUri(string uri)
        {
            bool needstoken = false;
            uri = buildServerUri(uri, ref needstoken);
            if (!needstoken || !Connection.HasActiveConnection)
                return uri;
            
            return addTokenToServerUri(uri, Connection.ActiveConnection?.LastToken);
        }
        /// <summary>
        /// Trims the input first. When offline it falls back to the cached-token variant; when
        /// online it asks the active connection for a token before appending it.
        /// </summary>
        public static async Task<string> buildServerUriAsync(string uri)
        {
            if (string.IsNullOrEmpty(uri))
                return uri;
            uri = uri.Trim();

            if (!WebServiceClient.IsConnected())
            {
                return buildServerUri(uri);
            }

            bool needstoken = false;
            uri = buildServerUri(uri, ref needstoken);
            if (!needstoken || !Connection.HasActiveConnection)
                return uri;

            var token = await Connection.ActiveConnection?.OauthToken(false);

            return addTokenToServerUri(uri, token);
        }

        /// <summary>
        /// Splits on "&amp;bearer=". For "U&amp;bearer=T&amp;companycode=C" the result is ["U",
        /// "T&amp;companycode=C"]; a URI without a token gives a one-element array.
        /// </summary>
        public static async Task<string[]> buildServerUriAndTokenAsync(string uri)
        {
            var ans = await buildServerUriAsync(uri);
            return ans.Split(new[] { BearerPart }, StringSplitOptions.None);
        }

        public static string getUriExtension(string uri)
        {
            if (string.IsNullOrEmpty(uri))
                return string.Empty;
            try
            {
                if (!uri.Contains(AttachmentPart))
                    return Path.GetExtension(uri);

                // The escaping in buildServerUri turns '&' inside the file name into %26, so the
                // first '&' found here ends the filename value.
                uri = uri.Substring(uri.IndexOf(AttachmentPart)).Split('&')[0];
                if (string.IsNullOrEmpty(uri))
                    return string.Empty;
                return Path.GetExtension(uri).ToLower();
            }
            catch (Exception ex)
            {
                Logger.AddMessageToLog("Error to get extension of: " + uri);
                Logger.AddErrorToLog(ex);
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns the file name from an attachment URI with the same cut as getUriExtension,
        /// keeping the original case ("Report.PDF" in the example there). Non-attachment input
        /// gives an empty string.
        /// </summary>
        public static string getUriFileName(string uri)
        {
            try
            {
                if (string.IsNullOrEmpty(uri) || !uri.Contains(AttachmentPart))
                    return string.Empty;

                uri = uri.Substring(uri.IndexOf(AttachmentPart)).Split('&')[0];
                return System.IO.Path.GetFileName(uri);
            }
            catch (Exception ex)
            {
                Logger.AddErrorToLog(ex);
            }

            return string.Empty;
        }

        /// <summary>
        /// Instance state comes from the field initializers; the connection is read through conn at
        /// each use.
        /// </summary>
        WebServiceClient(Connection conn)
        { }

        /// <summary>
        /// Serializes the network posts themselves. Calls that bypass the posting check
        /// (morethanonce) or do not set it (non-blocking) still queue here.
        /// </summary>
        SemaphoreSlim semaphore = new SemaphoreSlim(1); // allow 1 posting at a time

        /// <summary>
        /// Posts content to the base URL + "/" + actionUrl and returns the deserialized answer, or
        /// default(T) when no client exists. SSL expiry, and iOS trust failures, open the SSL
        /// dialog. Exceptions whose type name contains "UnknownHostException" are retried
        /// recursively. Other failures are logged and shown unless ignoreConnectionError is set. On
        /// success the statistics are updated.
        /// </summary>
        async Task<T> PostOneMessage<T>(string actionUrl, HttpContent content, bool morethanonce = false,
            Func<int, Table, string[], int[], string[], bool, int> insertRow = null, bool isSendingFile = false, Connection con = null, bool ignoreConnectionError = false, bool blockingPost=true) 
            where T : new()
        {
            var ans = default(T);
            var client = DependencyService.Get<IHttpClient>();
            if (client == null)
                return ans;

            Exception exception = null;
            // Row-inserting posts get 1.5 times the connection timeout, for example 60 becomes 90,
            // because the answer includes server computation plus table transfer.
            if (conn?.Timeout > 0)
                client.Timeout = insertRow == null ? conn.Timeout : (int)(1.5*conn.Timeout); // when inserting table from partiqular actions, we have to take either a long computaion and a long data transfer into consideration

            // The posting flag is read before the semaphore is entered. A rejected SyncData caller
            // still receives an "OK" message, so it sees a harmless empty answer rather than null.
            if (posting && !morethanonce)
            {
                Logger.AddMessageToLog("Posted more than once simultaneously: " + actionUrl, false, true);
                if (typeof(T) == typeof(SyncData))
                {
                    var t = new T();
                    (t as SyncData).ServerMessage = new ServerMessage { Message = "OK" };
                    return t;
                }
                return ans;
            }

            Stopwatch watch = new System.Diagnostics.Stopwatch();

            try
            {
                // posting is raised only for blocking posts but is cleared in finally for every
                // call, including non-blocking ones.
                if (blockingPost)
                    posting = true;
                await semaphore.WaitAsync();

                ++trials;
                watch.Start();
                duration = 0;

                // An explicit con overrides the active connection for both the URL and the
                // connection handed to the client.
                string requestUri = (con == null ? conn.URL : con.URL) + "/" + actionUrl;
                ans = await client.PostAsync<T>(requestUri, content, con == null ? conn : con, insertRow, isSendingFile, ignoreConnectionError);
            }
            catch (Exception ex)
            {
                exception = ex;
                if (isSendingFile)
                    HasFileError = true;
            }
            finally
            {
                watch?.Stop();
                // Released in finally so a thrown post cannot leave later posts waiting forever.
                semaphore.Release();
                posting = false;
            }

            if (exception != null)
            {
                ++post_try_counter;
                if (CheckNetworkSettings.IsSSLExpire(exception) || Device.RuntimePlatform == Device.iOS && (exception as WebException)?.Status == WebExceptionStatus.TrustFailure)
                {
                    await CheckNetworkSettings.ShowSSLError(exception);
                }
                else if (post_try_counter > 2 || !exception.GetType().ToString().Contains("UnknownHostException"))
                {
                    PopupMenu.HideLoading();
                    Logger.AddErrorToLog(exception);

                    // The second argument is true when no answer arrived or the answer demands a
                    // rebuild.
                    if (!ignoreConnectionError)
                        CheckNetworkSettings.ShowConnectionError(conn.URL, ans == null || ans is SyncData && (ans as SyncData).RebuildRequired, null, Logger.FormatExceptionMessage(exception));
                }
                else
                {
                    Logger.AddMessageToLog("Retrying(" + post_try_counter + ") posting to " + actionUrl + " because of the following exception:");
                    Logger.AddErrorToLog(exception);
                    // The retry's own result is returned directly, and the inner call resets
                    // post_try_counter itself.
                    return await PostOneMessage<T>(actionUrl, content, false, insertRow, isSendingFile, con, ignoreConnectionError, blockingPost);
                }
            }
            else
            {
                if (ans != null)
                {
                    // For example, 2500 ms gives 2.5, or -2.5 when RebuildRequired is set.
                    duration = watch.Elapsed.TotalMilliseconds / 1000;
                    if (ans != null && ans is SyncData && (ans as SyncData).RebuildRequired)
                        duration = -duration;
                    trials = 0;
                    // Resets the persisted "crashes" counter, which is sent as the third
                    // statistics field.
                    Preference.UpdateValue("crashes", "0");
                }
                else if (ans == null && isSendingFile)
                {
                    // A null answer to a file post takes back this attempt's increment of trials.
                    trials--;
                }
            }

            post_try_counter = 0;
            return ans;
        }

        /// <summary>
        /// Uploads one file, or every file in a directory when isDir is set, to url + "/bugreport".
        /// Each file is gzip-compressed and sent in its own multipart request. Returns true only if
        /// no post threw and the last post returned a non-null result.
        /// </summary>
        internal static async Task<bool> uploadReport(string file, bool isDir = false)
        {
            var client = DependencyService.Get<IHttpClient>();
            if (client == null)
                return false;
            var filemanager = DependencyService.Get<IFileManagement>();
            if (filemanager == null)
                return false;
            var sys = DependencyService.Get<ISystemMethods>();

            string url = WsUrlConstants.PortalUrl;
            Connection con = null;
            // With custom portal URLs configured, the active connection's URL and connection are
            // used, falling back to the first custom portal URL. Otherwise the default portal URL
            // is used with no connection.
            if (App.INSTANCE.CustomPortalUrls?.Count > 0)
            {
                if (!string.IsNullOrEmpty(Connection.ActiveConnection?.URL))
                {
                    url = Connection.ActiveConnection.URL;
                    con = Connection.ActiveConnection;
                }
                else
                    url = App.INSTANCE.CustomPortalUrls[0].ServerURL;
            }

            var files = new List<string>();
            if (!isDir)
                files.Add(file);
            else
                files = Directory.GetFiles(file).ToList();

            Exception exception = null;
            string result = null;
            // In directory mode every part uses this same id as its form name; in single-file mode
            // a fresh id is drawn before the part is added.
            var fileid = Guid.NewGuid().ToString("N");
            foreach (var filename in files)
            {
                var multireq = new MultipartFormDataContent();
                var content = filemanager.GetFileBytes(filename);
                // An unreadable or empty file stops the loop and returns false, although earlier
                // files of a directory have already been posted.
                if (content == null || content.Length == 0)
                    return false;

                HttpContent sc;
                using (var ms = new MemoryStream())
                {
                    // leaveOpen true keeps ms usable after the GZipStream is disposed, and that
                    // disposal flushes the final compressed block before the bytes are copied out.
                    using (var gzip = new GZipStream(ms, CompressionMode.Compress, true))
                    {
                        gzip.Write(content, 0, content.Length);
                    }
                    ms.Position = 0;
                    var zipped = new byte[ms.Length];
                    ms.Read(zipped, 0, zipped.Length);
                    // A separate stream over the copied bytes outlives the using block that
                    // disposes ms.
                    var zippedStream = new MemoryStream(zipped);
                    sc = new StreamContent(zippedStream);
                    sc.Headers.Add("Content-Encoding", "gzip");
                    sc.Headers.ContentLength = zippedStream.Length;
                    sc.Headers.ContentType = new MediaTypeHeaderValue("application/gzip");
                }
                var fname = Path.GetFileName(filename);
                sc.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data")
                {
                    Name = fileid,
                    FileName = fname
                };
                if (!isDir)
                    fileid = Guid.NewGuid().ToString("N");
                multireq.Add(sc, fileid, fname);
                client.Timeout = DownloadFileTimeout;

                // The device id is attached only to the request carrying the last file in the
                // list.
                if (filename.Equals(files.Last()))
                {
                    var deviceId = new StringContent(sys.DeviceId, Encoding.UTF8);
                    deviceId.Headers.ContentType = new MediaTypeHeaderValue("text/plain");
                    multireq.Add(deviceId, "DeviceId");
                }

                try
                {
                    // A thrown post ends the loop, so later files are not sent. Only the last
                    // successful result is kept.
                    result = await client.PostAsync(url + "/bugreport", multireq, con, false, false);
                }
                catch (Exception ex)
                {
                    exception = ex;
                    break;
                }
            }

            if (exception != null)
                await App.INSTANCE.ShowExceptionAndWait(exception, false);

            return exception == null && result != null;
        }

        /// <summary>
        /// Waits while an attachment is still being processed, polling every 500 ms for at most 10
        /// tries (5 seconds), then continues either way.
        /// </summary>
        async Task delayIfProcessingImage()
        {
            const int delayTries = 10;
            for (int i = 0; i < delayTries; i++)
            {
                if (!Peripherals.ProcessingAttachment)
                    break;
                await Task.Delay(500);
            }
        }

        /// <summary>
        /// Runs postInner on the thread pool when called from the main thread, keeping file reads
        /// and network I/O off the UI thread.
        /// </summary>
        internal async Task<T> Post<T>(string actionUrl, SyncData sd, bool upload_files, Func<int, Table, string[], int[], string[], bool, int> insertRow = null, Connection con = null, bool ignoreConnectionError = false, bool blockingPost = true)
            where T : new()
        {
            if (App.IsMainThread)
                return await Task.Run(async () => { return await postInner<T>(actionUrl, sd, upload_files, insertRow, con, ignoreConnectionError, blockingPost); });

            return await postInner<T>(actionUrl, sd, upload_files, insertRow, con, ignoreConnectionError, blockingPost);
        }

        /// <summary>
        /// When upload_files is set and there are client changes, each not-yet-posted file change
        /// is sent alone first. The SyncData is then serialized to JSON and posted, either as the
        /// whole body or, with uploads, as the "json" part of a multipart request. Returns
        /// default(T) when no file manager is available or sd is null.
        /// </summary>
        async Task<T> postInner<T>(string actionUrl, SyncData sd, bool upload_files, Func<int, Table, string[], int[], string[], bool, int> insertRow = null, Connection con = null, bool ignoreConnectionError=false, bool blockingPost = true)
            where T : new()
        {
            var ans = default(T);
            var filemanager = DependencyService.Get<IFileManagement>();
            if (filemanager == null || sd == null)
                return ans;

            var multireq = default(MultipartFormDataContent);

            // 1-based index of the file shown in the progress title. A rejected file decrements it
            // and the following increment restores it, so the next file reuses the number.
            int count = 1;

            if (upload_files && sd.ClientChanges != null)
            {
                multireq = new MultipartFormDataContent();

                var chs = sd.ClientChanges;
                var chscount = chs.Count(c => c.HasFile && c.Status == Models.Status.NotPosted );

                await delayIfProcessingImage();
                var lis = new List<Change>();
                foreach (var c in chs.Where(c => c.HasFile && c.Status == Models.Status.NotPosted))
                {
                    // Cleared first so only files actually sent end up carrying an id.
                    c.FileId = null;
                    var filename = c.Value;
                    if (string.IsNullOrEmpty(filename))
                        continue;
                    // A bare file name is resolved against FilesPath; if that fails, the change is
                    // skipped.
                    if (!filename.Contains("/") && !filename.Contains(@"\"))
                    {
                        try
                        {
                            filename = Path.Combine(DependencyService.Get<IFileManagement>().FilesPath, filename);
                        }
                        catch (Exception)
                        {
                            continue;
                        }
                    }

                    var content = filemanager.GetFileBytes(filename);
                    // Too big means the size exceeds the active connection's MaxFileSize; for
                    // example 6,000,000 bytes against a limit of 5,000,000. If the prompt returns
                    // true, the whole sync stops with default(T).
                    bool toobig = content != null && content.Length > 0 && Connection.HasActiveConnection && content.Length > Connection.ActiveConnection.MaxFileSize;
                    if (toobig && await Peripherals.ShowErrorTooBigFile(filename, Peripherals.ToKbytes(content.Length)))
                    {
                        Logger.AddMessageToLog("Sync stopped: file is too big", true, false, true);
                        return default(T);
                    }
                    // sending single image larger than the maximal file size isn't allowed
                    if (content != null && content.Length > 0 && (!Peripherals.FileIsImage(filename)  || content.Length < Connection.ActiveConnection.MaxFileSize))
                    {

                        // Reached only for non-empty content that is either not an image or is an
                        // image smaller than MaxFileSize. The fresh id names the multipart part
                        // and is stored on the change afterwards.
                        var fileid = Guid.NewGuid().ToString("N");

                        var sc = new ByteArrayContent(content);
                        var fname = Path.GetFileName(filename);
                        sc.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                        sc.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data")
                        {
                            Name = fileid,
                            FileName = fname
                        };
                        multireq.Add(sc, fileid, fname);

                        PopupMenu.SetLoadingTitle(string.Format(Translate.getTranslation("sending_files_label"), count, chscount));
                        WebServiceClient.HasFileError = false;
                        // Sends this one file through the file path of PostOneMessage. Any
                        // non-null SyncData reply is then handled as the server rejecting the
                        // file.
                        var response = (await PostOneMessage<T>(actionUrl, multireq, false, null, true, con, ignoreConnectionError, blockingPost)) as SyncData;
                        if (response != null)
                        {
                            var pk = c.PrimaryKey;
                            var tbl = c.TableName;
                            // Matches every change on the same table and primary key, so all of
                            // them are marked PostFailed.
                            var sameFile = sd.ClientChanges.Where((Change ch) => { return ch == null ? false : (ch.PrimaryKey?.Equals(pk) ?? false) && (ch.TableName?.Equals(tbl) ?? false); });

                            if (!ignoreConnectionError)
                                await App.INSTANCE.ShowErrorAndWait(response.ServerMessage?.Message);

                            Logger.AddMessageToLog("Sync is stopped: server returned error for file: " + filename, true, false, true);
                            c.Status = Models.Status.PostFailed;
                            //update the status of the same file in changes listview
                            var list = sameFile == null ? null : sameFile.ToList();
                            ChangeListViewModel.updateItemsStatus(list, Models.Status.PostFailed);

                            // Removal is deferred until after the loop because chs is being
                            // enumerated, and removing from it here would break the enumeration.
                            lis.AddRange(list);
                            --count;
                        }

                        ++count;

                        // A new multipart object per file makes each request carry exactly one
                        // file.
                        multireq.Dispose();
                        multireq = new MultipartFormDataContent();

                        // Recorded after the post, even for a rejected file, which is by then
                        // queued for removal.
                        c.FileId = fileid;
                        c.FileName = fname;
                    }
                }
                if (lis != null && lis.Count > 0)
                    foreach (var c in lis)
                    {
                        sd.ClientChanges.Remove(c);
                    }
            }

            // Report-only serialization is used when the action names a table or has input fields,
            // and the local "Actions" table has no "ReportOnly" column. A missing table also
            // counts as having no such column.
            bool report_only = sd.ActionRequest != null && (!string.IsNullOrEmpty(sd.ActionRequest.TableName)
                || sd.ActionRequest.InputFields?.Count > 0) && !(BaseTable.GetTable("Actions")?.Columns?.Any(c => "ReportOnly".Equals(c.Name)) ?? false);

            if (multireq == null)
                multireq = new MultipartFormDataContent();

            // For example, trials 2, duration 1.5 and crashes "0" give "2:1.5:0".
            sd.Statistics = trials + ":" + duration + ":" + Preference.GetValue("crashes", "0");
            var syncData = new StringContent(sd.toJson(report_only), Encoding.UTF8, "application/json");
            syncData.Headers.ContentType = new MediaTypeHeaderValue("application/json");
			// Without uploads the JSON alone becomes the request body; with uploads it is added as
			// the "json" part of the multipart.
			if (upload_files)
				multireq.Add(syncData, "json");

            if( !ignoreConnectionError )
                PopupMenu.SetLoadingTitle(null);

            // Only report-only action requests pass morethanonce, which lets them bypass the
            // posting guard.
            ans = await PostOneMessage<T>(actionUrl, !upload_files ? (HttpContent)syncData : (HttpContent)multireq,
                sd.ActionRequest != null && sd.ActionRequest.ReportOnly, insertRow, false, con, ignoreConnectionError, blockingPost);

            multireq?.Dispose();
            return ans;
        }

        /// <summary>
        /// Remembers whether the last check found no connection, so automatic checks do not repeat
        /// the message.
        /// </summary>
        static bool  noConnectionMessageDisplayed { get; set; }

        /// <summary>
        /// Returns true when offline. The first automatic check (neither manual nor hideAnyway)
        /// shows a toast, a manual check always shows a modal error, and repeated automatic checks
        /// or hideAnyway checks show nothing.
        /// </summary>
        public static async Task<bool> ErrorIfNotConnected( bool manual = false, bool hideAnyway = false )
        {
            var connected = DependencyService.Get<ISystemMethods>().ConnectionAvaliable;
            if (!connected)
            {
                if (!manual && !hideAnyway && !noConnectionMessageDisplayed)
                    DependencyService.Get<IToastManager>().ShowToast(Translate.getTranslation("no_internet_connection_warning_message"));
                else if (manual || !hideAnyway && !noConnectionMessageDisplayed)
                    await App.INSTANCE.ShowErrorAndWait( Translate.getTranslation("no_internet_connection_warning_message") );
            }
            noConnectionMessageDisplayed = !connected;
            return !connected;
        }

        public static bool IsConnected()
        {
            return DependencyService.Get<ISystemMethods>().ConnectionAvaliable;
        }

        PriraLix.MobileErp.Models.ConnectionParameters getConnectionParams()
        {
            return conn?.Params;
        }

        /// <summary>
        /// Posts a "Validate" action without file upload. The optional con lets a connection other
        /// than the active one be validated, and its parameters take precedence.
        /// </summary>
        public async Task<ErpConnectionHandler> Validate(Connection con = null)
        {
            var parms = con?.Params ?? conn?.Params;
            using (var sd = new SyncData(parms, null, null))
            {
                sd.ActionRequest = new ActionRequest { ActionName = "Validate" };

                return await Post<ErpConnectionHandler>("validate", sd, false, null, con, false);
            }
        }

        /// <summary>
        /// Asks the server to render url through the "_Html2PDF" action. It returns the server
        /// message only when it is non-empty and ReturnValue is 1, otherwise null, and records the
        /// action start and end.
        /// </summary>
        public async Task<string> Html2PDF(string url)
        {
            var parms = getConnectionParams();
            using (SyncData sd = new SyncData(parms, null, null))
            {
                sd.ActionRequest = new ActionRequest { ActionName = "_" + "Html2PDF" };
                sd.ServerMessage = new ServerMessage { Message = url };
                var rowid = Connection.RecordActionStart(sd.ActionRequest.ActionName, "Html2PDF: url: " + url);
                var res = await Post<SyncData>("sync", sd, true, null);
                Connection.RecordActionEnd(rowid, res?.ServerMessage?.Message, true);

                return res != null && res.ServerMessage != null && !string.IsNullOrEmpty(res.ServerMessage.Message) && res.ServerMessage.ReturnValue == 1 ? res.ServerMessage.Message : null;
            }
        }

        /// <summary>
        /// Returns 0 when either position is null.
        /// </summary>
        double calculateGeoDistance(Position p1, Position p2)
        {
            if (p1 != null && p2 != null)
            {
                return ShowMapViewModel.CalculateGeoDistance(p1.Latitude, p1.Longitude, p2.Latitude, p2.Longitude, false);
            }
            return 0;
        }

        /// <summary>
        /// Skipped while a blocking post is running or when no usable position is given. The
        /// request is marked ReportOnly so it bypasses the posting guard, and it is posted silently
        /// and non-blocking, so it neither shows connection errors nor holds other posts back.
        /// </summary>
        public async Task<string> ReverseGeoCode(Position pos)
        {
            if (posting || pos == null || (pos.Latitude == 0 && pos.Latitude == 0))
                return null;
            var parms = getConnectionParams();
            using (SyncData sd = new SyncData(parms, null, null))
            {
                sd.ActionRequest = new ActionRequest { ActionName = "_" + "ReverseGeoCode", ReportOnly = true };
                // The message is latitude, longitude and the short locale separated by tabs, for
                // example "32.1", a tab, "34.8", a tab, then the locale.
                sd.ServerMessage = new ServerMessage { Message = pos.Latitude + "\t" + pos.Longitude + "\t" + Translate.LocaleShort };
                var rowid = Connection.RecordActionStart(sd.ActionRequest.ActionName, "ReverseGeoCode: " + sd.ServerMessage.Message);
                var res = await Post<SyncData>("sync", sd, true, null, null, true, false);
                Connection.RecordActionEnd(rowid, res?.ServerMessage?.Message, true);

                return res != null && res.ServerMessage != null && !string.IsNullOrEmpty(res.ServerMessage.Message) && res.ServerMessage.ReturnValue == 1 ? res.ServerMessage.Message : null;
            }
        }

        /// <summary>
        /// Sends the points string unchanged through the "_OptimalRoute" action and applies the
        /// same result rule as Html2PDF.
        /// </summary>
        public async Task<string> OptimalRoute(string points)
        {
            if (string.IsNullOrEmpty(points))
                return null;
            var parms = getConnectionParams();
            using (SyncData sd = new SyncData(parms, null, null))
            {
                sd.ActionRequest = new ActionRequest { ActionName = "_" + "OptimalRoute", ReportOnly = true };
                sd.ServerMessage = new ServerMessage { Message = points };
                var rowid = Connection.RecordActionStart(sd.ActionRequest.ActionName, "OptimalRoute: points: " + points);
                var res = await Post<SyncData>("sync", sd, true, null);
                Connection.RecordActionEnd(rowid, res?.ServerMessage?.Message, true);

                return res != null && res.ServerMessage != null && !string.IsNullOrEmpty(res.ServerMessage.Message) && res.ServerMessage.ReturnValue == 1 ? res.ServerMessage.Message : null;
            }
        }

        /// <summary>
        /// Attaches the device position and records it as the last known and last sent position. A
        /// location log is added only when the "WorkingNowInConnection" preference equals this
        /// connection's name; Android reads it from the working-hours file manager and other
        /// platforms from the database.
        /// </summary>
        void addLocationIfChanged(SyncData sd)
        {
            var pos = DependencyService.Get<ISystemMethods>().GetPosition();
            if (pos != null)
            {
                if (App.INSTANCE.LastKnownPosition != pos)
                        App.INSTANCE.LastKnownPosition = pos;
                sd.Position = pos;
                if (App.INSTANCE != null)
                    App.INSTANCE.LastSentPosition = new Position { Latitude = pos.Latitude, Longitude = pos.Longitude };
            }

            var cn = Preference.GetValue("WorkingNowInConnection");
            if (!string.IsNullOrEmpty(cn) && cn.Equals(conn.Name))
            {
                if (Device.RuntimePlatform != Device.Android)
                {
                    sd.LocationLog = Database.getLocationLog().ToList();
                }
                else
                {
                    var list = DependencyService.Get<IWorkingHoursFileManager>().GetPositions();
                    if (list != null)
                        sd.LocationLog = list;
                }
            }
        }

        /// <summary>
        /// Order matters: a new locale-bearing ServerMessage is created before addDebugIfNeeded
        /// writes the log into it. Reversing the two would discard the log.
        /// </summary>
        void addExtraInfo(SyncData sd)
        {
            addLocationIfChanged(sd);
            sd.ServerMessage = new ServerMessage(Translate.LocaleShort); // when logging, this sets the server message language
            sd.ConnParams.Language = Translate.LocaleShort;
            addDebugIfNeeded(sd);
        }

        /// <summary>
        /// Keeps only the last 1,000,000 characters of the log. For example, a 1,200,000-character
        /// log keeps characters 200,000 onward.
        /// </summary>
        const int maxLogLength = 1000000;
        void addDebugIfNeeded(SyncData sd)
        {
            if (App.IsServerDebugMode)
            {
                sd.ServerMessage.StackTrace = DependencyService.Get<IFileManagement>().ReadCurrentLog();
                if (sd.ServerMessage.StackTrace.Length > maxLogLength)
                {
                    sd.ServerMessage.StackTrace = sd.ServerMessage.StackTrace.Substring(sd.ServerMessage.StackTrace.Length - maxLogLength, maxLogLength);
                }
                sd.ServerMessage.DebugNeeded = true;
            }
        }

        /// <summary>
        /// Raised only around the report-only post in ExecuteAction when another command follows,
        /// and lowered right after that post returns.
        /// </summary>
        internal static bool NoEndMessage = false;

        #region SyncData

        /// <summary>
        /// Posts every pending change, plus position and locale data, to "sync" with file uploads.
        /// ignoreErrors suppresses the connection error dialogs.
        /// </summary>
        public async Task<SyncData> GetSyncData(bool ignoreErrors = false)
        {
            SyncData sd = new SyncData(getConnectionParams(), conn.AllPendingChanges, null); // all changes which has been sent but not confirmed before and which are pending now
            addExtraInfo(sd);

            return await Post<SyncData>("sync", sd, true, null, null, ignoreErrors);
        }

        /// <summary>
        /// Runs entirely on the thread pool. Report-only requests send no pending changes and
        /// stream returned tables through Sync.insertOneRow; other requests send all pending
        /// changes. The result is passed to Sync.ProcessSyncData, and the server message is
        /// returned after the SyncData is disposed.
        /// </summary>
        public async Task<ServerMessage> ExecuteAction(ActionRequest req, bool reportOnly, bool hasNextCmd = false, bool silent=false, int recordActionRowID = -1)
        {
            return await Task.Run(async () =>
            {
                PriraLix.MobileErp.Models.ConnectionParameters parms = getConnectionParams();
                if (App.IsServerDebugMode && req != null)
                {
                    Logger.AddDebugToLog(string.Format("ExecuteAction: ActionName: {0}, TableName: {1}, HasParameter: {2}", req.ActionName, req.TableName, req.HasParameter) +
                        string.Format(", ReportOnly: {0}, PrimaryKey: {1}, SearchTable: {2}, ReportOnly: {3}, InputFields: {4}", 
                            req.ReportOnly, req.PrimaryKey, req.SearchTable, req.ReportOnly, (req.InputFields==null?"null":string.Join("", req.InputFields.Select(f => "Name: " + f.Name + "Value: " + f.Value + " ")))));
                }

                SyncData sd = reportOnly ? new SyncData(parms, null, req) : new SyncData(parms, conn.AllPendingChanges, req); // all changes which has been sent but not confirmed before and which are pending now
                addExtraInfo(sd);

                // when the calling of an action with Report_Only replaces the content of a table, we must delete the content first
                if ( req!= null && req.ReportOnly && !string.IsNullOrEmpty(req.SearchTable))
                {
                    // Empties the target table before the report refills it. Doubling quotes keeps
                    // the name one quoted identifier, so a"b becomes "a""b".
                    Connection.ActiveConnection.ExecuteNonQuery("delete from \"" + req.SearchTable.Replace("\"", "\"\"") + "\"");
                }
                if (reportOnly)
                {
                    if (hasNextCmd)
                        WebServiceClient.NoEndMessage = true;
                    sd = await Post<SyncData>("sync", sd, true, Sync.insertOneRow, null, silent);
                    WebServiceClient.NoEndMessage = false;
                }
                else
                {
                    sd = await Post<SyncData>("sync", sd, true, null);
                }
                if( recordActionRowID > 0)
                {
                    if (sd == null)
                        Connection.RecordActionEndClient(recordActionRowID, "error");
                    else
                    {
                        // The action outcome is the server message; failing that, the translated
                        // "empty_report" when ReturnValue > 0; otherwise empty.
                        var s = !string.IsNullOrEmpty(sd?.ServerMessage?.Message) ? sd?.ServerMessage?.Message : sd?.ServerMessage?.ReturnValue > 0 ? "empty_report".translateDictKey() : string.Empty;
                        Connection.RecordActionEnd(recordActionRowID, s, false);
                    }
                }

                if( sd != null)
                   App.UpdateDebugState(sd.ServerMessage.DebugNeeded);
                if (sd != null)
                   await Sync.ProcessSyncData(sd, reportOnly, false);

                // Taken before Dispose so the caller still receives the message.
                var ans = sd?.ServerMessage;
                sd?.Dispose();

                return ans;
            });
        }

        #endregion

        #region PortalConnections

        /// <summary>
        /// Posts to "/reloadconnections" when reload is set, otherwise "/getconnections", using any
        /// stored connection for that URL, and deserializes the reply. A null reply gives null.
        /// </summary>
        static async Task<PortalConnections> GetPortalConnections(IHttpClient client, StringContent jsonContent, string url, bool reload)
        {
            var con = Database.GetConnectionByUrl(url);
            var content = await client.PostAsync(url + (reload ? "/reloadconnections" : "/getconnections"), jsonContent, con);
            if (content == null)
                return null;

            return client.DeserializeObject<PortalConnections>(content);
        }

        /// <summary>
        /// Serializes the login data, encrypts it, then serializes the encrypted text again, so the
        /// body is a JSON string literal. Returns null when no client is available.
        /// </summary>
        static IHttpClient prepareHttpClient(LoginData data, out StringContent jsonContent)
        {
            var client = DependencyService.Get<IHttpClient>();
            jsonContent = null;
            if (client == null)
                return null;

            var ans = client.SerializeObject(data);

            ans = Database.Encrypt(ans);
            ans = client.SerializeObject(ans);

            jsonContent = new StringContent(
                  ans,
                Encoding.UTF8,
                 "application/json");
            jsonContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            return client;
        }

        /// <summary>
        /// Moves the work off the main thread in the same way as Post.
        /// </summary>
        public static async Task<PortalConnections> GetPortalConnections(LoginData data, bool reload = false, bool ignoreConfiguration = false)
        {
            if (App.IsMainThread)
                return await Task.Run(async () => { return await getPortalConnectionsInner(data, reload, ignoreConfiguration); });

            return await getPortalConnectionsInner(data, reload, ignoreConfiguration);
        }
        /// <summary>
        /// With custom portal URLs (unless ignoreConfiguration is set), each URL is queried in turn
        /// and the results are merged. Each connection is stamped with the encrypted URL and
        /// display name, sns and arch come from the first reply that has them, and Message is "OK"
        /// or "RETRYLOGIN". Otherwise only the default portal is queried. Exceptions are shown and
        /// yield null.
        /// </summary>
        static async Task<PortalConnections> getPortalConnectionsInner(LoginData data, bool reload = false, bool ignoreConfiguration = false)
        {
            if (data != null && string.IsNullOrEmpty(data.PhoneNum))
            {
                // A missing phone number is filled with the encrypted e-mail of the first
                // configured portal.
                if (App.INSTANCE.CustomPortalUrls.Count > 0 && !ignoreConfiguration && !string.IsNullOrEmpty(App.INSTANCE.CustomPortalUrls[0].UserEmail))
                    data.PhoneNum = Database.Encrypt(App.INSTANCE.CustomPortalUrls[0].UserEmail);
            }

            try
            {
                PortalConnections connections;
                if (App.INSTANCE.CustomPortalUrls.Count > 0 && !ignoreConfiguration)
                {
                    connections = new PortalConnections { Connections = new List<PortalConnectionData>() };
                    if (string.IsNullOrEmpty(data.PhoneNum))
                        data.PhoneNum = Database.Encrypt(App.INSTANCE.CustomPortalUrls[0].UserEmail);
                    if (string.IsNullOrEmpty(data.PhoneNum))
                        return null;

                    // A UTC "yyyyMMddHHmmss" stamp is encrypted once, so every portal queried in
                    // this call receives the same value.
                    if (data.Timestamp == null)
                    {
                        var timestamp = DateTime.UtcNow.ToString("yyyyMMddHHmmss");
                        data.Timestamp = Database.Encrypt(timestamp);
                    }

                    foreach (var url in App.INSTANCE.CustomPortalUrls)
                    {
                        StringContent jsonContent;
                        // Each portal gets its own client, disposed after its query.
                        var client = prepareHttpClient(data, out jsonContent);
                        if (client == null)
                            return null;

                        Logger.AddMessageToLog("trying to get connections from " + url.ServerURL);
                        var tmp = await GetPortalConnections(client, jsonContent, url.ServerURL, reload);

                        if (tmp != null)
                        {
                            Logger.AddMessageToLog($"got {tmp.Connections?.Count} connections");
                            foreach (var db in tmp.Connections)
                            {
                                if (!string.IsNullOrEmpty(url.ServerDisplayName))
                                    db.ConnectionName = Database.Encrypt(url.ServerDisplayName);
                                db.ConnectionUrl = Database.Encrypt(url.ServerURL);
                            }

                            connections.Connections.AddRange(tmp.Connections.ToList());
                            if(connections.sns == null)
                                connections.sns = tmp.sns;
                            if (connections.arch == null)
                                connections.arch = tmp.arch;
                        }
                        client.DisposeHttpClient();
                    }
                    if (connections.Connections.Count == 0)
                        connections.Message = "RETRYLOGIN";
                    else
                        connections.Message = "OK";
                }
                else
                {
                    StringContent jsonContent;
                    var client = prepareHttpClient(data, out jsonContent);
                    if (client == null)
                        return null;

                    connections = await GetPortalConnections(client, jsonContent, WsUrlConstants.PortalUrl, reload);
                }
                return connections;
            }
            catch (Exception ex)
            {
                PopupMenu.HideLoading();
                await App.INSTANCE.ShowExceptionAndWait(ex, true);
                return null;
            }
        }

        #endregion

        /// <summary>
        /// Posts the app name as a JSON string to the default portal URL + "/checkversion".
        /// Exceptions are shown and yield null.
        /// </summary>
        public static async Task<VersionInfo> CheckVersion(string app, bool ignoreConnectionError=false)
        {
            VersionInfo info = null;
            var client = DependencyService.Get<IHttpClient>();
            if (client == null)
                return null;

            var jsonContent = new StringContent(
                client.SerializeObject(app),
                Encoding.UTF8,
                "application/json");
            jsonContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");

            try
            {
                var content = await client.PostAsync(WsUrlConstants.PortalUrl + WebServiceClient.CheckVersionCmdEnd, jsonContent, null, false, ignoreConnectionError);
                if (content == null)
                    return null;
                info = client.DeserializeObject<VersionInfo>(content);
                return info;
            }
            catch (Exception ex)
            {
                PopupMenu.HideLoading();
                await App.INSTANCE.ShowExceptionAndWait(ex, true);
                return null;
            }
        }

        public static string GetHostName(string uriString, bool errorMessage=false)
        {
            var humanReadable = uriString;
            if (string.IsNullOrEmpty(uriString) || uriString.Length <= minIndex)
                humanReadable = uriString;
            else
            {
                Uri uri = null;
                if (Uri.TryCreate(uriString, UriKind.Absolute, out uri))
                {
                    humanReadable = uri.Scheme + @"://" + uri.Host + (uri.Port != 443 ? ":" + uri.Port : string.Empty);
                }

                var index1 = uriString.IndexOf(':', minIndex);
                if (index1 <= 0)
                {
                    var index = uriString.IndexOf('/', minIndex);
                    humanReadable = index > 0 ? uriString.Substring(0, index) : uriString;
                }
            }
            if (errorMessage)
                humanReadable = string.Format("\n" + humanReadable);
            return humanReadable;
        }

        public const string CheckVersionCmdEnd = "/checkversion";

        /// <summary>
        /// Reads the stream as UTF-16 text and passes each tab-split line to insertRow with row
        /// indexes 0, 1, 2 and so on. Only the first line is checked for an HTML error page.
        /// Returns the caught exception, or null.
        /// </summary>
        public static async Task<Exception> InsertOneTable(Stream stream, string url, Table table,
            Func<int, Table, string[], int[], string[], bool, int> insertRow, int[] rchars, string[] urls)
        {
            Exception ans = null;
            using (BufferedStream bstream = new BufferedStream(stream))
            using (StreamReader reader = new StreamReader(bstream, Encoding.Unicode))
            {
                int currow = 0;
                bool hebchecked = false;
                bool ishtml = false;
                try
                {
                    bool saveOrigin = true;
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        if (saveOrigin)
                            if (await ShowErrorIfHtml(reader, line, url))
                            {
                                // Setting -1 skips both the empty-table call and the closing call
                                // below.
                                currow = -1;
                                break;
                            }
                        // The first line with a non-empty value in any rchars column decides
                        // ishtml for all later rows. A value ending in "<style>", or that tag
                        // reversed, marks the content as HTML.
                        if (rchars != null && rchars.Length > 0 && !hebchecked && !string.IsNullOrEmpty(line))
                        {
                            string[] cs = line.Split('\t');
                            for (int i = 0; i < rchars.Length; i++)
                            {
                                if (cs.Length > rchars[i] && !string.IsNullOrEmpty(cs[rchars[i]]))
                                {
                                    hebchecked = true;
                                    if (cs[rchars[i]].EndsWith("elyts<") || cs[rchars[i]].EndsWith("<style>"))
                                    {
                                        ishtml = true;
                                        break;
                                    }
                                }
                            }
                        }

                        insertRow(currow++, table, line.Split('\t'), rchars, urls, ishtml);
                        saveOrigin = false;
                    }
                    // An empty stream still yields one call at index 0 with null fields.
                    if (currow == 0)
                        insertRow(currow++, table, null, null, null, false);
                }
                catch (Exception ex)
                {
                    Logger.AddMessageToLog("Web client: Error while trying to insert table with url: " + url + ", table name: " + table.Name+", urls: " + string.Join(", ", urls));
                    Logger.AddErrorToLog(ex);
                    ans = ex;
                }
                finally
                {                   
                    // The closing call is made only when at least one insertRow call happened.
                    if (currow > 0)
                    {
                        insertRow(-1, table, null, rchars, urls, false); // close and commit the transaction
                    }
                }
            }
            return ans;
        }

        /// <summary>
        /// True only for URLs ending in ".pdf" or in one of the image types; the comparison is
        /// case-sensitive.
        /// </summary>
        internal static bool shouldCheckForError(string url)
        {
            return !string.IsNullOrEmpty(url) && (url.EndsWith(@".pdf") || Peripherals.ImageTypes.Any(img => url.EndsWith(img)));
        }

        const string htmlTag = @"<html>";
        const string doctypeHtmlTag = @"<!doctype html";

        /// <summary>
        /// The reader decodes UTF-16, so an ASCII or UTF-8 error page arrives garbled. The line is
        /// turned back into UTF-16 bytes and decoded both ways, so "&lt;html&gt;" or "&lt;!doctype
        /// html" is found under any of the three readings. On a match, the whole page and a
        /// download error are shown and true is returned.
        /// </summary>
        public static async Task<bool> ShowErrorIfHtml(StreamReader reader, string txt, string url)
        {
            var err = txt?.ToLower()?.Trim();
            if (err == null || !shouldCheckForError( url))
                return false;
            var bytes = Encoding.Unicode.GetBytes(err);
            var lowerCaseASCII = Encoding.ASCII.GetString(bytes).ToLower();
            var lowerCaseUTF8 = Encoding.UTF8.GetString(bytes).ToLower();

            if (err.StartsWith(htmlTag) || lowerCaseASCII.StartsWith(htmlTag) || lowerCaseUTF8.StartsWith(htmlTag)
            || err.StartsWith(doctypeHtmlTag) || lowerCaseASCII.StartsWith(doctypeHtmlTag) || lowerCaseUTF8.StartsWith(doctypeHtmlTag))
            {
                // The rest of the stream is re-decoded with whichever reading matched, so the page
                // shows readable text. The first line is shown lower-cased.
                var txt1 = reader.ReadToEnd();
                if (err.StartsWith(htmlTag) || err.StartsWith(doctypeHtmlTag))
                {
                    txt1 = err + txt1;
                } else if(lowerCaseASCII.StartsWith(htmlTag) || lowerCaseASCII.StartsWith(doctypeHtmlTag))
                {
                    bytes = Encoding.Unicode.GetBytes(txt1);
                    txt1 = lowerCaseASCII + Encoding.ASCII.GetString(bytes);
                } else if (lowerCaseUTF8.StartsWith(htmlTag) || lowerCaseUTF8.Contains(doctypeHtmlTag))
                {
                    bytes = Encoding.Unicode.GetBytes(txt1);
                    txt1 = lowerCaseUTF8 + Encoding.UTF8.GetString(bytes);
                }
                await App.INSTANCE.ShowErrorAndWait(txt1, true, "message_title", default(Color), true);
                await App.INSTANCE.ShowErrorAndWait("Error while trying to download file from URL:\n" + url);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only the first line decides the result. Exceptions are swallowed and yield false.
        /// </summary>
        public static async Task<bool> ContentHasError(HttpContent content, string uriString)
        {
            try
            {
                if (!shouldCheckForError(uriString))
                    return false;
                var stream = await content.ReadAsStreamAsync();
                using (BufferedStream bstream = new BufferedStream(stream))
                using (StreamReader reader = new StreamReader(bstream, Encoding.Unicode))
                {
                    string line;
                    bool saveOrigin = true;
                    while ((line = reader.ReadLine()) != null)
                    {
                        if (saveOrigin)
                            if (await ShowErrorIfHtml(reader, line, uriString))
                                return true;
                        saveOrigin = false;
                    }
                }
            }
            catch (Exception)
            {
            }

            return false;
        }

        static string companyCodeName { get { return "CompanyCode"; }  }
        static string languageCodeName { get { return "Accept-Language"; } }
        /// <summary>
        /// Falls back to "en-US" when no locale is set.
        /// </summary>
        static string localeName { get { return string.IsNullOrEmpty(Translate.Locale) ? "en-US": Translate.Locale; } }

        /// <summary>
        /// Sets the company code and Accept-Language on the client's default headers. An empty
        /// company code removes that header.
        /// </summary>
        public static void AddAdditionHeaders(HttpClient client)
        {
            if (client == null)
                return;

            var cc = Connection.CurrentCompanyCode;
            addToHeader(client, companyCodeName, cc);
            addToHeader(client, languageCodeName, localeName);
        }
        /// <summary>
        /// Adds the headers to a single request. The company code is skipped when empty.
        /// </summary>
        public static void AddAdditionHeaders(HttpWebRequest request)
        {
            if (request == null)
                return;

            if (!string.IsNullOrEmpty( Connection.CurrentCompanyCode))
                request.Headers.Add(companyCodeName, Connection.CurrentCompanyCode);
            request.Headers.Add(languageCodeName, localeName);
        }

        /// <summary>
        /// Replaces any existing value for the header. An empty code leaves the header absent, so
        /// an existing "CompanyCode: A" with an empty code is removed.
        /// </summary>
        static void addToHeader(HttpClient client, string name, string code)
        {
            bool codeisempty = string.IsNullOrEmpty(code);
            if ( !client.DefaultRequestHeaders.Contains(name))
            {
                if (!codeisempty)
                    client.DefaultRequestHeaders.Add(name, code);
                return;
            }

            client.DefaultRequestHeaders.Remove(name);
            if (!codeisempty)
                client.DefaultRequestHeaders.Add(name, code);
        }

        public static int minIndex = "https://".Length;

        public static bool IsHtml(string err)
        {
            return !string.IsNullOrEmpty(err) && err.ToLower().Contains(@"<html");
        }


        /// <summary>
        /// Does nothing when ignoreConnectionError is set. During a file send a BadRequest is
        /// neither shown nor flagged. Other failures show HTML bodies as a warning and plain errors
        /// through the network-settings dialog, both with the reason phrase, and set HasFileError
        /// when a file was being sent.
        /// </summary>
        public static async Task ShowConnectionError(string error, string requestUri, bool ignoreConnectionError, bool isSendingFile, HttpResponseMessage response)
        {
            var ishtml = IsHtml(error);
            if (!ignoreConnectionError)
            {
                if (!isSendingFile || response.StatusCode != HttpStatusCode.BadRequest)
                {
                    if (ishtml)
                        await App.INSTANCE.ShowWarningAndWait(error, response.ReasonPhrase, true);
                    else
                        CheckNetworkSettings.ShowConnectionError(requestUri, true, null, response.ReasonPhrase);

                    if (isSendingFile)
                        WebServiceClient.HasFileError = true;
                }
            }
        }
    }
}
