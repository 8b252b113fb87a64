/*
 * Holds three groups of RecordListViewModel behaviour: text helpers for summary lines, attaching
 * content shared into the app to the list or its parent, and the list designer. In the designer,
 * the first record's ListFields is the editable layout. designCurrentItems holds one SysListItem
 * PageRecord per field, and the code looks those records up by the field's position in ListFields.
 * Every move therefore first writes line, column, order and visibility through
 * designUpdateFieldValues at the field's current index. Only then does designReorderSourceInFields
 * move the field and its record together, so the two lists stay parallel.
 * resetDesignItemsAfterChange then narrows Items back to one sample row.
 */
using Syncfusion.SfImageEditor.XForms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using PriraLix.MobileErp.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using PriraLix.MobileErp.Models.DataModel;
using PriraLix.MobileErp;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CarouselView.FormsPlugin.Abstractions;
using Xamarin.Essentials;
using Syncfusion.Pdf.Tables;

namespace PriraLix.MobileErp
{
	public partial class RecordListViewModel : BaseViewModel, IScanHandle
	{
		/// <summary>
		/// Splits the text into lines, then splits each line into title and value. A line with
		/// exactly two parts is rebuilt as its title plus ": 999999", and the rebuilt lines are
		/// joined with summurizeSeparator. Any other line is logged and dropped.
		/// </summary>
		private string replaceToBigValues(string str)
		{
			string result = string.Empty;

			foreach (string line in splitLinesCount(str))
			{
				// RemoveEmptyEntries means a line with an empty value yields one part and falls
				// into the logging branch.
				string[] parts = line.Split(new string[] { summurizeTitleValueSeparator }, StringSplitOptions.RemoveEmptyEntries);
				if (parts == null || parts.Length != 2)
				{
					Logger.AddMessageToLog("Something went wrong in replaceToBiggerValues. " + (parts == null ? "Is null" : "Lenght is: " + parts.Length.ToString()), false, false, false);
				}
				else
				{
					// The separator is added only before the second and later entries, so the
					// result never starts with it.
					result = result + (string.IsNullOrEmpty(result) ? string.Empty : summurizeSeparator) + parts[0] + ": 999999";
				}
			}

			return result;
		}

		private string[] splitLinesCount(string str)
		{
			return str.Split(new string[] { summurizeSeparator }, StringSplitOptions.RemoveEmptyEntries);
		}

		/// <summary>
		/// Returns str from index lineInAns.Length - 1 onward, with one leading summurizeSeparator
		/// removed. When str is not longer than lineInAns, the result is empty.
		/// </summary>
		private string substringMainString(string str, string lineInAns)
		{
			string rest = str.Length > lineInAns.Length ? str.Substring(lineInAns.Length - 1) : string.Empty;
			if (rest.StartsWith(summurizeSeparator))
				rest = rest.Substring(summurizeSeparator.Length);

			return rest;
		}

		protected static string lineAddText(string title, string val, bool addSeparator)
		{
			if (string.IsNullOrEmpty(title))
				return string.Empty;

			// In right-to-left mode, a value not starting with a digit gets a left-to-right mark
			// (U+200E) so it keeps its direction inside the RTL line.
			if (Translate.RTL && !string.IsNullOrEmpty(val) && !char.IsDigit(val[0]))
				val = "\u200E" + val;

			// The translated "total_count" pattern receives the title as {0} and the value as {1}.
			return (addSeparator ? summurizeSeparator : string.Empty) + string.Format(Translate.getTranslation("total_count"), title, val);
		}

		public bool AutoAddShareFile { get; set; }

		public override ICommand AttachSharedFileCommand
		{
			get
			{
				// The command is built on first access and cached, so every binding gets the same
				// instance.
				return attachSharedFileCommand ??
					   (attachSharedFileCommand = new Xamarin.Forms.Command(async () => await attachSharedFile()));
			}
		}

		private async System.Threading.Tasks.Task attachSharedFile()
		{
			// isFileSharingEnabled is evaluated before the two .Value reads because it fills both
			// nullable caches. _shareableParent is filled only when automatic add is on, and that
			// setting is checked first.
			if (AdvancedSettings.AutomaticAttachmentFilesAdd && isFileSharingEnabled && !_shareableList.Value && _shareableParent.Value)
			{
				await PageViewModel.navigateToAttachmentsList(RecList.ParentRecord);
				// This path returns before EnableFileSharing(false), so the shared content stays
				// pending while the parent's attachments list opens.
				return;
			}
			else
			{
				// Text sharing wins over multiple files, and multiple files win over a single
				// file.
				if (App.INSTANCE.TextSharingEnabled)
				{
					// Shared text is first written to a new .txt file so it can be attached like
					// any other file.
					string fileUrl = DependencyService.Get<IFileManagement>().CreateFileWithContent(".txt", App.INSTANCE.FileSharingText, true);

					await Peripherals.AddSharedAttachment(RecList, fileUrl);
				}
				else if (App.INSTANCE.MultipleFileSharingEnabled)
				{
					var fileUrlsCol = App.INSTANCE.MultipleFileSharingUrl;

					foreach (var fileUrl in fileUrlsCol)
					{
						await Peripherals.AddSharedAttachment(RecList, fileUrl, null, true, true);
					}
				}
				else if (App.INSTANCE.FileSharingEnabled)
				{
					await Peripherals.AddSharedAttachment(RecList, App.INSTANCE.FileSharingUrl);
				}
			}

			// Sharing is switched off globally once attached, and the enabled flag is recomputed
			// from the new state.
			App.INSTANCE.EnableFileSharing(false);
			AttachSharedFileEnabled = isFileSharingEnabled;
		}

		private bool isFileSharingEnabled
		{
			get
			{
				//check if this list or any android list that may include auto add attachment
				if (!_shareableList.HasValue)
				{
					// The list counts as shareable only if its toolbar has both a file-explorer
					// command and a gallery command and it is an attachment list.
					bool withAndroid = ToolbarItems.Any(c => c is Command command && Peripherals.IsFileExplorerCommandName(command)) &&
									   ToolbarItems.Any(c => c is Command command && Peripherals.IsGalleryCommandName(command));

					_shareableList = (withAndroid && Action.isAttachmentList(RecList));
				}

				//check if parent list is auto add attachment
				bool autoAdd = AdvancedSettings.AutomaticAttachmentFilesAdd;
				if (autoAdd && !_shareableParent.HasValue)
				{
					_shareableParent = RecList.ParentRecord != null && RecordList.createAttachmentList(RecList.ParentRecord) != null;
				}

				// && binds tighter than ||, so this is (list || (autoAdd && parent)) &&
				// shareEnabled. _shareableParent.Value is read only when autoAdd is true, which is
				// exactly when it has been filled.
				return (_shareableList.Value || autoAdd && _shareableParent.Value) && shareEnabled;
			}
		}

		private void updateSharingStatus()
		{
			if (this == App.INSTANCE.CurrentViewModel && isFileSharingEnabled)
			{
				// The returned task is not awaited, so the attachment runs in the background.
				attachSharedFile();
			}
		}

		#region Designer Mode

		public override bool DesignModeOnly => RecList?.DesignModeOnly ?? false;
		internal override ICommand startDesignModeCommand
		{
			get
			{
				if (_startDesignModeCommand == null)
				{
					_startDesignModeCommand = new Xamarin.Forms.Command(() =>
					{
						// This runs before the DesignModeEnabled check. A gallery or multi-cell
						// layout is therefore collapsed to one imageless cell even when design
						// mode is already on.
						if (GalleryImageState != GalleryViewMode.NoImage || CellsInRow > 1)
							updateImageOptionState(GalleryViewMode.NoImage, null, 1);

						if (DesignModeEnabled)
							return;

						if (this is CatalogListViewModel catalogListViewModel && catalogListViewModel.wereChanges())
						{
							App.INSTANCE.ShowErrorAndWait("design_save_changes_message");

							return;
						}

						resetSwipes();

						// With no records there is no row to design on, so a dummy record is
						// added. It is removed again in stopDesignEdit.
						if (Items != null && Items.Count == 0)
						{
							dummyRecord = new ListRecord(RecList, null, "11111");

							RecList.Items.Add(dummyRecord);
						}

						// firstTimeCheck must be set before resetDesignItemsAfterChange, which
						// consumes it once to fill empty sample values.
						firstTimeCheck = true;
						DesignModeEnabled = true;

						resetDesignItemsAfterChange(true);
						createDesignRecords();
						startEdit();
					});
				}

				return _startDesignModeCommand;
			}
		}

		protected override bool DesignModeReadOnly
		{
			get
			{
				if (!App.IsDesignApp)
					return false;

				// if list name starts with sys , design mode is readonly since it is on purpose by provider that sys list will not change since the app needs it for internal work
				if (RecList.Name.StartsWith("Sys"))
				{
					return true;
				}
				else
				{
					// if no permissions to change list item his system list, dev mode will be readonly 
					Page systemPage = new Page("SysList", CommandType.system_app, null, RecList.Reference);
					PageRecord rec = new PageRecord(systemPage)
					{
						PK = { PendingValue = RecList.Name }
					};

					// The key is set before Refresh, and Refresh runs before IsReadonly is read.
					rec.Refresh();

					return rec.IsReadonly || systemPage.IsReadOnly;
				}
			}
		}
		/// <summary>
		/// Builds one SysListItem record per field of the first record, keyed "ListName.ColumnName"
		/// (for example "Orders.Qty"), in field order. These records are later addressed by list
		/// index. On an empty list nothing is created and the lists are left as they were. Any
		/// exception turns design mode off.
		/// </summary>
		protected override void createDesignRecords()
		{
			try
			{
				if (Items == null || Items.Count == 0)
					return;

				designCurrentItems = new List<PageRecord>();
				designDeletedItems = new List<PageRecord>();

				PageRecord systemListPageRecord = new PageRecord(new Page("SysList", CommandType.system_app, null, RecList.Reference));
				systemListPageRecord.PK.PendingValue = RecList.Name;
				systemListPageRecord.Refresh();

				Page systemListItemsPage = new Page("SysListItem", CommandType.system_app, null, systemListPageRecord);

				List<Field> designFields = Items.FirstOrDefault()?.Fields;
				if (designFields != null)
				{
					foreach (Field field in designFields)
					{
						PageRecord newRec = new PageRecord(systemListItemsPage);
						newRec.PK.PendingValue = RecList.Name + "." + field.ColumnName;
						newRec.Refresh();

						designCurrentItems.Add(newRec);
					}
				}
			}
			catch (Exception ex)
			{
				Logger.AddErrorToLog(ex);

				DesignModeEnabled = false;
			}
		}
		internal bool DisposeDesignCells { get; set; }

		private void startEdit()
		{
			updateViewDesignMode(true, true);

			// iOS gets an extra reset that keeps the current first record.
			if (Device.RuntimePlatform == Device.iOS)
				resetDesignItemsAfterChange(false);
		}

		protected override async Task stopDesignEdit(bool saveChanges)
		{
			//Steps:
			//	1. Get notification if saveChanges. otherwise rollback
			//	2. enter non-designer mode => list layout is updated. next work is just on fields
			//	3. save designer changes or not
			//	4. re-layout

			if (!saveChanges && DesignChangesExist())
			{
				// Only a discard with pending changes asks for confirmation.
				var response = await new ManualButtonsPopupDialogModel(TranslateExtensions.translateDictKey("cancel_changes_question"), true, OkCancelMode.OkCancelYesNo).Present();

				// A dismissed dialog or an explicit false cancels the stop and leaves design mode
				// on. Any other response continues.
				if (response == null || response is bool result && !result)
					return;
			}

			if (dummyRecord != null)
			{
				// The dummy record is removed from both the list and the displayed items.
				RecList.Items.Remove(dummyRecord);
				Items.Remove(dummyRecord);
				dummyRecord = null;
			}

			DisposeDesignCells = true;
			DesignModeEnabled = false;

			updateViewDesignMode(true, true);
			if (saveChanges)
				saveDesignModeChanges();
			else
			{
				rebuildToNonDesignMode();
				if (designSwipeWasUpdated)
					RecList.InitCommands(RecList.ParentRecord, true);
				resetSwipes();
			}

			if (saveChanges)
			{
				await Sync.Synchronize(false);

				// The view model may have been disposed while synchronisation was awaited. The
				// rebuild is skipped in that case.
				if (!IsDisposed)
				{
					rebuildToNonDesignMode();
					updateViewDesignMode(true, true);
					resetSwipes();
				}
			}
			else
				updateViewDesignMode(true, true);

			// Design records are disposed on both the save and discard paths, but not when the
			// confirmation cancelled the stop.
			disposeDesignRecords();
		}

		private void resetSwipes()
		{
			ListCell.DisposeSwipeViews();

			Items?.FirstOrDefault()?.resetSwipes();
		}

		private void updateViewDesignMode(bool designChanged, bool relayout)
		{
			RecalculateLineBreak();

			// Subscribers to DesignModeActionMessage react only when designChanged is true. Line
			// breaks are recalculated either way.
			if (designChanged)
				MessagingCenter.Send(this, DesignModeActionMessage);
		}

		internal void DesignDeleteCellIcon(ListField lf)
		{
			if (lf == null || CurrentDropTarget == null)
				return;

			// Acts only when a visible field is dropped on a hidden-field slot, that is, dragged
			// out of the layout. The drop target is cleared first.
			if (CurrentDropTarget is ListField destinationField && !destinationField.ColumnToShowValue && lf.ColumnToShowValue)
			{
				CurrentDropTarget = null;

				if (Device.RuntimePlatform == Device.Android)
				{
					// try to handle on Android property change complicated workflow - comment blank handling since it never works !!!
					Device.BeginInvokeOnMainThread(async () =>
					{
						await Task.Delay(100);

						DesignDeleteCommand(lf);
					});
				}
				else
					DesignDeleteCommand(lf);
			}
		}

		internal override void DesignDeleteCommand(object obj, bool notifyUpdate = true)
		{
			// For a visible field, "delete" hides it. For a hidden field, it is exchanged with the
			// last visible field, which places it into the layout.
			if (obj is ListField lf)
			{
				if (lf.ColumnToShowValue)
				{
					if (designDeleteCommand(obj as ListField, notifyUpdate))
						resetDesignItemsAfterChange(false);
				}
				else
				{
					var field = designLastVisibleField;
					if (field != null)
					{
						DesignExchangeItems(lf, field);
					}
				}
			}
			else if (obj is CommandLink cmd)
			{
				DesignRemoveSwipeCommand(cmd, CommandLinkType.ListItemCommand);
			}
		}

		private bool designDeleteCommand(ListField field, bool notify)
		{
			if (field == null || Items == null || Items.Count == 0)
				return false;

			var firstListItem = Items.FirstOrDefault();
			// Only fields that belong to the first record's layout can be removed.
			if (firstListItem == null || firstListItem.ListFields == null || !firstListItem.ListFields.Contains(field))
				return false;

			// With no destination, designItemInsertBefore targets the first hidden field, which
			// hides the source and zeroes its line, column and order.
			designItemInsertBefore(field);

			return true;
		}

		/// <summary>
		/// Picks the last visible field in list order, skipping file-icon fields.
		/// </summary>
		private ListField designLastVisibleField => Items?.FirstOrDefault()?.ListFields?.LastOrDefault(i => i.ColumnToShowValue && i.Type != ColType.FILEICON);

		internal override void DesignAddCommand(object obj, bool notifyUpdate = true)
		{
			if (obj is ListField lf)
			{
				var field = designLastVisibleField;
				if (field != null)
				{
					// A field being added always goes onto a new line below the last visible
					// field.
					DesignInsertToNewLine(lf, field.Line + 1);
				}
			}
			else if (obj is CommandLink cmd)
			{
				// Swipe commands can be added only while the current RecordListView has a swipe
				// area open. The pattern variable is safe to use below because the method returns
				// otherwise.
				if (!(App.INSTANCE.CurrentPage is RecordListView recordListView &&
					recordListView.SwipeState != SwipeState.None))
					return;

				//check limitation
				var rec = Items.FirstOrDefault();
				var swipeState = recordListView.SwipeState;
				List<object> itemsInSwipe = swipeState == SwipeState.LeftSwipe ? rec.LeftSwipeItems : rec.RightSwipeItems;
				int itemsPerArea = ListCell.getswipeColumns(rec, left: swipeState == SwipeState.LeftSwipe);

				// An area already laid out with 3 columns is full.
				if (itemsPerArea == 3)
				{
					App.INSTANCE.ShowErrorAndWait("no_space_for_command");
					return;
				}
				else if (itemsInSwipe.Any(c => c is Command command && command.Name.Equals(cmd.Name)))
				{
					// Was added => return
					App.INSTANCE.ShowErrorAndWait(Translate.getTranslation("command_was_added_before"));
					return;
				}
				else if (itemsPerArea < 3)
				{
					CommandLinkType type = swipeState == SwipeState.LeftSwipe ? CommandLinkType.ListItemCommand_Left : CommandLinkType.ListItemCommand_Right;
					// When the last item is a CommandLink, its LinkOrder plus one is used (2 gives
					// 3). Otherwise ?? falls back to 1.
					int linkOrder = (itemsInSwipe.LastOrDefault() as CommandLink)?.LinkOrder + 1 ?? 1;
					_designAddSwipeCommand(cmd, linkOrder, type);
				}
				else
				{
					// The insert slot wraps at 3. For example, 4 items give slot 5, which becomes
					// 2, and 6 items give slot 7, which becomes 3.
					int insertPos = itemsInSwipe.Count + 1;
					if (insertPos > 6)
						insertPos = 3;
					else if (insertPos > 3)
						insertPos = insertPos - 3;

					// Back-button and map-toggle entries are removed after the slot is computed,
					// so the slot indexes the list without them.
					itemsInSwipe.RemoveAll(i => i is CommandLink cl && (cl.LinkType == CommandLinkType.BackButtonItemCommand || cl.LinkType == CommandLinkType.ToggleMapFullScreen));

					if (itemsInSwipe.Count > (insertPos - 1) && (insertPos - 1) >= 0)
					{
						// The new command swaps places with the command already in the slot.
						if (itemsInSwipe[insertPos - 1] is CommandLink item)
							DesignExchangeCommands(cmd, item);
					}
				}

				//change visibility, otherwise it is not visualized
				changeDesignVisibility(cmd, true);
			}
		}

		internal void DesignInsertToNewLine(ListField lf, int lineNumber)
		{
			if (lf == null || lineNumber < 0)
				return;

			List<ListField> fields = Items?.FirstOrDefault()?.ListFields;

			ListField src_dstField = fields?.Where(f => f.ToShow && f.Line == lineNumber).OrderBy(f => f.ColumnNumber).ThenBy(f => f.OrderInLine).FirstOrDefault();
			if (src_dstField != null)
			{
				List<ListField> subListFields = fields?.Where(f => f.ToShow && f.Line >= lineNumber).ToList();
				if (subListFields != null)
				{
					foreach (ListField subListField in subListFields)
					{
						designUpdateFieldValues(subListField, subListField.Line + 1, subListField.ColumnNumber, subListField.OrderInLine, subListField.ToShow, fields.IndexOf(subListField));
					}
				}
			}
			else
			{
				// Otherwise the nearest visible field below becomes the destination. Past the last
				// line, the first hidden field is used.
				src_dstField = fields?.Where(f => f.ToShow && f.Line > lineNumber).OrderBy(f => f.Line).ThenBy(f => f.ColumnNumber).ThenBy(f => f.OrderInLine).FirstOrDefault();
				if (src_dstField == null)
				{
					int? maxLineNum = fields?.Where(f => f.ToShow).Max(f => f.Line);
					if (maxLineNum != null && maxLineNum.HasValue && maxLineNum.Value < lineNumber)
					{
						src_dstField = fields?.FirstOrDefault(f => !f.ColumnToShowValue);
					}
				}
			}

			// The source lands at column 1, order 1. If no destination was found,
			// updateDesignItemsChange makes no change, but the reset still runs.
			updateDesignItemsChange(fields, lf, src_dstField, lineNumber, 1, 1, true);
			resetDesignItemsAfterChange(false);
		}

		internal void DesignInsertToLineAfterOrder(ListField lf, ListField destination)
		{
			if (lf == null || destination == null)
				return;

			int line = destination.Line;
			int orderInLine = destination.OrderInLine;

			List<ListField> fields = Items?.FirstOrDefault()?.ListFields;

			int destIndx = fields.IndexOf(destination);
			int srcIndx = fields.IndexOf(lf);

			// Visible fields later on the same line make room: those with a higher order, or an
			// equal order and a later list position, get order + 1.
			List<ListField> subListFields = fields?.Where(f => f.ToShow && f.Line == line && f != lf && f != destination &&
																(f.OrderInLine > orderInLine || (f.OrderInLine == orderInLine && fields.IndexOf(f) > destIndx))).ToList();

			if (subListFields != null)
			{
				foreach (ListField subListField in subListFields)
				{
					designUpdateFieldValues(subListField, subListField.Line, subListField.ColumnNumber, subListField.OrderInLine + 1, subListField.ToShow, fields.IndexOf(subListField));
				}
			}

			orderInLine++;
			// When the source comes after the destination, removing it leaves the destination
			// index unchanged, so it must be inserted at destIndx + 1. When it comes before, the
			// removal already shifts the destination down by one. For example, destination 2 and
			// source 5 give insert index 3. Source 1 and destination 4 give insert index 4.
			if (srcIndx > destIndx)
			{
				destIndx++;
			}

			// Values are written while srcIndx still points at the source's own design record,
			// before the reorder moves it.
			designUpdateFieldValues(lf, line, destination.ColumnNumber, orderInLine, true, srcIndx);
			designReorderSourceInFields(fields, lf, srcIndx, destIndx);

			lf.DesignResetText();
			resetDesignItemsAfterChange(false);
		}

		internal override void DesignExchangeItems(object src, object dstn)
		{
			// Arguments that are not ListField become null and change nothing.
			if (changeItemsPositions(src as ListField, dstn as ListField))
				resetDesignItemsAfterChange(false);
		}

		protected bool changeItemsPositions(ListField source, ListField destination)
		{
			if (source == null || destination == null || Items == null || source == destination)
				return false;

			bool changesExist = false;

			// The three drag cases are: pool to layout, inside the layout, and layout to pool. A
			// drag from pool to pool returns false.
			if (!source.ColumnToShowValue && destination.ColumnToShowValue)
			{
				// drag from fields to visual
				designItemInsertBefore(source, destination);

				if (source.Type == ColType.FILEICON)
					designUpdateIcons();

				changesExist = true;
			}
			else if (source.ColumnToShowValue && destination.ColumnToShowValue)
			{
				// drag inside visual
				designItemInsertBefore(source, destination);

				changesExist = true;
			}
			else if (source.ColumnToShowValue && (!destination.ColumnToShowValue))
			{
				// drag from visual to fields
				designDeleteCommand(source, true);

				if (source.Type == ColType.FILEICON)
					designUpdateIcons();

				changesExist = true;
			}

			return changesExist;
		}

		protected override void resetDesignItemsAfterChange(bool resetRecord)
		{
			if (RecList == null || IsDisposed)
				return;

			if (resetRecord)
			{
				// Rebuilding columns can empty the list, so the dummy record is put back before
				// the first row is taken.
				RecList.ResetColumnsAndRebuild();

				if (RecList.Items.Count == 0 && dummyRecord != null)
					RecList.Items.Add(dummyRecord);

				// Design mode always shows a single sample row.
				Items = new List<ListRecord> { RecList.Items.FirstOrDefault() };
			}
			else
			{
				Items = new List<ListRecord> { Items.FirstOrDefault() };
			}

			updateItemFieldsValueIfNotExist();

			ListCellLabel.ResetDragDestination();
		}

		private void updateItemFieldsValueIfNotExist()
		{
			// Runs once per design session, on the first reset after design mode starts.
			if (!firstTimeCheck)
				return;

			firstTimeCheck = false;

			if (DesignModeEnabled)
			{
				var rec = Items?.FirstOrDefault();
				if (rec != null)
				{
					foreach (ListField field in rec.ListFields)
					{
						if (field.ColumnToShowValue)
						{
							// A visible field whose value is null or an empty string borrows the
							// first non-empty value from the other records, so the sample row
							// shows content.
							if (field.FieldValue != null &&
							   !(field.FieldValue is string str && string.IsNullOrEmpty(str)))
							{
								continue;
							}

							field.Value = findFirstNotEmptyValueForField(field.ColumnName);
						}
					}
				}
			}
		}

		private object findFirstNotEmptyValueForField(string columnName)
		{
			if (RecList == null || RecList.Items == null || String.IsNullOrEmpty(columnName))
				return null;

			var col = RecList.Columns.FirstOrDefault(c => columnName.Equals(c.Name));
			var index = col != null ? RecList.Columns.IndexOf(col) : -1;
			if (index < 0 || index > RecList.Columns.Count)
				return null;

			// Record fields are indexed by the column's position in RecList.Columns. File icons
			// need a non-empty string form, while other columns need only a non-null value.
			var listRec = col.Type == ColType.FILEICON ?
							RecList.Items.FirstOrDefault(lr => !String.IsNullOrEmpty(lr.ListFields[index].FieldValue?.ToString())) :
							RecList.Items.FirstOrDefault(lr => lr.ListFields[index].FieldValue != null);

			var value = listRec?.ListFields[index].FieldValue;
			if (value == null ||
				(value is string str && string.IsNullOrEmpty(str)))
			{
				// File icons without any value fall back to "file_unknown". Other columns may
				// still return null or empty.
				if (RecList.Columns[index].Type == ColType.FILEICON)
					value = "file_unknown";
			}

			return value;
		}

		protected void designUpdateIcons()
		{
		}

		/// <summary>
		/// Set after every applied move. It is not cleared in this part of the class.
		/// </summary>
		internal bool DesignResortAfterChange { get; set; }

		protected void designItemInsertBefore(ListField source, ListField destination = null)
		{
			var fields = Items?.FirstOrDefault()?.ListFields;
			if (destination == null)
			{
				destination = fields?.FirstOrDefault(f => !f.ColumnToShowValue);
			}

			if (source == null || destination == null || fields == null || fields.Count == 0)
				return;

			// A hidden destination gives line, column and order 0. A visible one gives its own
			// line and column and an order one before it.
			var line = destination.ColumnToShowValue ? destination.Line : 0;
			var col = destination.ColumnToShowValue ? destination.ColumnNumber : 0;
			var orderInLine = destination.ColumnToShowValue ? destination.OrderInLine - 1 : 0;

			// If the source would take order 0 or less, it gets 1 and the destination moves to 2.
			// That change is written to the destination's design record as well. For example,
			// destination order 3 gives source 2, and destination order 1 gives source 1 with
			// destination 2.
			if (destination.ColumnToShowValue && orderInLine <= 0)
			{
				orderInLine = 1;
				destination.SetOrderInLine(2);

				int destIndx = fields.IndexOf(destination);
				if (designCurrentItems.Count <= destIndx)
					return;

				Field orderInLineField = getRecordField(designCurrentItems[destIndx], OrderInLineColumnName);
				if (orderInLineField != null)
					orderInLineField.SetPendingValue(2L);
			}

			updateDesignItemsChange(fields, source, destination, line, col, orderInLine, destination.ColumnToShowValue);
		}

		protected void updateDesignItemsChange(List<ListField> designListFields, ListField source, ListField destination, int line, int col, int orderInLine, bool toShow)
		{
			if (designListFields == null || source == null)
				return;

			if (destination == null)
				return;

			// The source index is read before the reorder because design records are looked up by
			// position.
			int srcIndx = designListFields.IndexOf(source);
			designUpdateFieldValues(source, line, col, orderInLine, toShow, srcIndx);

			int destIndx = destination != null ? designListFields.IndexOf(destination) : -1;
			designReorderSourceInFields(designListFields, source, srcIndx, destIndx);

			source.DesignResetText();

			if (destination != null)
			{
				destination.DesignResetText();
			}

			DesignResortAfterChange = true;
		}

		protected void designReorderSourceInFields(List<ListField> designListFields, ListField source, int srcPosition, int dstPosition)
		{
			try
			{
				// reorder current fields
				if (designListFields != null && source != null)
				{
					// ListFields moves the source only when dstPosition is a valid index.
					if (dstPosition >= 0 && designListFields.Count > dstPosition)
					{
						if (designListFields.Contains(source))
						{
							designListFields.Remove(source);
							designListFields.Insert(dstPosition, source);
						}
					}
				}


				// reorder original design items list
				if (designCurrentItems != null)
				{
					if (srcPosition >= 0 && designCurrentItems.Count > srcPosition)
					{
						// The design record at the old position moves to the same target as the
						// field, keeping both lists parallel. Any exception is logged rather than
						// propagated.
						PageRecord src = designCurrentItems[srcPosition];
						designCurrentItems.Remove(src);
						designCurrentItems.Insert(dstPosition, src);
					}
				}
			}
			catch (Exception ex)
			{
				Logger.AddErrorToLog(ex);
			}
		}

		protected void designUpdateFieldValues(ListField source, int line, int col, int orderInLine, bool toShow, int srcPosition)
		{
			if (source == null)
				return;

			// When srcPosition is past the end of the design records, only the ListField is
			// updated.
			var designItem = designCurrentItems != null &&  designCurrentItems.Count > srcPosition ? designCurrentItems[srcPosition] : null;

			source.SetLine(line);

			if (toShow)
			{
				// The column is clamped to 1 or 2. The 0 that comes from a hidden destination
				// becomes 1.
				if (col != 1 && col != 2)
					col = 1;

				source.SetColumn(col);
				source.SetOrderInLine(orderInLine);

				setFieldPendingValue(designItem, LineColumnName, line);
				setFieldPendingValue(designItem, ColumnInLineColumnName, col);
				setFieldPendingValue(designItem, OrderInLineColumnName, orderInLine);

				// A shown field with no title and an empty value gets its title turned on, so the
				// cell is not blank.
				if (!source.ShowTitle && String.IsNullOrEmpty(source.ValueToString(source.FieldValue)))
				{
					setFieldPendingValue(designItem, ShowTitleColumnName, 1);
					source.SetShowTitle(true);
				}
			}

			// Visibility is written only when it changes, to whichever of the ToShow or Show
			// fields getRecordField finds.
			if (source.ColumnToShowValue != toShow)
			{
				source.SetToShow(toShow);

				Field toShowField = getRecordField(designItem, ToShowColumnName, ShowColumnName);
				if (toShowField != null)
					toShowField.SetPendingValue(toShow);
			}
		}

		#endregion
	}
}
