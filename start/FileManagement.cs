using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using PriraLix.MobileErp.Models;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Processing;

namespace PriraLix.MobileErp.Start
{
    /// <summary>
    /// The app's files in the data folder: files/ (stored files), temp/, logs/ (logs and the
    /// files added to a bug report), crash/, imagecache/, editor/ and downloads/. Sharing, mail and
    /// opening in another app print what the user would see.
    /// </summary>
    public class FileManagement : IFileManagement
    {
        /// <summary>
        /// Directory.CreateDirectory returns an existing folder untouched, so the returned path
        /// exists after every call; e.g. folder("temp") gives DataFolder/temp.
        /// </summary>
        static string folder(string name) => Directory.CreateDirectory(Path.Combine(Program.DataFolder, name)).FullName;

        static string local(string file) => file != null && file.StartsWith("file://") ? new Uri(file).LocalPath : file;

        static string uniqueIn(string dir, string uri, string preferredName)
        {
            // Path.GetFileName keeps only the last segment of preferredName, so the file stays in
            // dir. For an attachment URI the whole URI goes to getUriExtension; for any other URI
            // the query string is cut off first, and with no URI there is no extension.
            var name = !string.IsNullOrEmpty(preferredName) ? Path.GetFileName(preferredName)
                : Guid.NewGuid().ToString("N") + (uri == null ? "" : WebServiceClient.getUriExtension(uri.Contains("/attachment?") ? uri : uri.Split('?')[0]));
            var path = Path.Combine(dir, name);
            // The counter is always applied to the original name: if "report.zip" and
            // "report(1).zip" both exist, the result is "report(2).zip".
            for (int i = 1; File.Exists(path); i++)
                path = Path.Combine(dir, $"{Path.GetFileNameWithoutExtension(name)}({i}){Path.GetExtension(name)}");
            return path;
        }

        /// <summary>
        /// Each read goes through folder(), so files/ comes back after RemoveStoredFiles deletes
        /// it.
        /// </summary>
        public string FilesPath => folder("files");

        public string LogsPath => folder("logs");

        public string ImageCacheDir => folder("imagecache");

        public bool ExternalMemoryIssue => false;

        public DateTime DeviceCurrentTime => DateTime.Now;

        /// <summary>
        /// With neither argument, the name is a bare GUID with no extension.
        /// </summary>
        public string NewFileName(string uri = null, string preferredName = null) => uniqueIn(FilesPath, uri, preferredName);

        public string TempFileName(string uri = null, string preferredName = null) => uniqueIn(folder("temp"), uri, preferredName);

        public byte[] GetFileBytes(string filename) => File.ReadAllBytes(local(filename));

        public string StoreFile(string srcPath)
        {
            // srcPath acts as the URI, so the new name takes the source's extension; the copy does
            // not overwrite, which is fine because uniqueIn picked a free name.
            var path = NewFileName(srcPath);
            File.Copy(local(srcPath), path);
            return path;
        }

        /// <summary>
        /// Overwrites the destination. Failures go to the current log and come back as false
        /// instead of an exception.
        /// </summary>
        public bool StoreFile(string sourcePath, string destinationPath)
        {
            try
            {
                File.Copy(local(sourcePath), local(destinationPath), true);
                return true;
            }
            catch (Exception e)
            {
                AddErrorToLog(e.ToString());
                return false;
            }
        }

        /// <summary>
        /// Only files directly in temp/ are deleted; folders such as the report_ folders stay.
        /// </summary>
        public void CleanTempFiles()
        {
            foreach (var f in Directory.GetFiles(folder("temp")))
                File.Delete(f);
        }

        public void RemoveStoredFiles(bool fullClean = false)
        {
            // The path properties create their folder before returning it, so Directory.Delete
            // always finds the folder here.
            Directory.Delete(FilesPath, true);
            if (fullClean)
            {
                Directory.Delete(ImageCacheDir, true);
                Directory.Delete(folder("temp"), true);
            }
        }

        public Task<bool> OpenFile(string file, string preferedAppName = null)
        {
            Console.WriteLine("open file: " + file);
            // Opens nothing; the result only tells whether the file exists.
            return Task.FromResult(File.Exists(local(file)));
        }

        public void InstallFile(string file) => Console.WriteLine("install: " + file);

        /// <summary>
        /// A missing file gives 0, the same as an empty file.
        /// </summary>
        public long GetFileSize(string file) => File.Exists(local(file)) ? new FileInfo(local(file)).Length : 0;

        public void DeleteFile(string path) => File.Delete(local(path));

        public void SaveStream(Stream stream, string file)
        {
            // File.Create empties an existing file first. The copy starts at the stream's current
            // position, and the stream is left open for the caller.
            using (var f = File.Create(local(file)))
                stream.CopyTo(f);
        }

        public void SaveDummyImageToFile(string file) => File.WriteAllBytes(local(file), GetDummyImage());

        /// <summary>
        /// A white picture of one pixel, in PNG.
        /// </summary>
        public byte[] GetDummyImage()
        {
            using (var image = new Image<SixLabors.ImageSharp.PixelFormats.Rgba32>(1, 1, Color.White))
            using (var ms = new MemoryStream())
            {
                image.SaveAsPng(ms);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Writes a JPEG of at most maxSize bytes (twice that with doubleSize), shrinking the
        /// picture by a quarter until it fits.
        /// </summary>
        public bool CompressBitmap(string file, string outFile, int maxSize, bool doubleSize = false)
        {
            try
            {
                // long keeps the doubled limit from overflowing when maxSize is above half of
                // int.MaxValue.
                long limit = doubleSize ? 2L * maxSize : maxSize;
                using (var image = Image.Load(local(file)))
                {
                    while (true)
                    {
                        // The output is rewritten on each pass, so the file on disk is always the
                        // latest, smallest attempt.
                        image.SaveAsJpeg(local(outFile));
                        // The loop also ends, returning true, once either side is below 16 pixels,
                        // even if the file is still over the limit.
                        if (GetFileSize(outFile) <= limit || image.Width < 16 || image.Height < 16)
                            return true;
                        // Integer arithmetic on each pass: 1000x800 becomes 750x600, then 562x450,
                        // then 421x337.
                        image.Mutate(i => i.Resize(image.Width * 3 / 4, image.Height * 3 / 4));
                    }
                }
            }
            catch (Exception e)
            {
                AddErrorToLog(e.ToString());
                return false;
            }
        }

        public async Task<Stream> ConvertToJpg(Stream stream, string extn)
        {
            var ms = new MemoryStream();
            using (var image = await Image.LoadAsync(stream))
                await image.SaveAsJpegAsync(ms);
            // Rewound so the caller reads from the start. The caller owns the returned stream; the
            // input stream is not disposed here.
            ms.Position = 0;
            return ms;
        }

        /// <summary>
        /// With addStactTrace, the stack of the code that calls this is appended after the error.
        /// </summary>
        public void AddErrorToLog(string error, bool addStactTrace = false) =>
            File.AppendAllText(Path.Combine(LogsPath, Logger.CurrentLogFileName), error + (addStactTrace ? "\n" + Environment.StackTrace : "") + "\n");

        /// <summary>
        /// Gathers the log files, this month's log of the database, the last messages (the
        /// user's description among them) under the given name and the databases into a folder
        /// of temp/, and zips it into reports/ when asked (callers empty temp/ before they copy
        /// the zip); returns the folder or the zip.
        /// </summary>
        public string CreateBugReportZip(bool for_export, string lastCrashesFileName, bool ignoreConnectionDB = false, bool createZip = true, bool ignoreDatabase = false)
        {
            // A new GUID folder on each call keeps two reports from sharing a folder.
            var dir = Directory.CreateDirectory(Path.Combine(folder("temp"), "report_" + Guid.NewGuid().ToString("N"))).FullName;
            foreach (var f in Directory.GetFiles(LogsPath))
                File.Copy(f, Path.Combine(dir, Path.GetFileName(f)));
            // Appended to the copy made above, so the report's log holds the current log followed
            // by the database log; the log in logs/ is unchanged.
            File.AppendAllText(Path.Combine(dir, Logger.CurrentLogFileName), Database.Log2File(true, null));
            if (lastCrashesFileName != null)
                File.WriteAllText(Path.Combine(dir, lastCrashesFileName), Logger.GetLastMessagesText());
            var databases = new List<string>();
            if (!ignoreDatabase)
                databases.Add("priralix.db3");
            if (!ignoreConnectionDB && Connection.IsActiveAndValid)
                databases.Add("db_" + Connection.ActiveConnection.Id + ".db3");
            // The main database is included unless ignoreDatabase is set, and the connection's
            // db_<Id>.db3 only while a connection is active; names with no file on disk are
            // skipped.
            foreach (var db in databases.Select(d => Path.Combine(Database.GetDBDirectory(), d)).Where(File.Exists))
                File.Copy(db, Path.Combine(dir, Path.GetFileName(db)));
            if (!createZip)
                return dir;
            // Logger.ZipFileName is numbered when a zip of that name is already in reports/.
            var zip = uniqueIn(folder("reports"), null, Logger.ZipFileName);
            ZipFile.CreateFromDirectory(dir, zip);
            // Only the zip remains; with createZip false the folder is returned and stays in
            // temp/.
            Directory.Delete(dir, true);
            return zip;
        }

        public Task SendReport(string filePath, string toEmail, string title, string newFileName = null)
        {
            Console.WriteLine($"mail: to {toEmail}, \"{title}\", attached {newFileName ?? filePath}");
            return Task.CompletedTask;
        }

        public Task DialPhoneNumber(string phoneNum)
        {
            // The number is kept in Program.Dialer before it is printed.
            Program.Dialer.Add(phoneNum);
            Console.WriteLine("dial: " + phoneNum);
            return Task.CompletedTask;
        }

        public void CopyFile(string from, string to) => File.Copy(local(from), local(to), true);

        public void DeleteLogs()
        {
            foreach (var f in Directory.GetFiles(LogsPath))
                File.Delete(f);
        }

        public bool CrashFileExist(string file) => File.Exists(Path.Combine(folder("crash"), file));

        /// <summary>
        /// Appends, so repeated calls for the same name add lines. ReadCrashFile throws for a
        /// missing file, so check with CrashFileExist first.
        /// </summary>
        public void CreateCrashFile(string fileName, string text) => File.AppendAllText(Path.Combine(folder("crash"), fileName), text + "\n");

        public void DeleteCrashFile(string fileName) => File.Delete(Path.Combine(folder("crash"), fileName));

        public string ReadCrashFile(string fileName) => File.ReadAllText(Path.Combine(folder("crash"), fileName));

        public string ReadCurrentLog() => GetFileText(Path.Combine(LogsPath, Logger.CurrentLogFileName));

        /// <summary>
        /// The phone's file picker hands over the files of the pictures folder.
        /// </summary>
        public Task<List<FileData>> PickFile() => Task.FromResult(Xamarin.Essentials.DeviceRequests.Files()
            .Select(f => new FileData { FileName = Path.GetFileName(f), FullPath = f, DataArray = File.ReadAllBytes(f), FileSize = new FileInfo(f).Length }).ToList());

        public Task SaveFileToLocalStorage(string fileSource, string title)
        {
            // The saved name is the title plus the source's extension, numbered if already taken
            // in downloads/.
            var path = uniqueIn(folder("downloads"), fileSource, title + Path.GetExtension(local(fileSource)));
            File.Copy(local(fileSource), path);
            Console.WriteLine("saved: " + path);
            return Task.CompletedTask;
        }

        public Task Share(string sourceURI, string title)
        {
            Console.WriteLine($"share: {title}: {sourceURI}");
            return Task.CompletedTask;
        }

        public Task ShareText(string title, string text)
        {
            Console.WriteLine($"share: {title}: {text}");
            return Task.CompletedTask;
        }

        public string CreateFileWithContent(string extention, string content = null, bool noUrlPath = false, byte[] binaryContent = null, string preferredName = null)
        {
            // extention is passed where uniqueIn expects a URI, so without preferredName the GUID
            // name gets its extension from it. Null content writes an empty file.
            var path = uniqueIn(folder("temp"), extention, preferredName);
            if (binaryContent != null)
                File.WriteAllBytes(path, binaryContent);
            else
                File.WriteAllText(path, content ?? "");
            return noUrlPath ? path : new Uri(path).AbsoluteUri;
        }

        public string CreateFileForExternalEditor(string connectionId, string table, string filename, string content)
        {
            // Null ids become empty segments, which Path.Combine skips, so the file then lands in
            // a shallower folder; an existing file of that name is overwritten.
            var path = Path.Combine(Directory.CreateDirectory(Path.Combine(folder("editor"), connectionId ?? "", table ?? "")).FullName, filename);
            File.WriteAllText(path, content);
            return path;
        }

        /// <summary>
        /// Read from (a picked file) or written to (a document made on the device, created
        /// when missing); others may open it meanwhile, as on the phone.
        /// </summary>
        public Stream CreateFileStream(string path) => File.Open(local(path), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);

        /// <summary>
        /// The copy in files/ when the device has one (an attachment not synced yet); else the
        /// path as given, which for a server file is then downloaded.
        /// </summary>
        public string GetLocalFilePath(string url)
        {
            // Only the file name part of url is looked up in files/.
            var path = Path.Combine(FilesPath, Path.GetFileName(local(url)));
            // For a URL that is not a server file, the files/ path is returned even when no file
            // is there.
            return File.Exists(path) || !WebServiceClient.IsServerFile(url) ? path : url;
        }

        public void RemoveAttachmentsFromLogs()
        {
            // Path.GetExtension includes the leading dot, and the comparison is exact and
            // case-sensitive.
            foreach (var f in Directory.GetFiles(LogsPath).Where(f => Path.GetExtension(f) != Logger.TxtFileFormat))
                File.Delete(f);
        }

        public void OpenExternalApp(string name) => Console.WriteLine("open app: " + name);

        public string GetFileText(string path, int lastLines = 0)
        {
            if (!File.Exists(local(path)))
                return string.Empty;
            var lines = File.ReadAllLines(local(path));
            // With 10 lines and lastLines 3, the first 7 are skipped; if lastLines is more than
            // the line count, Math.Max gives 0 and all lines are returned.
            return string.Join("\n", lastLines > 0 ? lines.Skip(Math.Max(0, lines.Length - lastLines)) : lines);
        }

        public void UpdateLastClientMessage(string text, bool isBugDescription = false, bool overrideFile = false)
        {
            var file = Path.Combine(LogsPath, Logger.LastClientMessagesFileName);
            // Each call adds one line; overrideFile replaces the whole file with it.
            text = (isBugDescription ? "Bug description: " : "") + text + "\n";
            if (overrideFile)
                File.WriteAllText(file, text);
            else
                File.AppendAllText(file, text);
        }

        /// <summary>
        /// Rooted paths such as "/tmp/a" also count as file URLs.
        /// </summary>
        public bool IsFileUrl(string url) => url != null && (url.StartsWith("file:") || Path.IsPathRooted(url));

        /// <summary>
        /// One window only on this machine: no second instance is opened.
        /// </summary>
        public Task<bool> OpenNewInstance(string id) => Task.FromResult(false);

        public void CreateLogsDirectory() => folder("logs");

        public string GetTempUrl(string url) => url;

        /// <summary>
        /// Forces a full collection on every call, whatever memory is in use.
        /// </summary>
        public void CallGCIfNoMemory() => GC.Collect();
    }
}
