/*
 * Contract for the platform file layer. It covers naming, storing, copying, reading and deleting
 * files; cleaning temp and stored files; logs and crash files; bug-report zips; and sharing,
 * opening and picking files. It also handles image compression and conversion and a few device
 * actions such as dialing. Most members pass paths or URLs as plain strings. Opening, picking,
 * sharing, sending and dialing return Task, while most other members are synchronous.
 */
using PriraLix.MobileErp.Models;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace PriraLix.MobileErp
{
	public interface IFileManagement
    {
        /// <summary>
        /// Both name generators take an optional uri and preferredName, each defaulting to null, so
        /// either can be left out.
        /// </summary>
        string NewFileName(string uri = null, string preferredName = null);
        string TempFileName(string uri = null, string preferredName = null);

        byte[] GetFileBytes(string filename);
        string StoreFile(string srcPath);

		/// <summary>
		/// The second StoreFile overload takes an explicit destination and returns bool, while the
		/// first takes only a source and returns a string.
		/// </summary>
		bool StoreFile(string sourcePath, string destinationPath);

		void CleanTempFiles();
        
        /// <summary>
        /// fullClean defaults to false, so a call without arguments selects the non-full variant.
        /// </summary>
        void RemoveStoredFiles(bool fullClean = false);
        Task<bool> OpenFile(string file, string preferedAppName = null);

        void InstallFile(string file);

		long GetFileSize(string file);

		void DeleteFile(string path);

        void SaveStream(Stream stream, string file);

        void SaveDummyImageToFile(string file);
        byte[] GetDummyImage();

        bool CompressBitmap(string file, string outFile ,int maxSize, bool doubleSize = false);
        void AddErrorToLog(string error, bool addStactTrace = false);
        /// <summary>
        /// Only for_export and lastCrashesFileName are required; the three other flags have
        /// defaults, and the result is a string.
        /// </summary>
        string CreateBugReportZip(bool for_export, string lastCrashesFileName, bool ignoreConnectionDB = false, bool createZip = true, bool ignoreDatabase = false);
        Task SendReport(string filePath, string toEmail, string title, string newFileName = null);

        Task DialPhoneNumber(string phoneNum);

        void CopyFile(string from, string to);
        
        void DeleteLogs();

        bool CrashFileExist(string file);

        void CreateCrashFile(string fileName, string text);

        void DeleteCrashFile(string fileName);

        string ReadCrashFile(string fileName);

        string ReadCurrentLog();

        System.DateTime DeviceCurrentTime { get; }
        Task<List<FileData>> PickFile();

        Task SaveFileToLocalStorage(string fileSource, string title);

        Task Share(string sourceURI, string title);

        Task ShareText(string title, string text);
        /// <summary>
        /// Content may be passed as text or as binaryContent, both optional like noUrlPath and
        /// preferredName, so only the extension must be given.
        /// </summary>
        string CreateFileWithContent(string extention, string content = null, bool noUrlPath = false, byte[] binaryContent = null, string preferredName = null);

        string CreateFileForExternalEditor(string connectionId, string table, string filename, string content);

        Stream CreateFileStream(string path);
        
        bool ExternalMemoryIssue { get; }

        string FilesPath { get; }

        string GetLocalFilePath(string url);

        string LogsPath { get; }

        void RemoveAttachmentsFromLogs();

        void OpenExternalApp(string name);

        string GetFileText(string path, int lastLines = 0);

        void UpdateLastClientMessage(string text, bool isBugDescription = false, bool overrideFile = false);

        bool IsFileUrl(string url);

        Task<bool> OpenNewInstance(string id);

        void CreateLogsDirectory();
        string ImageCacheDir { get; }

        string GetTempUrl(string url);
        void CallGCIfNoMemory();
        /// <summary>
        /// Takes a stream with its extension and returns a new Stream asynchronously.
        /// </summary>
        Task<Stream> ConvertToJpg(Stream stream , string extn);
    }
}
