/*
 * Records messages, exceptions and crash markers, and packages and sends bug reports. Log entries
 * are stamped with the device time and stored in the database. If storing an exception fails
 * during a crash, a crash file written through the file management service takes its place. On the
 * next start, SendCrashReport finds that file, moves its text into the log, counts the crash in
 * preferences and offers to send a report. SendBugReport zips data and uploads it, retries with a
 * smaller archive, and finally offers to send the archive as an attachment.
 */
using PriraLix.MobileErp.Models;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using XamSvg.XamForms;

namespace PriraLix.MobileErp {
    [BasicCommand]
    public static class Logger {
        private const string crashFileName = "crash.txt";
        public const string LogFileName = "logFile_";
        public const string ZipFileName = "report.zip";
        public static readonly string LastClientMessagesFileName = "LastClientMessagesFileName.txt";
        private const string crashFileContent = "Notice: in previous use app has crashed";
        private const string errorDescriptionTitle = "*****************   Error description     ********************\n";
        private const string userMessageSeparator = "User's message:\n";
        /// <summary>
        /// Window width, in characters, used by addEntersToText when breaking long text into lines.
        /// </summary>
        private const int sliceNumber = 60;
        public const string TxtFileFormat = ".txt";
        private const string logFileFormat = "yyyyMM";
        public const string LogFilesDirectoryName = "logs";
        private const string messageTimeFormat = "dd/MM/yyyy HH:mm:ss";
        private const string timeStart = "*****************\t";
        /// <summary>
        /// addMessageToLog also uses this as its nesting limit.
        /// </summary>
        public const int logLastMinutes = 10;
        [BasicCommand]
        public static void AddBasicCommands() {
            // Both commands are registered as allowed in read-only mode.
            Command.BasicCommands["BugReport"] = new BaseCommandParameters((r) => SendBugReport(), allowed_in_read_only: true);
            Command.BasicCommands["ExportDB"] = new BaseCommandParameters((r) => ExportDB(), allowed_in_read_only: true);
        }
        private static IFileManagement _filemanager = null;
        private static IFileManagement filemanager {
            get {
                if (_filemanager == null) {
                    _filemanager = DependencyService.Get<IFileManagement>();
                }
                return _filemanager;
            }
        }

        /// <summary>
        /// Falls back in steps. First it writes to the database log and, for a crash, a plain crash
        /// marker. If that throws, it writes a crash file that carries the formatted exception. If
        /// that also throws, on Android only, it appends the text to a fixed file path and takes
        /// the time from DateTime.Now instead of the device time service. When crashed is false and
        /// the database write fails, nothing is written.
        /// </summary>
        public static void AddErrorToLog(Exception e, bool crashed = false) {
            try {
                Database.AddLog(nameof(Exception), AddTimeToMessage(FormatExceptionMessage(e)), true);
                if (crashed) {
                    filemanager.CreateCrashFile(crashFileName, crashFileContent);
                }
            } catch (Exception) {
                try {
                    if (crashed) {
                        filemanager.CreateCrashFile(crashFileName, $"{crashFileContent}\n{AddTimeToMessage(FormatExceptionMessage(e))})");
                    }
                } catch (Exception) {
                    if (Device.RuntimePlatform == Device.Android) {
                        string text = $"{crashFileContent}\n{AddTimeToMessage(FormatExceptionMessage(e), currentTime: DateTime.Now)})";
                        File.AppendAllText(Path.Combine("/data/user/0/com.priralix.mobile4erp.debug/files", crashFileName), text);
                    }
                }
            }
        }
        /// <summary>
        /// Depth of nested addMessageToLog calls currently in progress.
        /// </summary>
        private static int recursionCount = 0;

        public static void AddMessageToLog(string message, bool messageToUser = false, bool addCurentStackTrace = false, bool addInternalErrorMessage = false) {
            if (addInternalErrorMessage) {
                // Prepends a translated hint line above the caller's message.
                message = $"{Translate.getTranslation("internal_error_view_log")}\n{message}";
            }
            addMessageToLog(message, messageToUser, false, addCurentStackTrace);
        }

        private static void addMessageToLog(string message, bool messageToUser = false, bool isBugDescription = false, bool addCurentStackTrace = false) {
            recursionCount++;
            string output = AddTimeToMessage(message);
            // Beyond 10 nested calls, the message goes to the crash file instead of the database,
            // which ends the chain. The counter is decremented on both paths, so it returns to its
            // value before the call.
            if (recursionCount > logLastMinutes) {
                filemanager.CreateCrashFile(crashFileName, "Recursion while adding error to DB:\n" + message);
                recursionCount--;
                return;
            }
            // Bug descriptions are stored as Error entries and everything else as Message. A
            // requested stack trace is the current call stack, not an exception's.
            Database.AddLog(isBugDescription ? "Error" : "Message", output + (addCurentStackTrace ? "\n" + Environment.StackTrace : string.Empty), messageToUser);
            recursionCount--;
        }

        public static void AddCrashDescription(string description) {
            if (string.IsNullOrEmpty(description)) {
                return;
            }
            description = $"{userMessageSeparator}{addEntersToText(description)}";
            // isBugDescription is true here, so the user's text is stored as an Error entry
            // flagged for the user.
            addMessageToLog(description, true, true);
        }
        /// <summary>
        /// Inserts line breaks about every 60 characters, preferring to break after punctuation or
        /// whitespace. Example: 150 characters without punctuation get hard breaks after characters
        /// 60 and 120, and the last 30 characters stay unbroken.
        /// </summary>
        private static string addEntersToText(string description) {
            try {
                if (description == null || description.Length < sliceNumber) {
                    return description;
                }

                int startInd = 0;
                int endInd = sliceNumber;
                string output = description;

                // The loop runs only while a full 60-character window fits past the current start,
                // so the final partial slice is never broken.
                while (startInd < output.Length && endInd < output.Length) {
                    int result = findLastPunctuation(output.Substring(startInd, sliceNumber));
                    // A result of 0 or -1 gives a hard break at 60. Otherwise the newline goes
                    // just after the found character; for example, a comma at index 40 puts the
                    // newline at 41. The next window starts with that inserted newline at index 0,
                    // which on its own yields a hard break.
                    if (result <= 0) {
                        result = sliceNumber;
                    } else {
                        result += 1;
                    }
                    output = output.Insert(startInd + result, "\n");
                    startInd = startInd + result;
                    endInd = startInd + sliceNumber;
                }
                return output;
            } catch (Exception e) {
                AddErrorToLog(e);
                return description;
            }
        }

        /// <summary>
        /// Set while SendBugReport retries after one of its own exceptions, so a second exception
        /// returns instead of recursing again. It is also passed into each archive it creates.
        /// </summary>
        private static bool internalBugReport = false;

        /// <summary>
        /// Scans from the end for punctuation or whitespace, skipping periods, underscores and
        /// double quotes. Returns the index found, or -1 when there is none or the string is empty.
        /// </summary>
        private static int findLastPunctuation(string str) {
            if (string.IsNullOrEmpty(str)) {
                return -1;
            }
            for (int i = str.Length - 1; i >= 0; i--) {
                var ch = str[i];
                if (char.IsPunctuation(ch) || char.IsWhiteSpace(ch)) {
                    if (ch != '.' && ch != '_' && ch != '\"') {
                        return i;
                    }
                }
            }
            return -1;
        }
        public static void AddDebugToLog(string message) {
            message = addEntersToText(message);
            string text = AddTimeToMessage("**************************        Debug        **************************");
            text = text + message + "\n";
            // Debug text goes to the file manager's log, not the database.
            filemanager.AddErrorToLog(text, false);
        }
        public static string FormatExceptionMessage(Exception e, int depth = 0) {
            // Formats at most eight levels of the exception chain (depths 0 to 7). Deeper inner
            // exceptions are left out.
            if (e == null || depth > 7) {
                return string.Empty;
            }
            string exceptionMessage = "\r\n*******************************\r\nMessage:\r\n" + e.Message +
                "\r\nStack Trace:\r\n" + e.StackTrace + "\r\n" +
                (e.InnerException != null ? "Inner Exception:\r\n" + FormatExceptionMessage(e.InnerException, depth + 1) : string.Empty) +
                "\r\n*******************************\r\n";
            return exceptionMessage;
        }
        public static string CurrentLogFileName {
            get {
                // File name is logFile_ followed by the UTC four-digit year and two-digit month,
                // then .txt.
                return $"{LogFileName}{DateTime.UtcNow.ToString(logFileFormat)}{TxtFileFormat}";
            }
        }
        public static string PreviousLogFileName {
            get {
                // Uses the previous UTC month, so in January the year rolls back to the prior
                // December.
                return $"{LogFileName}{DateTime.UtcNow.AddMonths(-1).ToString(logFileFormat)}{TxtFileFormat}";
            }
        }
        public static string BasicSystemInfo() {
            ISystemMethods methods = DependencyService.Get<ISystemMethods>();
            string time = "Never synchronized";
            if (Connection.IsActiveAndValid && !string.IsNullOrEmpty(Connection.ActiveConnection.SyncTimestamp)) {
                // SyncTimestamp is expected as yyyyMMddHHmmss, and a value in another format
                // throws out of this method.
                time = DateTime.ParseExact(Connection.ActiveConnection.SyncTimestamp, "yyyyMMddHHmmss", Translate.CurrentCulture).ToString("dd/MM/yy HH:mm:ss");
            }
            return $"Device Model: {methods.Model}\n" +
                $"Device Id: {methods.DeviceId}\n" +
                $"OS: {methods.OperatingSystem}, OS language: {methods.CurrentLocale()}\n" +
                $"Client version: {DependencyService.Get<ISystemMethods>().Version}, client language: {Translate.Locale}\n" +
                $"Active connection name: {(Connection.IsActiveAndValid ? Connection.ActiveConnection.Name : string.Empty)}\tConnection ID: {(Connection.IsActiveAndValid ? Connection.ActiveConnection.Id : string.Empty)}\n" +
                $"Last sync: {time}\n" +
                $"Manufacturer: {methods.Manufacturer}\n" +
                $"Screen size - Width: {methods.ScreenWidth} Height: {methods.ScreenHeight}\n" +
                $"Idiom: {Device.Idiom}" +
                (AdvancedSettings.IsBarcodeScanner ? "\nDefined as barcode scanner - separator: " + Preference.GetValue("BarcodeCharacter") : string.Empty) +
                $"\nCountry: {DependencyService.Get<ISystemMethods>().DeviceCountryCode}";
        }
        /// <summary>
        /// The whole flow runs inside Task.Run. show_warning decides whether the user is asked to
        /// confirm and which exceptions file name goes into the archive. It is also passed,
        /// inverted, to the connectivity check.
        /// </summary>
        public static async Task SendBugReport(bool show_warning = true) {
            string lastExceptionsFileName = null;
            await Task.Run(async () => {
                try {
                    if (await WebServiceClient.ErrorIfNotConnected(false, !show_warning)) {
                        return;
                    }
                    bool cancelled = show_warning;
                    if (cancelled) {
                        cancelled = !await App.INSTANCE.ShowCrashReportAndWait(Translate.getTranslation("send_bug_report_label") + "?", Translate.getTranslation("bug_report_description_hint"));
                    }
                    if (cancelled) {
                        // If the user declines, the attachments are removed from the logs and
                        // nothing is sent.
                        filemanager.RemoveAttachmentsFromLogs();
                        return;
                    }

                    lastExceptionsFileName = show_warning ? "service_call.txt" : "crash_report.txt";
                    Database.Checkpoint();

                    string zipDir = filemanager.CreateBugReportZip(false, lastExceptionsFileName, internalBugReport, false, false);
                    PopupMenu.ShowLoading("sending_bug_report_label".translateDictKey());
                    // Message display is off during the upload. The finally block turns it back on
                    // on every exit path.
                    App.INSTANCE.EnableShowMessage(false);
                    bool success = await WebServiceClient.uploadReport(zipDir, true);
                    // The archive directory is deleted whether or not the upload succeeded. The
                    // retry below builds a new archive.
                    Directory.Delete(zipDir, true);

                    if (success) {
                        PopupMenu.HideLoading();
                        await App.INSTANCE.ShowErrorAndWait("report_has_been_sent".translateDictKey(), true, "send_bug_report_label".translateDictKey());
                        internalBugReport = false;
                        return;
                    }

                    AddMessageToLog("Failed to send report, trying to send logs only");
                    // The second attempt repeats the archive call with its last argument set to
                    // true, which the log line above describes as logs only.
                    zipDir = filemanager.CreateBugReportZip(false, lastExceptionsFileName, internalBugReport, false, true);
                    App.INSTANCE.EnableShowMessage(true);
                    PopupMenu.HideLoading();
                    success = await WebServiceClient.uploadReport(zipDir, true);
                    if (success) {
                        App.INSTANCE.EnableShowMessage(true);
                        await App.INSTANCE.ShowErrorAndWait("report_has_been_sent".translateDictKey(), true, "send_bug_report_label".translateDictKey());
                        return;
                    }

                    App.INSTANCE.EnableShowMessage(true);
                    await App.ShowDisabledErrorsAsync();
                    PopupMenu.HideLoading();
                    // Last resort: if the user agrees, an archive is copied to a temp file and
                    // passed to the platform send call with a support recipient. Both files are
                    // then deleted.
                    if (await App.INSTANCE.ShowWarningAndWait(Translate.getTranslation("send_crash_report_by_email"), "warning_title", true, OkCancelMode.None)) {
                        string zipFile = filemanager.CreateBugReportZip(false, lastExceptionsFileName, internalBugReport, true, false);
                        string tempFile = filemanager.TempFileName(zipFile);
                        filemanager.CleanTempFiles();
                        filemanager.CopyFile(zipFile, tempFile);
                        filemanager.DeleteFile(zipFile);
                        await filemanager.SendReport(tempFile, "support@vendor.example", "Mobile4ERP bug report");
                        filemanager.DeleteFile(tempFile);
                    }
                } catch (Exception e) {
                    // A failure inside the recursive retry ends here without logging, which stops
                    // the recursion.
                    if (internalBugReport) {
                        return;
                    }
                    AddErrorToLog(e);
                    internalBugReport = true;
                    // The first failure is logged, then the report is retried as an automatic one
                    // with the guard flag set.
                    await SendBugReport(false);
                } finally {
                    App.INSTANCE.EnableShowMessage(true);
                }
                // Reached only when the try block runs to its end or the catch block finishes its
                // retry. The return statements above skip this line, so only the first success
                // branch clears the flag on its own.
                internalBugReport = false;
            });
        }

        public static string AddTimeToMessage(string message, string prefix = null, DateTime? currentTime = null) {
            prefix = string.IsNullOrEmpty(prefix) ? string.Empty : $"\t{prefix}\r\n";
            // Produces a header line with the time between star markers, an optional tab-indented
            // prefix line, then the message. IsTimeLine parses this header back.
            return $"{timeStart}{(currentTime ?? DependencyService.Get<IFileManagement>().DeviceCurrentTime).ToString(messageTimeFormat)}\t*************\r\n{prefix}{message}\r\n";
        }

        /// <summary>
        /// Returns DateTime.MinValue for any line that is not exactly such a header, including one
        /// with an unparseable time.
        /// </summary>
        public static DateTime IsTimeLine(string line) {
            if (!line.StartsWith(timeStart)) {
                return DateTime.MinValue;
            }
            line = line.Substring(timeStart.Length);
            string end = "\t*************";
            if (!line.EndsWith(end)) {
                return DateTime.MinValue;
            }
            try {
                // A null format provider means the current culture's formatting rules are used.
                return DateTime.ParseExact(line.Substring(0, line.Length - end.Length).Trim(), messageTimeFormat, null);
            } catch (Exception) {
                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// Does nothing unless a valid connection is active. The archive is copied to a temp name
        /// and the original is deleted before it goes to the send call with no recipient. On UWP,
        /// temp cleanup runs after sending instead of before.
        /// </summary>
        internal static async Task ExportDB() {
            if (Connection.IsActiveAndValid) {
                PopupMenu.ShowLoading(Translate.getTranslation("please_wait_label"));
                string zipFile = filemanager.CreateBugReportZip(true, null, false, true, false);
                string tempFile = filemanager.TempFileName(zipFile);
                if (Device.RuntimePlatform != Device.UWP) {//bug on Windows UWP, calling DeleteFile leads to system freeze
                    filemanager.CleanTempFiles();
                }
                filemanager.CopyFile(zipFile, tempFile);
                filemanager.DeleteFile(zipFile);
                string subject = $"Mobile4ERP debug data from {Connection.ActiveConnection.Login}";
                PopupMenu.HideLoading();
                await filemanager.SendReport(tempFile, string.Empty, subject);
                if (Device.RuntimePlatform == Device.UWP) {//bug on Windows UWP, calling DeleteFile leads to system freeze
                    filemanager.CleanTempFiles();
                }
            }
        }

        public static string GetLastMessagesText() {
            return Database.LastMinutesLog();
        }

        public static async Task SendCrashReport() {
            try {
                // The crash file is read and deleted before anything else, so later failures here
                // do not bring the prompt back on the next start.
                if (!filemanager.CrashFileExist(crashFileName)) {
                    return;
                }
                string content = filemanager.ReadCrashFile(crashFileName);
                filemanager.DeleteCrashFile(crashFileName);
                AddMessageToLog(content);
                // Increments the crashes preference, which counts from 0 when it is not yet set.
                Preference.UpdateValue("crashes", (Convert.ToInt32(Preference.GetValue("crashes", "0")) + 1).ToString());
                if (await App.INSTANCE.ShowCrashReportAndWait(Translate.getTranslation("crash_report_title"), Translate.getTranslation("crash_report_label"))) {
                    await SendBugReport(false);
                }
            } catch (Exception e) {
                AddErrorToLog(e);
            }
        }
    }
}
