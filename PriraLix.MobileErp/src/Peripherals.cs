/*
 * Turns media from the camera, gallery, file picker, image editor, signature pad or a shared file
 * path into attachment records on a record's attachment list, and also runs barcode scans and
 * copies picked files into the logs folder. The Camera, Gallery, FileExplorer and EditAttachment
 * commands registered in Command.BasicCommands pick media, optionally send it through the image
 * editor, then call addAttachment, or for shared files AddSharedAttachment. Those copy the data to
 * temp files and check its size; oversized images are compressed on a pool thread. storePath then
 * opens an edit-only entry page prefilled with the file name and a numbered description. All state
 * is static and shared: Gallery, Camera and FileExplorer clear errorCompressingFile, the
 * background compression sets it, and storePath reads and clears it after the entry page closes.
 */
using System;
using Xamarin.Forms;
using Plugin.Media.Abstractions;
using System.Threading.Tasks;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Concurrent;
using Xamarin.Essentials;
using PriraLix.MobileErp.Models;

namespace PriraLix.MobileErp
{
	[BasicCommand]
	public static class Peripherals
	{
		/// <summary>
		/// Dictionary keys, not display text: attachmentNameTitle is translated for the picker and
		/// name dialog titles, and attachmentPrefix is translated in getNewAttachmentName to build
		/// numbered descriptions.
		/// </summary>
		const string attachmentNameTitle = "attachment_choose_name_label";
		const string nameExistMessage = "name_exist_label";
		const string emptyTextErrorMessage = "text_is_empty_error_message";
		const string attachmentPrefix = "attachment_desc_prefix";

		/// <summary>
		/// Written from the compression task on a pool thread and read on the caller's side in
		/// storePath once the entry page closes, so its value depends on whether compression has
		/// finished by then.
		/// </summary>
		static bool errorCompressingFile = false;
		/// <summary>
		/// The Gallery commandname.
		/// </summary>
		internal const string GalleryCommandName = "Gallery";
		/// <summary>
		/// Used both as the registration key and by IsFileExplorerCommandName, so the two always
		/// agree.
		/// </summary>
		const string explorerCommandName = "FileExplorer";

		[BasicCommand]
		public static void AddBasicCommands()
		{
			// The indexer replaces any existing entry with the same key; each lambda calls its
			// command with the default checkIsEditor of false and no title.
			Command.BasicCommands["Camera"] = new BaseCommandParameters(r => Camera(r), true, false);
			Command.BasicCommands[GalleryCommandName] = new BaseCommandParameters(r => Gallery(r), true, false);
			Command.BasicCommands[explorerCommandName] = new BaseCommandParameters(r => FileExplorer(r), true, false);
			Command.BasicCommands["EditAttachment"] = new BaseCommandParameters(r => EditAttachment(r), false, false);
		}

		internal static bool IsGalleryCommandName(Command cmd)
		{
			// Calling Equals on the constant makes a null command or a null name give false
			// instead of throwing; the comparison is case-sensitive.
			return GalleryCommandName.Equals(cmd?.Name);
		}

		internal static bool IsFileExplorerCommandName(Command cmd)
		{
			return explorerCommandName.Equals(cmd?.Name);
		}

		private static bool UseNewScanner => true;

		/// <summary>
		/// Set while a scan is running, so a second BarcodeScan call returns at once.
		/// </summary>
		static bool scanDisabled;

		public static async Task<string> BarcodeScan()
		{
			try
			{
				// null here means a scan is already running, while string.Empty means the
				// permission was denied or the scan threw.
				if (scanDisabled)
				{
					return null;
				}
				scanDisabled = true;

				if (!await PermissionsCheck.CheckCameraPermissionAsync())
				{
					scanDisabled = false;
					return string.Empty;
				}

				var resultText = "";
				var pageModel = new ScannerPageModel("Barcode scan");

				// The scanner page's result is cast with as, so a non-string result becomes null;
				// without that page the platform picker scans instead.
				if (ScannerPageView.IsAvailable())
				{
					resultText = await pageModel.Present() as string;
				}
				else
				{
					resultText = await App.INSTANCE.PhotoPicker.ScanBarcode();
				}

				if (!string.IsNullOrEmpty(resultText))
				{
					// The notification is raised only for a non-empty result, so a cancelled scan
					// stays silent.
					NotificationsViewModel.MakeNotification(true);
				}

				scanDisabled = false;
				return resultText;
			}
			catch (Exception)
			{
				return string.Empty;
			}
			finally
			{
				// Clears the flag on every exit path, including the exception path.
				scanDisabled = false;
			}
		}


		public static async Task Gallery(Record r, bool checkIsEditor = false, string title = null)
		{
			// Registered commands can be called with a null record; it is logged and the user sees
			// the translated error instead of an exception.
			if (r == null)
			{
				Logger.AddMessageToLog("Trying to execute gallery command with null record", true, false, true);
				await showCommandNullReferenceError();
				return;
			}

			// Cleared so that a compression failure left over from an earlier command does not
			// make storePath delete this command's record.
			errorCompressingFile = false;
			if (!App.INSTANCE.PhotoPicker.IsPhotoGalleryAvailable)
			{
				App.INSTANCE.ShowError("no_gallery_err".translateDictKey());
				return;
			}
			// Only cancellation is caught here; any other exception reaches the caller.
			try
			{
				await pickMultipleMedia(r, attachmentPrefix, checkIsEditor, title);
			}
			catch (OperationCanceledException) // cancel was pressed.
			{
			}
		}


		/// <summary>
		/// Each picked item is attached in turn, and each one opens its own entry page through
		/// storePath before the next item starts.
		/// </summary>
		static async Task pickMultipleMedia(Record r, string prefix = attachmentPrefix,
		                                    bool checkIsEditor = false, string title = null)
		{
			if (!await PermissionsCheck.CheckPhotosPermissionAsync())
			{
				return;
			}

			// null means nothing was picked, so the loop is skipped.
			var mediaNames = await getMultipleMediaNames(r);
			if (mediaNames != null)
			{
				foreach (var media in mediaNames)
				{
					if (checkIsEditor)
					{
						// The wrapper only carries the path to the editor; if editing is
						// cancelled, the originally picked media, with its own stream, is attached
						// instead.
						var editedMedia = await editMediaFile(new MediaFile(media.Path, () => null), title);
						editedMedia = editedMedia ?? media;
						await addAttachment(r, editedMedia, prefix);
					}
					else
					{
						// Without the editor, a file stream is opened on the picked path when
						// addAttachment asks for it.
						await addMediaAttachment(r, media.Path, prefix);
					}
				}
			}
		}

		static async Task addMediaAttachment(Record r, string path, string prefix)
		{
			// The stream is created only when GetStream runs, and addAttachment disposes it
			// through its using block.
			var mediaInfo = new MediaFile(path, () => DependencyService.Get<IFileManagement>().CreateFileStream(path));
			await addAttachment(r, mediaInfo, prefix);
		}

		static async Task<IList<MediaFile>> getMultipleMediaNames(Record r)
		{
			return await DependencyService.Get<IPhotoPicker>().PickPhotosMulti(Translate.getTranslation(attachmentNameTitle));
		}

		/// <summary>
		/// Runs the picker on the main thread and waits for the result through a
		/// TaskCompletionSource. The Task is already complete when Result is read, so Result does
		/// not block. A picker that throws, e.g. when cancelled, fails the task with its exception.
		/// </summary>
		static async Task<MediaFile> pickMediaFileIOS(Record r, bool isCamera = false)
		{
			// The photos permission is checked even when isCamera is true; a denial yields null,
			// which addAttachment logs and ignores.
			if (!await PermissionsCheck.CheckPhotosPermissionAsync())
			{
				return null;
			}

			var returnTaskSource = new TaskCompletionSource<MediaFile>();
			Device.BeginInvokeOnMainThread(async () => {
				try
				{
					MediaFile photo;
					if (isCamera)
					{
						photo = await App.INSTANCE.PhotoPicker.TakePhoto();
					}
					else
					{
						photo = await App.INSTANCE.PhotoPicker.PickPhoto();
					}
					returnTaskSource.TrySetResult(photo);
				}
				catch (Exception e)
				{
					returnTaskSource.TrySetException(e);
				}
			});
			await returnTaskSource.Task;
			return returnTaskSource?.Task?.Result;
		}

		/// <summary>
		/// Calls the picker on the current thread with no permission check of its own; Camera has
		/// already checked the camera permission, and picker exceptions reach Camera's catch
		/// blocks.
		/// </summary>
		static async Task<MediaFile> pickMediaFileExceptIOS(Record r, bool isCamera = false)
		{
			MediaFile photo;
			if (isCamera)
			{
				photo = await App.INSTANCE.PhotoPicker.TakePhoto();
			}
			else
			{
				photo = await App.INSTANCE.PhotoPicker.PickPhoto();
			}
			return photo;
		}

		/// <summary>
		/// Camera captures and other files use different prefix keys, so getNewAttachmentName
		/// numbers the two series separately.
		/// </summary>
		static string getMediaPrefix(bool isCamera)
		{
			return isCamera ? "camera_desc_prefix" : attachmentPrefix;
		}

		/// <summary>
		/// Used by Camera on iOS, where the picker must run through pickMediaFileIOS; a null photo
		/// passes through editMediaFile unchanged and is then dropped by addAttachment.
		/// </summary>
		static async Task pickMediaFile(Record r, bool isCamera = false, bool checkIsEditor = false, string title = null)
		{
			MediaFile photo;
			if (Device.RuntimePlatform == Device.iOS)
			{
				photo = await pickMediaFileIOS(r, isCamera);
			}
			else
			{
				photo = await pickMediaFileExceptIOS(r, isCamera);
			}
			if (checkIsEditor)
			{
				var editedPhoto = await editMediaFile(photo, title);
				photo = editedPhoto ?? photo;
			}
			await addAttachment(r, photo, getMediaPrefix(isCamera));
		}


		/// <summary>
		/// Android and other non-iOS camera path through MediaPicker; a null capture means the user
		/// cancelled, so nothing is stored.
		/// </summary>
		static async Task capturePhoto(Record r, bool checkIsEditor = false, string title = null)
		{
			var mf = await capturePhoto();
			if (checkIsEditor)
			{
				var editedPhoto = await editMediaFile(mf, title);
				mf = editedPhoto ?? mf;
			}
			if (mf != null)
			{
				await addAttachment(r, mf, getMediaPrefix(true));
			}
		}


		private static async Task<MediaFile> capturePhoto()
		{
			// MediaPicker is called directly on the main thread; from any other thread the call is
			// marshalled there first.
			var photo = App.IsMainThread ? await MediaPicker.CapturePhotoAsync() :
			                            /* On iOS there is issue when used is not on main thread */
			                            await MainThread.InvokeOnMainThreadAsync(async () => await MediaPicker.CapturePhotoAsync());

			if (photo == null || string.IsNullOrEmpty(photo.FullPath))
			{
				return null;
			}

			// The stream is opened once here, and the factory returns that same instance;
			// addAttachment disposes it.
			var src = await photo.OpenReadAsync();
			return new MediaFile(photo.FullPath, () => src);
		}

		public static async Task Camera(Record r, bool checkIsEditor = false, string title = null)
		{
			if (r == null)
			{
				Logger.AddMessageToLog("Trying to execute camra command with null record", true, false, false);
				await showCommandNullReferenceError();
				return;
			}

			errorCompressingFile = false;

			try
			{
				if (!await PermissionsCheck.CheckCameraPermissionAsync())
				{
					return;
				}
				if (!App.INSTANCE.PhotoPicker.IsCameraAvailable)
				{
					App.INSTANCE.ShowError("no_camera_err".translateDictKey());
					return;
				}

				// iOS goes through the plugin picker; other platforms capture through MediaPicker.
				if (Device.RuntimePlatform == Device.iOS)
				{
					await pickMediaFile(r, true, checkIsEditor, title);
				}
				else
				{
					await capturePhoto(r, checkIsEditor, title);
				}
			}
			catch (OperationCanceledException) // cancel was pressed.
			{
			}
			catch (Exception e)
			{
				// Unexpected failures are shown, and the command waits until the user dismisses
				// the message.
				await App.INSTANCE.ShowExceptionAndWait(e);
			}
		}

		public static async Task EditAttachment(Record r, string title = null)
		{
			if (r == null)
			{
				Logger.AddMessageToLog("EditAttachment: record is null");
				return;
			}
			var fm = DependencyService.Get<IFileManagement>();
			// Takes the first field flagged as a URL; a value that is not a string gives null and
			// ends the command below.
			var url = r.Fields?.FirstOrDefault(a => a?.IsUrl ?? false)?.FieldValue as string;

			if (string.IsNullOrEmpty(url))
			{
				Logger.AddMessageToLog($"EditAttachment: url is empty for record: {r?.TableName}");
				return;
			}
			// A new record's file is still local under FilesPath; for a saved record the file is
			// downloaded first.
			var tempFile = r.IsNewRecord ? Path.Combine(fm.FilesPath, url) : await App.INSTANCE.downloadFile(title, url);
			if (string.IsNullOrEmpty(tempFile))
			{
				Logger.AddMessageToLog($"EditAttachment: can't download file: {url}, for record: {r?.TableName}");
				return;
			}
			if (!FileIsImage(tempFile))
			{
				Logger.AddMessageToLog($"EditAttachment: cant edit not image file: {tempFile}, for record: {r?.TableName}");
				await App.INSTANCE.ShowErrorAndWait("not_image_error".translateDictKey());
				return;
			}
			var editedImage = await editMediaFile(new MediaFile(tempFile, null), title);

			if (editedImage != null)
			{
				// For a new record, the edited image overwrites the local file, so the record
				// keeps its URL; for a saved record, the edit is added as a new attachment with
				// the camera prefix instead of replacing the old one.
				if (r.IsNewRecord)
				{
					fm.CopyFile(editedImage.Path, tempFile);
					editedImage.Dispose();
				}
				else
				{
					await addAttachment(r, editedImage, getMediaPrefix(true));
				}
			}
		}

		/// <summary>
		/// Returns null when there is nothing to edit or the editor returns no path; in that case
		/// the input media is left open so the caller can still attach it.
		/// </summary>
		static async Task<MediaFile> editMediaFile(MediaFile media, string title)
		{
			if (media == null || string.IsNullOrEmpty(media.Path))
			{
				return null;
			}
			var result = await new ImageEditorPage(media.Path, title).Present();
			var path = result as string;

			// If the editor page is still the current view model after it returns, navigation goes
			// back so the caller continues from the previous page.
			if (App.INSTANCE.CurrentViewModel is ImageEditorViewModel)
			{
				await App.INSTANCE.NavigateBack();
			}

			if (string.IsNullOrEmpty(path))
			{
				return null;
			}

			// Only on success is the input disposed; the new stream is opened at once, and the
			// factory hands back that instance.
			media.Dispose();
			var stream = DependencyService.Get<IFileManagement>().CreateFileStream(path);
			return new MediaFile(path, () => stream);
		}

		internal static async Task FileExplorer(Record r, bool checkIsEditor = false, string title = null)
		{
			if (r == null)
			{
				Logger.AddMessageToLog("Trying to execute FileExplorer command with null record", true, false, false);
				await showCommandNullReferenceError();
				return;
			}

			errorCompressingFile = false;
			var fileManager = DependencyService.Get<IFileManagement>();
			// Each picked file is copied into app storage. Images take the attachment path with
			// compression; other files are sized, placed under FilesPath and stored here.
			var storedFiles = await FilePicker.PickMultipleAsync();
			if (storedFiles != null && storedFiles.Count() > 0)
			{
				// Reset once per batch: the first oversized file may revalidate the connection,
				// which sets the flag so later files in the batch skip the revalidation.
				shouldIgnoreValidate = false;
				foreach (var file in storedFiles)
				{
					// An invalid entry ends the whole batch; files already processed stay
					// attached.
					if (file == null || string.IsNullOrEmpty(file.FileName) || string.IsNullOrEmpty(file.FullPath))
					{
						Logger.AddMessageToLog("FileExplorer: file was not piked or error occured");
						break;
					}

					var fileName = await createInnerCopy(file);

					if (string.IsNullOrEmpty(fileName))
					{
						break;
					}

					// Tested on the copy's name, which createInnerCopy makes sure ends in the
					// source extension.
					if (FileIsImage(fileName))
					{
						if (checkIsEditor)
						{
							var editedImage = await editMediaFile(new MediaFile(fileName, () => null), title);
							if (editedImage != null)
							{
								await addAttachment(r, editedImage, attachmentPrefix);
							}
						}
						else
						{
							await addMediaAttachment(r, fileName, attachmentPrefix);
						}
					}
					else
					{
						// checkFile returns false only for an empty file; a file over the limit
						// gets the error message but is still stored.
						var checkSizeRes = await checkFile(fileManager.GetFileSize(fileName),
						                                   null,
						                                   file.FileName,
						                                   false,
						                                   FileIsImage(file.FileName),
						                                   shouldIgnoreValidate);
						if (!checkSizeRes)
						{
							break;
						}
						// Description is the file name up to the first dot, with a minimum length
						// of one: "report.v2.pdf" gives index 6 and "report"; "notes" gives -1,
						// clamped to 1, so "n"; ".env" gives 0, clamped to 1, so ".".
						var endOfExt = file.FileName.IndexOf('.');
						endOfExt = endOfExt <= 1 ? 1 : endOfExt;
						var recList = await createValidRecordList(r);
						if (recList == null)
						{
							break;
						}

						// Contains is a substring test: a copy already under FilesPath is used in
						// place, and otherwise it is copied there under the same file name.
						var newPath = fileName.Contains(fileManager.FilesPath) ? fileName :
						              Path.Combine(fileManager.FilesPath, Path.GetFileName(fileName));

						if (!fileName.Contains(fileManager.FilesPath))
						{
							fileManager.CopyFile(fileName, newPath);
						}
						await storePath(recList, true, newPath, file.FileName.Substring(0, endOfExt));
					}
				}
			}

		}

		/// <summary>
		/// Copies the picked file into a temp file named by the file manager and returns that path,
		/// or null when there is no source path.
		/// </summary>
		static async Task<string> createInnerCopy(FileResult f)
		{
			if (f == null || string.IsNullOrEmpty(f.FullPath))
			{
				return null;
			}
			var fileManager = DependencyService.Get<IFileManagement>();

			var ext = WebServiceClient.getUriExtension(f.FileName);
			var fileName = fileManager.TempFileName(null, f.FileName);
			// Appends the source extension only if the temp name does not already end with it,
			// ignoring case, so FileIsImage and the compressor see the real type.
			if (!fileName.EndsWith(ext, StringComparison.InvariantCultureIgnoreCase))
			{
				fileName += ext;
			}
			var stream = await f.OpenReadAsync();
			fileManager.SaveStream(stream, fileName);
			return fileName;
		}

		static async Task showCommandNullReferenceError()
		{
			await App.INSTANCE.ShowErrorAndWait(Translate.getTranslation("command_reference_is_null"));
		}

		/// <summary>
		/// Copies picked files into the logs directory under their own file names; on iOS only the
		/// gallery source is allowed.
		/// </summary>
		internal static async Task AddFileToLogs(bool isGallery = false)
		{
			if (Device.RuntimePlatform == Device.iOS && !isGallery)
			{
				return; // icorrect handling of file picker in IOS if picker source is file manager
			}

			var fileManager = DependencyService.Get<IFileManagement>();
			fileManager.CreateLogsDirectory();
			var file = string.Empty;

			if (isGallery)
			{
				var media = await getMultipleMediaNames(null);
				if (media != null)
				{
					foreach (var m in media)
					{
						if (m == null || string.IsNullOrEmpty(m.Path))
						{
							Logger.AddMessageToLog("AddFileToLogs: Error occured while media file pick" + (m == null ? ". File is Null" : $". Path is: {m?.Path}"));
							// The first invalid entry stops the copy; files already copied stay in
							// the logs folder.
							return;
						}
						file = m.Path;
						var logFile = Path.Combine(fileManager.LogsPath, Path.GetFileName(file));
						fileManager.CopyFile(file, logFile);
					}
				}
			}
			else
			{
				var storedFiles = await FilePicker.PickMultipleAsync();
				if (storedFiles != null)
				{
					foreach (var f in storedFiles)
					{
						if (f == null || string.IsNullOrEmpty(f.FileName) || string.IsNullOrEmpty(f.FullPath))
						{
							Logger.AddMessageToLog("AddFileToLogs: Error occured while any file pick" +
							                       (f == null ? ". File is Null" : string.IsNullOrEmpty(f.FileName) ? ". File name is empty" : $". Path is: {f?.FullPath}"));
							return;
						}
						// Non-gallery files are first copied into app storage, and that copy is
						// then copied into the logs folder.
						file = await createInnerCopy(f);
						var logFile = Path.Combine(fileManager.LogsPath, Path.GetFileName(file));
						fileManager.CopyFile(file, logFile);
					}
				}
			}
		}

		/// <summary>
		/// Lowercase with a leading dot; FileIsImage lowercases the name first, so ".JPG" matches
		/// ".jpg".
		/// </summary>
		public static readonly string[] ImageTypes = new[] { ".gif", ".png", ".bmp", ".jpg", ".jpeg", ".heic" };

		public static bool FileIsImage(string name)
		{
			var f = name?.ToLower();
			var ext = WebServiceClient.getUriExtension(f);
			// The check is exact against the list: ".jpeg" matches but ".tif" does not, and a null
			// or empty name gives false.
			return !string.IsNullOrEmpty(f) && ImageTypes.Any((imgType) => ext.Equals(imgType));
		}

		public static async Task<string> SaveSignature(Record r, System.IO.Stream signature, string extension, Command editPageCmd = null, string attfilename=null)
		{
			// The fake path "a." plus the extension only gives addAttachment the extension. With
			// isImage false, a signature is never compressed; no name is asked for, and
			// attfilename, if given, becomes the destination file.
			return await addAttachment(r, new MediaFile("a." + extension, () => signature),
			                           "signature_desc_prefix", editPageCmd, false, false, attfilename);
		}

		public static string getNewAttachmentName(RecordList recList, string prefix_key)
		{
			var prefix = prefix_key.translateDictKey();
			var lastNum = 0;
			var maxNum = 0;
			// Example: with prefix "Photo" and descriptions "Photo 2", "Photo 7" and "Photo x",
			// the suffixes parse to 2, 7 and 0, because a failed TryParse sets 0. The maximum is
			// 7, so the result is "Photo 8"; an empty list gives "Photo 1".
			foreach (var n in recList.Items.Select((ListRecord r) => r.FileDesc?.FieldValue).Where((s) => s != null && s.ToString().StartsWith(prefix)))
			{
				int.TryParse(n.ToString().Substring(prefix.Length), out lastNum);
				maxNum = lastNum > maxNum ? lastNum : maxNum;
			}
			// A space is added only if the translated prefix does not already end with one.
			return prefix + (prefix.EndsWith(" ") ? "" : " ") + (maxNum + 1).ToString();

		}

		static bool nameExist(RecordList recList, string text)
		{
			// True when any description's string form equals text exactly, with case counted.
			var isExist = recList.Items.Select((ListRecord r) => r.FileDesc?.FieldValue).Where((s) => s != null && s.ToString().Equals(text));
			if (isExist == null || isExist.Count() == 0)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Non-image files get the connection limit, where 0 means no limit. Images get the
		/// configured limit, lowered to the connection limit when that is positive and smaller,
		/// with 25600 as the default when the result is not positive. Example: connection 10000 and
		/// config 50000 give 10000; connection 0 and config 0 give 25600.
		/// </summary>
		private static int getMaxFileSize(bool IsImage)
		{
			var maxFileSize = Connection.ActiveConnection?.MaxFileSize ?? 0;
			var maxOnConfig = AdvancedSettings.GetImageMaxFileSize;
			if (maxOnConfig > maxFileSize && maxFileSize > 0)
			{
				maxOnConfig = maxFileSize;
			}
			if (!IsImage)
			{
				return maxFileSize;
			}
			return maxOnConfig <= 0 ? 25600 : maxOnConfig;
		}

		internal static long ToKbytes(long size)
		{
			// Integer division truncates, so 1500 gives 1 and anything under 1024 gives 0.
			return size / 1024;
		}

		/// <summary>
		/// Returns false only for a non-positive size or for a missing stream when checkStream is
		/// true. The size limit is reported only for path-based calls, which pass no stream and
		/// checkStream false, and even then true is returned.
		/// </summary>
		private static async Task<bool> checkFile(long size, Stream stream, string fileName, bool checkStream = true,
		                                          bool isImage = false, bool ignoreValidate = false)
		{
			if (size <= 0 || (stream == null && checkStream))
			{
				await App.INSTANCE.ShowErrorAndWait(string.Format("invalid_file".translateDictKey(), fileName));
				return false;
			}
			int MAXFILESIZE = getMaxFileSize(isImage);
			if (stream == null && !checkStream && MAXFILESIZE > 0 && size > MAXFILESIZE)
			{
				await showErrorTooBigFile(fileName,
				                          ToKbytes(size),
				                          false,
				                          false,
				                          true,
				                          ignoreValidate);
			}
			return true;
		}

		/// <summary>
		/// Adds the shared attachment.
		/// </summary>
		/// <returns>the stored path, an empty string on error, or null if the attachment was not added</returns>
		/// <param name="rec">Rec.</param>
		/// <param name="url">URL.</param>
		/// <param name="editPageCmd">Edit page cmd.</param>
		/// <param name="askForName">If set to <c>true</c> ask for name.</param>
		internal static async Task<string> AddSharedAttachment(RecordList rec, string url, Command editPageCmd = null,
		                                                       bool askForName = true, bool isMultiFiles = false)
		{
			if (string.IsNullOrEmpty(url))
			{
				Logger.AddMessageToLog("Can not add attachment with empty url");
				return string.Empty;
			}
			var isImage = FileIsImage(url);
			var prefix = attachmentPrefix;

			try
			{
				var size = 0L;
				var manager = DependencyService.Get<IFileManagement>();
				var recList = rec;
				if (recList == null || manager == null)
				{
					return null;
				}

				// The source is copied to its destination first, so the record always points at a
				// file, even before any background compression overwrites it.
				var destinationFile = manager.NewFileName(url, Path.GetFileName(url));

				var tempFileIn = manager.TempFileName(url,Path.GetFileName(url));

				manager.CopyFile(url, destinationFile);

				size = manager.GetFileSize(destinationFile);

				int maxFileSize = getMaxFileSize(isImage);
				// isMultiFiles is passed as ignoreValidate, so a multi-file share does not
				// revalidate the connection for each oversized file.
				if (!(await checkFile(size, null, destinationFile, false, isImage, isMultiFiles)))
				{
					return null;
				}

				if (isImage)
				{
					if (maxFileSize > 0 && size > maxFileSize)
					{
						if (!(manager.GetFileSize(tempFileIn) > 0))
						{
							manager.CopyFile(destinationFile, tempFileIn);
						}
						var tempFileOut = manager.TempFileName(null, null) + WebServiceClient.getUriExtension(url);
						// The compression input is refreshed from the original file when it has
						// content, and otherwise from the destination copy.
						if (manager.GetFileSize(url) > 0)
						{
							manager.CopyFile(url, tempFileIn);
						}
						else
						{
							manager.CopyFile(destinationFile, tempFileIn);
						}
						// Compression is not awaited; the entry page opens while it runs, and the
						// compressed output later overwrites destinationFile.
						runCompressionInBackground(tempFileIn, tempFileOut, maxFileSize, destinationFile);
					}
				}
				else if (!isImage && maxFileSize > 0 && size > maxFileSize)
				{
					await showErrorTooBigFile(url, ToKbytes(size), isImage, false);
				}
				showCompressing = false;
				var storedName = getNewAttachmentName(recList, prefix);
				// The original url is passed as originFile, so a compression failure reports that
				// file's size.
				return await storePath(recList, askForName, destinationFile, storedName, editPageCmd, url);
			}
			catch (Exception e)
			{
				// Any exception is logged, and string.Empty tells the caller that an error
				// occurred, as opposed to null for not added.
				Logger.AddErrorToLog(e);
				return string.Empty;
			}
		}



		static async Task<string> addAttachment(Record rec, MediaFile mediaInfo, string prefix_key, Command editPageCmd = null,
		                                        bool askForName = true, bool isImage = true, string attfilename = null)
		{
			Logger.AddMessageToLog("Peripherals: addAttachment");

			if (mediaInfo == null)
			{
				Logger.AddMessageToLog("trying to add attachment with null media info (usually means add attachment was canceled)");
				return null;
			}
			// The using block disposes the media stream when the method ends, including the
			// background-compression path, which by then works only on the temp copy.
			using (var stream = mediaInfo.GetStream())
			{
				var size = 0L;
				var manager = DependencyService.Get<IFileManagement>();
				var recList = await createValidRecordList(rec);
				if (recList == null || manager == null || stream == null)
				{
					return null;
				}
				var extn = WebServiceClient.getUriExtension(mediaInfo.Path);
				Stream convertedStream = null;
				// On iOS, HEIC data is converted to JPEG, and the extension is switched so both
				// temp names and the destination end in .jpg.
				if ((@".heic".Equals(extn?.ToLower())) && (Device.RuntimePlatform == Device.iOS))
				{
					extn = @".jpg";
					convertedStream = await manager.ConvertToJpg(stream, mediaInfo.Path);
				}
				var tempFileIn = manager.TempFileName() + extn;

				var tempFileOut = manager.TempFileName() + extn;

				if (convertedStream != null)
				{
					manager.SaveStream(convertedStream, tempFileIn);
				}
				else
				{
					manager.SaveStream(stream, tempFileIn);
				}

				// The size is taken from the saved temp copy, so it is the converted size for HEIC
				// input.
				size = manager.GetFileSize(tempFileIn);

				// On UWP, a source inside FilesPath is deleted once its copy is known to have
				// content.
				if (size > 0 && Device.RuntimePlatform == Device.UWP && mediaInfo.Path.StartsWith(manager.FilesPath))
				{
					manager.DeleteFile(mediaInfo.Path);
					mediaInfo.Dispose();
				}

				convertedStream?.Dispose();

				int maxFileSize = getMaxFileSize(isImage);
				// attfilename, when given, is used as the destination path as is; otherwise a new
				// file name is derived from the output temp name.
				var destinationFile = !string.IsNullOrEmpty(attfilename) ? attfilename :
				                      manager.NewFileName(tempFileOut, System.IO.Path.GetFileName(tempFileOut));

				if (!(await checkFile(size, stream, tempFileIn, true, isImage, false)))
				{
					return null;
				}

				// Oversized images are compressed in the background into destinationFile.
				// Oversized other files are copied unchanged and the error is shown. Everything
				// else is simply copied.
				if (isImage && maxFileSize > 0 && size > maxFileSize)
				{
					runCompressionInBackground(tempFileIn, tempFileOut, maxFileSize, destinationFile);
				}
				else if (!isImage && maxFileSize > 0 && size > maxFileSize)
				{
					manager.CopyFile(tempFileIn, destinationFile);
					await showErrorTooBigFile(tempFileIn, ToKbytes(size), isImage, false);
				}
				else
				{
					manager.CopyFile(tempFileIn, destinationFile);
				}
				showCompressing = false;
				var storedName = getNewAttachmentName(recList, prefix_key);
				return await storePath(recList, askForName, destinationFile, storedName, editPageCmd, tempFileIn);
			}
		}

		static async Task<bool> showErrorTooBigFile(string fileName, long size, bool isImage = false,
		                                            bool errorInMainThread = false, bool hideLoading = true,
		                                            bool ignoreValidate = false)
		{
			// A successful validation refreshes the connection and its limits before the size is
			// compared again, and sets shouldIgnoreValidate so later files in a FileExplorer batch
			// skip it; size is expected in kilobytes.
			if (!ignoreValidate && DependencyService.Get<ISystemMethods>().ConnectionAvaliable)
			{
				await Connection.ActiveConnection.Validate(false, false);
				shouldIgnoreValidate = true;
				if (hideLoading)
				{
					PopupMenu.HideLoading();
				}
			}

			Logger.AddMessageToLog("File too big: " + fileName, true, false, false);

			fileName = System.IO.Path.GetFileName(fileName);
			// Both sides are in kilobytes here, and the message is shown only if the file still
			// exceeds the refreshed limit; a limit of 0 is none. Returns whether it was shown.
			long maxSize = ToKbytes(getMaxFileSize(isImage));
			if (maxSize > 0 && size > maxSize)
			{
				PopupMenu.HideLoading();
				if (errorInMainThread)
				{
					Device.BeginInvokeOnMainThread(async () =>
					{
						await App.INSTANCE.ShowErrorAndWait(string.Format("too_big_file".translateDictKey(), fileName, size, maxSize));
					});
				}
				else
				{
					await App.INSTANCE.ShowErrorAndWait(string.Format("too_big_file".translateDictKey(), fileName, size, maxSize));
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Always revalidates when a connection is available, and leaves the loading indicator for
		/// the caller to hide.
		/// </summary>
		internal static async Task<bool> ShowErrorTooBigFile(string fileName, long size, bool isImage = false, bool errorInMainThread = false)
		{
			return await showErrorTooBigFile(fileName, size, isImage, errorInMainThread, false, false);
		}

		/// <summary>
		/// True while a background compression runs; the finally block clears it on every exit.
		/// </summary>
		public static bool ProcessingAttachment { get; set; }

		static void runCompressionInBackground(string tempFileIn, string tempFileOut, int maxFileSize,
		                                       string destinationFile)
		{
			// The task is not awaited or stored; the method below catches its own exceptions and
			// reports them through errorCompressingFile.
			Task.Run(() => runCompressionInBackgroundAsync(tempFileIn, tempFileOut, maxFileSize, destinationFile));
		}

		/// <summary>
		/// Runs synchronously on the pool thread. Any failure sets errorCompressingFile, which
		/// storePath acts on if the entry page has not yet closed.
		/// </summary>
		static void runCompressionInBackgroundAsync(string tempFileIn, string tempFileOut, int maxFileSize, string destinationFile)
		{
			try
			{
				ProcessingAttachment = true;

				var fileManager = DependencyService.Get<IFileManagement>();
				if (fileManager.GetFileSize(tempFileIn) <= 0)
				{
					Logger.AddMessageToLog("Trying to compress not existing file");
					errorCompressingFile = true;
					return;
				}
				// On UWP, the compressor writes straight into the destination and the method
				// returns without a result or size check.
				var newfile = Device.RuntimePlatform == Device.UWP ? destinationFile : tempFileOut;
				var storeRes = fileManager.CompressBitmap(tempFileIn, newfile, maxFileSize, false);
				if (Device.RuntimePlatform == Device.UWP)
				{
					return;
				}
				// A result that failed or is still over the limit is flagged, but it is still
				// stored to the destination below.
				if (!storeRes || fileManager.GetFileSize(tempFileOut) > maxFileSize)
				{
					Logger.AddMessageToLog(storeRes ? "tempFileOut is bigger than maxFileSize" : "runCompressionInBackgroundAsync failed");
					errorCompressingFile = true;
				}
				if (!fileManager.StoreFile(tempFileOut, destinationFile))
				{
					errorCompressingFile = true;
					// The error dialog must be raised on the main thread because this code runs on
					// a pool thread.
					Device.BeginInvokeOnMainThread(async () =>
					{
						await App.INSTANCE.ShowErrorAndWait("Can't copy " + tempFileOut + " to " + destinationFile + ". Please contact support desk.");
					});
				}

				ProcessingAttachment = false;
			}
			catch (Exception e)
			{
				Logger.AddErrorToLog(e);
				errorCompressingFile = true;
			}
			finally
			{
				ProcessingAttachment = false;
			}
		}

		private static void saveDummyImageToFile(string destinationFile)
		{
			DependencyService.Get<IFileManagement>().SaveDummyImageToFile(destinationFile);
		}

		static bool showCompressing { get; set; }

		static async Task<RecordList> createValidRecordList(Record rec)
		{
			// Returns null, after showing an error, when the record has no attachment list or when
			// the list has a file-description column but no URL column; a list with neither column
			// is returned.
			var recList = RecordList.createAttachmentList(rec);
			if (recList == null)
			{
				await App.INSTANCE.ShowErrorAndWait("cannot find attachment list for " + rec.TableName + " table.");
				return null;
			}
			// The query runs before the list is returned, so its Items are loaded for
			// getNewAttachmentName's numbering.
			await recList.listActivateQuery(false);
			if (!recList.Columns.Exists(c => c.IsUrl))
			{
				if (recList.Columns.Exists(c => c.IsFileDesc))
				{
					return null;
				}
			}
			return recList;
		}

		static async Task<string> storePath(RecordList recList, bool askForName, string storedPath, string fileName, Command editPageCmd = null,
                                            string originFile = null)
		{
			Logger.AddMessageToLog($"Peripherals: store path: rec: {recList.Name}, askForName: {askForName}, path: {storedPath}, editPageCmd: {editPageCmd}, orig: {originFile}");
			if (recList == null || string.IsNullOrEmpty(storedPath))
			{
				string message = recList == null ? "Cannot store file when record list is null" : "Can't store file: path error.";
				await App.INSTANCE.ShowErrorAndWait(message);
				return null;
			}

			var manager = DependencyService.Get<IFileManagement>();
			// create a dummy record
			var rec = new ListRecord(recList, null, null);

			var urlField = rec.UrlField;
			var fileField = rec.FileDesc;
			if (urlField != null && fileField != null)
			{
				Page page = null;
				// The page comes from the edit command, or else from the list's next command; if
				// neither gives a usable page, the page registered for the table is used.
				// Construction errors are only logged.
				var pageCmd = editPageCmd ?? recList.NextCmd;
				if (pageCmd != null && !string.IsNullOrEmpty(pageCmd.TargetEntityName))
				{
					try
					{
						page = new Page(pageCmd.TargetEntityName);
					}
					catch (Exception e)
					{
						Logger.AddErrorToLog(e);
					}
				}
				if (page == null)
				{
					try
					{
						var pageName = BaseTable.GetPageName(recList.TableName);
						if (!string.IsNullOrEmpty(pageName))
						{
							page = new Page(pageName);
						}
						else
						{
							Logger.AddMessageToLog("Trying to store path with empty page name");
						}
					}
					catch (Exception e)
					{
						Logger.AddErrorToLog(e);
					}
				}
				if (page != null)
				{
					if (!string.IsNullOrEmpty(pageCmd?.NextCmd))
					{
						page.NextCmd = new Command(pageCmd.NextCmd);
					}

					List<CommandItem> items = new List<CommandItem>();
					var url = page.Columns.FirstOrDefault(c => c.IsUrl);
					var desc = page.Columns.FirstOrDefault(c => c.IsFileDesc);
					if (url == null || desc == null)
					{
						return null;
					}
					// The URL column gets only the file name, not the full path, and the
					// description column gets fileName; items from the command are appended after
					// these two.
					items.Add(new CommandItem() { ToCol = url.Name, Expr = Path.GetFileName(storedPath), Name = "Attachment" });
					items.Add(new CommandItem() { ToCol = desc.Name, Expr = fileName, Name = "Attachment" });
					if (pageCmd?.Items != null)
					{
						foreach (var item in pageCmd?.Items)
						{
							items.Add(item);
						}
					}
					var type = pageCmd?.CmdType;
					// A missing command type, or one for the same record, becomes SameRecord; any
					// other type is kept.
					if (!type.HasValue || type.Value.IsSameRecord())
					{
						type = CommandType.SameRecord;
					}
					page.MakePage(type.Value, items, rec, PageType.NotSet);
					page.Title = fileName;
					// HasReturnTask makes Present wait until the page closes, so the checks below
					// see the user's save or cancel.
					page.EditModeOnly = page.ensureEditMode = page.HasReturnTask = true;
					await page.Present();

					// Reached after the entry page closes. If background compression failed by
					// then, the just-saved record is deleted and the size error is shown, and the
					// flag is cleared for the next item. A compression that fails after this point
					// is not caught here.
					if (errorCompressingFile)
					{
						errorCompressingFile = false;
						Logger.AddMessageToLog("File compression failed: " + originFile);
						var maxSize = ToKbytes(getMaxFileSize(true));
						var size = ToKbytes(manager.GetFileSize(originFile));
						await page?.Rec?.Delete(false, false);
						Device.BeginInvokeOnMainThread(async () =>
						{
							await App.INSTANCE.ShowErrorAndWait(string.Format("too_big_file".translateDictKey(), fileName, size, maxSize));
						});
					}
					// Returns the stored path when the file has content, otherwise the saved
					// record's URL text, otherwise string.Empty.
					if (manager.GetFileSize(storedPath) > 0)
					{
						Logger.AddMessageToLog("Peripherals: store path 550: return " + storedPath);
						return storedPath;
					}
					Logger.AddMessageToLog("Peripherals: store path size not bigger than 0");
					if (page?.Rec?.Exists() ?? false)
					{
						Logger.AddMessageToLog("Peripherals: store path page rec exists");
						return page?.Rec?.UrlField?.DisplayText;
					}
					Logger.AddMessageToLog("Peripherals: store path page rec not exists");
					return string.Empty;
				}
				else
				{
					Logger.AddMessageToLog("Peripherals: store path page == null");
					await App.INSTANCE.ShowErrorAndWait(Translate.getTranslation("no_page_for_attachment"));
					return null;
				}
			}
			Logger.AddMessageToLog("Peripherals: store path url != null && desc != null");
			return null;
		}

		/// <summary>
		/// Sets the pending description and saves the record immediately.
		/// </summary>
		static void saveChanges(ListRecord r, Field desc, string s)
		{
			desc.PendingValue = s;
			r.SaveChanges();
		}

		/// <summary>
		/// Opens the name dialog prefilled with defName and returns its result cast to string.
		/// </summary>
		static async Task<string> askForAttachmentName(string defName)
		{
			PopupEntryDialogModel pm = new PopupEntryDialogModel(Translate.getTranslation(attachmentNameTitle), defName);
			var res = await pm.Present();
			return (string)res;
		}


		/// <summary>
		/// Set by showErrorTooBigFile after a connection validation and cleared by FileExplorer at
		/// the start of each batch.
		/// </summary>
		static bool shouldIgnoreValidate = false;
	}

}
