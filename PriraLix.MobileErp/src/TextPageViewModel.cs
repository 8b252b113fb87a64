/*
 * Backs a page that shows one record's text as HTML and lets the user change it through an entry
 * popup, an eraser, text shared into the app, or an external editor. Every change goes through
 * updateText. Blank text deletes the record and rebuilds the page. Other text runs the field
 * triggers first: if they reject it the popup reopens, and if they accept it the record is saved,
 * optionally synced, and the page's next command runs. For external editing, editExternally writes
 * the text to a file and stores a file-to-record row in ExternalEditorFiles; the static file-event
 * handlers later use that row to rebuild the page off screen and push the file's contents through
 * updateText.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace PriraLix.MobileErp
{
	public class TextPageViewModel : PageViewModel
	{
		public override void Init(object args)
		{
			base.Init(args);

			AttachSharedFileEnabled = isFileSharingEnabled;

			// Removing any earlier subscription first means repeated Init calls on the same
			// instance leave exactly one handler.
			MessagingCenter.Unsubscribe<object>(this, "SendSharingEnabledMessage");
			MessagingCenter.Subscribe<object>(this, "SendSharingEnabledMessage", (obj) => updateSharingStatus());
		}

		private ICommand _addTextCmd;
		/// <summary>
		/// Built once and cached. The command acts on whichever view model the app currently shows,
		/// so it does nothing unless a TextPageViewModel is current.
		/// </summary>
		private ICommand addTextCmd
		{
			get
			{
				if (_addTextCmd != null)
					return _addTextCmd;

				_addTextCmd = new Xamarin.Forms.Command(async () =>
				{
					if (App.INSTANCE.CurrentViewModel is TextPageViewModel vm)
					{
						string newText = await vm.getTextFromPopup();
						await vm.updateText(newText);
					}
				});

				return _addTextCmd;
			}
		}

		public string HtmlText
		{
			get
			{
				TextPage txt = myPage as TextPage;
				return txt.getHtmlText();
			}
		}

		/// <summary>
		/// Trigger pages compare the current text with OrigTriggerText, treating null as empty.
		/// Equal text gives the base status, an empty original gives Added, and anything else gives
		/// Changed: original "" and current "abc" gives Added, while "a" against "b" gives Changed.
		/// Other pages do not compare the two texts: any non-empty text counts as Added when the
		/// original is empty and as Changed otherwise, and empty text falls back to the base
		/// status.
		/// </summary>
		public override PriraLix.MobileErp.Models.Status RecordStatus
		{
			get
			{
				TextPage txt = myPage as TextPage;
				if (txt.IsTrigger && txt.TextField != null)
				{
					string txtField = string.IsNullOrEmpty(txt.TextField.ToString()) ? string.Empty : txt.TextField.ToString();
					string origTxtField = string.IsNullOrEmpty(txt.OrigTriggerText) ? string.Empty : txt.OrigTriggerText;

					if (txtField.Equals(origTxtField))
						return base.RecordStatus;
					else if (string.IsNullOrEmpty(origTxtField))
						return PriraLix.MobileErp.Models.Status.Added;
					else
						return PriraLix.MobileErp.Models.Status.Changed;
				}
				else
				{
					if (txt.TextField != null && !string.IsNullOrEmpty(txt.TextField.ToString()))
					{
						if (txt.OrigTextField == null || string.IsNullOrEmpty(txt.OrigTextField.ToString()))
							return PriraLix.MobileErp.Models.Status.Added;
						else
							return PriraLix.MobileErp.Models.Status.Changed;
					}
					else
					{
						return base.RecordStatus;
					}
				}
			}
		}

		/// <summary>
		/// The editor opens by itself only on an editable page where both the original and current
		/// text are empty and the page has no TextTrigger command.
		/// </summary>
		public override void OnAppearing()
		{
			base.OnAppearing();

			TextPage txt = myPage as TextPage;
			if (!canEditText)
				return;

			if (txt.OrigTextField == null || string.IsNullOrEmpty(txt.OrigTextField.DisplayText))
			{
				if (txt.TextField == null || string.IsNullOrEmpty(txt.TextField.DisplayText))
				{
					if (!txt.OriginalCommands.Any(a => a.CmdType.Equals(PriraLix.MobileErp.Models.CommandType.TextTrigger)))
					{
						addTextCmd.Execute(null);
					}
				}
			}
		}

		public string AdditionalText
		{
			get
			{
				return ((TextPage)myPage).TextField.ToString();
			}
		}

		/// <summary>
		/// A new source is built on every read, and RaiseNotifications signals HtmlSource so a
		/// bound view reads it again.
		/// </summary>
		public HtmlWebViewSource HtmlSource
		{
			get
			{
				return new HtmlWebViewSource
				{
					Html = HtmlText
				};
			}
		}

		private ICommand _okCommand;
		public ICommand OkCommand
		{
			get
			{
				if (_okCommand == null)
				{
					_okCommand = new Xamarin.Forms.Command(async () =>
					{
						await OnOK();
					});
				}
				return _okCommand;
			}
		}


		private async Task OnOK()
		{
			await App.INSTANCE.NavigateBack();
		}

		/// <summary>
		/// Returns without doing anything when the popup was cancelled (null text), when the page,
		/// record or field is missing, or when the text matches the current display text. That
		/// comparison happens before the UWP line-ending step, which turns "a\r\nb\rc" into
		/// "a\nb\nc".
		/// </summary>
		private async Task updateText(string txt, bool raiseNotifications = true)
		{
			var p = myPage as TextPage;
			var origValue = p?.TextField;
			string newValue = txt;

			if (newValue == null || p == null || myRec == null || origValue == null)
				return;

			if (newValue.Equals(origValue.DisplayText))
				return;

			if (p.IsTrigger)
			{
				if (Device.RuntimePlatform == Device.UWP)
					newValue = txt.Replace("\r\n", "\n").Replace("\r", "\n");
			}

			// Whitespace-only text deletes the record instead of saving an empty value, then
			// rebuilds the page from the parent record.
			if (newValue.Trim().Equals(string.Empty))
			{
				await myRec.Delete(false, true);
				await p.FinishPageBuilding(false, null, myRec.ParentRecord);
			}
			else
			{
				// When the triggers refuse the text, the popup reopens on the main thread filled
				// with the refused text, and the new answer retries through this method. The
				// return skips saving.
				if (!await p.TextField.RunTriggers(newValue))
				{
					Device.BeginInvokeOnMainThread(async () =>
					{
						string retryText = await getTextFromPopup(newValue);
						await updateText(retryText, raiseNotifications);
					});
					return;
				}

				{
					myRec.SaveChanges(true, false, false, false);
					if (p.AutoSync)
					{
						await Sync.Synchronize(false, false);

						// Syncing can dispose this view model or remove the record, so these
						// checks stop before the page is rebuilt over stale state.
						if (IsDisposed)
							return;
						if (myRec == null || p == null)   // If there are no more records we have to get out of the page
							return;

						await p.FinishPageBuilding(false, p.myConstraints, p.Rec);
					}

					if (p.NextCmd != null)
						await myPage?.NextCmd.Execute(myRec);
				}
			}

			if (raiseNotifications)
				RaiseNotifications();
		}

		/// <summary>
		/// The doNotUpdate argument is ignored, and the base always receives false.
		/// </summary>
		protected override void RaiseNotifications(bool doNotUpdate = false)
		{
			base.RaiseNotifications(false);
			OnPropertyChanged("HtmlSource");
		}

		/// <summary>
		/// False when the page is not a TextPage, the field is missing or read-only, the page is
		/// read-only, or there is no record. A read-only record blocks editing unless
		/// SetValidForReadonly is set.
		/// </summary>
		private Boolean canEditText
		{
			get
			{
				TextPage txt = myPage as TextPage;
				if (txt == null || txt.TextField == null || txt.TextField.IsReadonly || txt.IsReadOnly)
					return false;

				if (myRec == null)
					return false;

				if (!txt.SetValidForReadonly && myRec.IsReadonly)
					return false;

				return true;
			}
		}


		private CommandLink addTextCommand;
		private CommandLink eraseCommand;
		/// <summary>
		/// Trigger pages get a translated edit item placed first, and other pages get a generic
		/// "Add" link; both run addTextCmd. An eraser item is added in both cases.
		/// </summary>
		public override void addSpecialCommands()
		{
			// No point in add text commands if text is not editable
			if (!canEditText)
				return;

			TextPage txt = myPage as TextPage;
			if (txt != null && txt.IsTrigger)
			{
				addTextCommand = new CommandLink()
				{
					Name = EditCommandName,
					MenuItemTitle = "edit_text_button".translateDictKey(),
					MenuItemCommand = addTextCmd,
					MenuItemIcon = "edit",
					LinkType = PriraLix.MobileErp.Models.CommandLinkType.MenuAndToolbarItem,
					CmdType = PriraLix.MobileErp.Models.CommandType.Edit,
					IsPrimary = true,
					LinkOrder = 0,
				};
			}
			else
			{
				addTextCommand = new CommandLink("Add")
				{
					MenuItemCommand = addTextCmd,
					LinkType = PriraLix.MobileErp.Models.CommandLinkType.MenuAndToolbarItem,
					CmdType = PriraLix.MobileErp.Models.CommandType.Edit,
					IsPrimary = true
				};
			}

			eraseCommand = new CommandLink()
			{
				Name = "Eraser",
				Icon = "eraser",
				MenuItemIcon = "eraser",
				MenuItemTitle = Translate.getTranslation("eraser_icon_title"),
				CmdType = PriraLix.MobileErp.Models.CommandType.Edit,
				MenuItemCommand = new Xamarin.Forms.Command(async () =>
				{
					if (App.INSTANCE.CurrentViewModel is TextPageViewModel vm)
					{
						// The eraser asks for confirmation and acts only on a true answer.
						// Clearing through updateText with empty text deletes the record by the
						// blank-text rule.
						if (string.IsNullOrEmpty((myPage as TextPage)?.TextField?.DisplayText))
							return;
						
						object obj = await new ManualButtonsPopupDialogModel("cancel_changes_question".translateDictKey(), true, OkCancelMode.OkCancelYesNo).Present();

						if (obj == null)
							return;

						if (obj is bool && !(bool)obj)
							return;

						if (obj is bool && (bool)obj)
							await vm.updateText(string.Empty, true);
					}
				}),
				LinkType = PriraLix.MobileErp.Models.CommandLinkType.MenuAndToolbarItem,
				IsPrimary = true,
				MenuItemCommandParameter = null
			};

			ToolbarItems.Add(addTextCommand);
			ToolbarItems.Add(eraseCommand);
		}

		/// <summary>
		/// Prefills the dialog with shownText, or else the current display text, trimmed on trigger
		/// pages. While the answer is invalid, the user is asked whether to cancel: yes returns
		/// null, and otherwise the dialog reopens with the invalid answer. Only a confirmed answer
		/// is returned; null means cancel, which updateText ignores.
		/// </summary>
		private async Task<string> getTextFromPopup(string shownText = null)
		{
			TextPage txt = myPage as TextPage;
			string txtToShow = shownText ?? txt.TextField.DisplayText;
			if (txt.IsTrigger)
				txtToShow = txtToShow.Trim();

			object ret = await new PopupEntryDialogModel(Title, txtToShow, false, false, null).Present();

			App.INSTANCE.LastInputType = InputType.UserInput;

			if (ret is PopupEditorAnswer)
			{
				PopupEditorAnswer ans = (PopupEditorAnswer)ret;

				while (!ans.IsValid)
				{
					object obj = await new ManualButtonsPopupDialogModel("cancel_changes_question".translateDictKey(), true, OkCancelMode.OkCancelYesNo).Present();
					if ((obj is bool) && ((bool)obj))
						return null;

					object nextAns = await new PopupEntryDialogModel(Title, ans.Answer, false, false, ans.OriginalText).Present();
					if (nextAns is PopupEditorAnswer)
						ans = (PopupEditorAnswer)nextAns;
					else
						return null;
				}

				if (ans.IsOk)
					return ans.Answer;
			}

			return null;
		}

		protected override void RefreshTextPage()
		{
			myPage.RefreshRecord();
			RaiseNotifications(false);
		}

		public override void OnDisappearing()
		{
			MessagingCenter.Unsubscribe<object>(this, "SendSharingEnabledMessage");
			base.OnDisappearing();
		}

		/// <summary>
		/// Holds the extensions, with a leading dot, of files handed to external editors. It is
		/// shared by all instances and by the static file handlers, and file events for any other
		/// extension are ignored.
		/// </summary>
		private static ConcurrentDictionary<string, bool> editorExtensions = new ConcurrentDictionary<string, bool>();

		/// <summary>
		/// Works only for a PageRecord on a trigger page while a connection is active. The file is
		/// named after the parent record's id column value, or the record's FK display text if
		/// there is none, so id "1042" with "txt" gives "1042.txt". The file starts with
		/// OrigTriggerText.
		/// </summary>
		internal static async Task editExternally(Record r, string extension = "txt")
		{
			if (!(r is PageRecord rec))
			{
				Logger.AddMessageToLog("Attempt to run external editor not on Page record - " + (r?.Description ?? "non-existing"));
				return;
			}

			if (!(rec.Page is TextPage txt && txt.IsTrigger))
			{
				Logger.AddMessageToLog("Attempt to run external editor not in trigger page");
				return;
			}

			if (string.IsNullOrEmpty(Connection.ActiveConnection?.Id))
			{
				Logger.AddMessageToLog("Attempt to run external editor without an active connection");
				return;
			}


			var IOFactory = DependencyService.Get<IFileManagement>();
			string editorPath = string.Empty;
			Record parRec = r.ParentRecord;
			Column id = parRec?.Table.Columns.FirstOrDefault(a => a.IsId);
			if (!string.IsNullOrEmpty(id?.Name))
			{
				Field origField = parRec?.Fields.FirstOrDefault(a => (id?.Name.Equals(a.ColumnName) ?? false));
				if (id != null)
					editorPath = origField.DisplayText + "." + extension;
			}


			if (string.IsNullOrEmpty(editorPath))
				editorPath = r.FK.DisplayText + "." + extension;

			editorExtensions["." + extension] = true;

			string editorFullFilename = IOFactory.CreateFileForExternalEditor(Connection.ActiveConnection?.Id, r.TableName, editorPath, txt.OrigTriggerText);

			if (string.IsNullOrEmpty(editorFullFilename))
			{
				Logger.AddMessageToLog("Could not create editor file " + Connection.ActiveConnection?.Id + "/" + r.TableName + "/" + editorPath);
				return;
			}

			// Deleting earlier rows for this file first leaves only the new mapping for
			// saveExternalEditorFile to find.
			Connection.ActiveConnection.ExecuteNonQuery("delete from ExternalEditorFiles where FileName = ?", editorFullFilename);

			Connection.ActiveConnection.ExecuteNonQuery("insert or replace into ExternalEditorFiles(PageName, RecordId, FileName) values(?,?,?)", r.TableName, r.FK.DBValue, editorFullFilename);

			await IOFactory.OpenFile(editorFullFilename);
		}


		/// <summary>
		/// Rename and change events both pass the resulting full path to the same save routine.
		/// </summary>
		public static void externalEditorFileRenamed(object sender, RenamedEventArgs e)
		{
			saveExternalEditorFile(e.FullPath);
		}

		public static void textChangedExternally(object sender, FileSystemEventArgs e)
		{
			saveExternalEditorFile(e.FullPath);
		}

		/// <summary>
		/// Finds the page name and record id stored for the file, using only the first row. It
		/// loads the parent record by that id, builds a TextPage that is not shown, and feeds the
		/// file's text to a new view model. Any exception is logged rather than raised to the event
		/// source.
		/// </summary>
		private static void saveExternalEditorFile(string filename)
		{
			try
			{
				string extension = Path.GetExtension(filename);
				if (string.IsNullOrEmpty(extension) || !editorExtensions.ContainsKey(extension))
					return;

				var fileRecords = Connection.ActiveConnection?.ExecuteQuery("select PageName, RecordId from ExternalEditorFiles where FileName = ?", filename, typeof(string), typeof(string));
				if (fileRecords == null)
					return;

				List<object>[] values = fileRecords.ToArray();

				if (values.Length == 0)
					return;

				List<object> vals = values[0];

				string pageName = vals[0] as string;
				string id = vals[1] as string;

				string tableName = BaseTable.GetPageTableName(pageName);
				if (string.IsNullOrEmpty(tableName))
					return;

				PageRecord virtualRec = new PageRecord(new Page(BaseTable.GetPageName(BaseTable.GetFatherName(tableName))));
				virtualRec.PK.PendingValue = id;
				virtualRec.refreshRecord();

				TextPage textPage = new TextPage(pageName, null, virtualRec, false, false);
				string text = File.ReadAllText(filename);

				TextPageViewModel vm = new TextPageViewModel();
				vm.Init(textPage);
				vm.addRemoveSubscriptions(false);

				// Runs in the background with notifications off because no view is bound to this
				// temporary view model.
				Task.Run(async () =>
				{
					await vm.updateText(text, false);
				});
			}
			catch (Exception e)
			{
				Logger.AddErrorToLog(e);
			}
		}

		private ICommand attachSharedFileCommand = null;
		public override ICommand AttachSharedFileCommand
		{
			get
			{
				if (attachSharedFileCommand != null)
					return attachSharedFileCommand;

				attachSharedFileCommand = new Xamarin.Forms.Command(async () => await attachSharedFile());
				return attachSharedFileCommand;
			}
		}

		/// <summary>
		/// Applies the shared text only when sharing is on and some text exists. Sharing is then
		/// always switched off, so each shared text is attached at most once.
		/// </summary>
		private async Task attachSharedFile()
		{
			if (isFileSharingEnabled && !string.IsNullOrEmpty(App.INSTANCE.FileSharingText))
			{
				await updateText(App.INSTANCE.FileSharingText, true);
			}

			App.INSTANCE.EnableFileSharing(false);
			AttachSharedFileEnabled = isFileSharingEnabled;
		}

		private void updateSharingStatus()
		{
			// Only the view model currently on screen acts on the message, and it does so on the
			// main thread.
			if (this == (App.INSTANCE.CurrentViewModel as TextPageViewModel))
			{
				Device.BeginInvokeOnMainThread(async () => await attachSharedFile());
			}
		}

		private bool isFileSharingEnabled
		{
			get
			{
				return App.INSTANCE.TextSharingEnabled;
			}
		}
	}
}
