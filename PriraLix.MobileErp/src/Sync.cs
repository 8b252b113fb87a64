/*
 * Pulls a synchronization set from the server and applies it to the local SQLite database, with a
 * static flag that turns away a second run while one is in progress. Synchronize moves the work
 * off the main thread into _synchronize. That method checks the connection, any server message,
 * the server version and, on a first sync, the presence of the system tables, recording the
 * outcome in a sync log row. It then hands the set to ProcessSyncData, which saves changes and
 * tables in one transaction through SaveSyncData and afterwards refreshes caches, pages, contacts,
 * calendar and themes, and may restart the app. insertOneRow is a separate row-by-row loading
 * protocol driven by its caller: row 0 rebuilds a table and opens a transaction, later rows
 * insert, and a negative row closes it, with its query text, row counter and PartPrices lookups
 * kept in static fields between calls.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Plugin.Media.Abstractions;
using XamSvg;
using PriraLix.MobileErp.Models;
using PriraLix.MobileErp.Models.DataModel;

namespace PriraLix.MobileErp
{
    [BasicCommand]
	public static class Sync
	{
		/// <summary>
		/// Prefix that marks a server message as a server exception; formatServerMessage only
		/// rewrites messages that start with it, and the next constants pick which rewrite applies.
		/// </summary>
		const string exceptionOnServerStartMessage = "Exception on server";
		const string errorInSync = "Errors in synchronization query of";
		const string errorDuplicates = "The duplicate key value is";
		const string errorDuplicatesOracle = "ORA-00001";
		const string errorDuplicatesOracle2 = "Received an exception in the synchronization query of ";
		const string storedProcError = "Could not find stored procedure";
		/// <summary>
		/// Not a row cap: insertOneRow refreshes the loading title whenever the row number is a
		/// multiple of this, so at rows 0, 25000, 50000 and so on.
		/// </summary>
		const int backgroundLimit = 25000;
		/// <summary>
		/// True while a synchronization runs; set under executeLock in _synchronize and cleared by
		/// syncRelease.
		/// </summary>
		static bool executingNow = false;
		static object executeLock = new object();

		[BasicCommand]
		public static void AddBasicCommands()
		{
			// Registers a "Sync" basic command that starts a manual synchronization, so connection
			// errors are reported to the user.
			Command.BasicCommands["Sync"] = new BaseCommandParameters(r => Synchronize(manualSync: true), true, false);
		}

		public static bool SyncInProgress => executingNow;

		public static void ShowSyncLoadingMessage()
		{
			PopupMenu.ShowLoading(TranslateExtensions.translateDictKey("sync_msg"), false, true);
		}

		/// <summary>
		/// When called on the main thread, the whole synchronization is pushed onto a thread-pool
		/// task so database and network work do not block the UI; on other threads it runs
		/// directly.
		/// </summary>
		public static async Task<bool> Synchronize(bool manualSync = false, bool tryAndUpdate = false)
		{
			if (App.IsMainThread)
			{
				return await Task.Run(async () => await _synchronize(manualSync, tryAndUpdate));
			}

			return await _synchronize(manualSync, tryAndUpdate);
		}

		/// <summary>
		/// Returns false when the run is refused or stops early, and true once the sync data was
		/// handed to ProcessSyncData or an exception after the early checks was logged, so true
		/// means the run happened rather than that it succeeded.
		/// </summary>
		public static async Task<bool> _synchronize(bool manualSync = false, bool tryAndUpdate = false)
		{
			Database.UpdateFilesPath();
			// Test and set happen under one lock so two concurrent callers cannot both see false;
			// the loser returns without calling syncRelease, which leaves the flag owned by the
			// run in progress.
			lock(executeLock)
            {
				if (executingNow)
				{
					return false;
				}
				executingNow = true;
			}
			SyncData sd = null;
			int rowid = -1;
			try
			{
				Connection connection = Connection.ActiveConnection;
				// No active connection, no network or no password ends the run here, and the guard
				// flag must be released on this path as on every other.
				if (connection == null || await WebServiceClient.ErrorIfNotConnected(manualSync) || !await connection.GetPassword())
				{
					syncRelease(sd);
					return false;
				}
				// Errors left from an earlier sync are offered for retry before new data is
				// fetched; on confirmation they are retried in one transaction, and error and
				// pending lists are reset whether or not a retry failed.
				if (connection.AllErrors?.Count > 0)
				{
					if (await App.INSTANCE.ShowWarningAndWait(TranslateExtensions.translateDictKey("sync_retry_errors_label"), "warning_title", buttonsMode: OkCancelMode.None))
					{
						Record failedRec = null;
						connection.RunInTransaction(() =>
						{
							connection?.RetryErrors(ref failedRec);
						});
						connection.ResetErrors();
						connection.ResetPendingChanges();
						// RetryErrors reports the record that failed through the ref argument;
						// only a ChangeRecord leads to the prompt that opens the change list, with
						// its timestamp in the text.
						if (failedRec != null)
						{
							if (failedRec is ChangeRecord c)
							{
								await NavigateToChanges(string.Format(TranslateExtensions.translateDictKey("change_no_father"), c.Timestamp));
							}
						}
					}
				}
				if (!tryAndUpdate)
				{
					ShowSyncLoadingMessage();
				}
				// The returned id names the log row that the RecordActionEnd and
				// RecordActionEndClient calls below complete; it stays -1 if the code fails before
				// this line.
				rowid = Connection.RecordSyncStart();
				Exception syncError = null;

				// Fetch failures are captured rather than thrown so the null-data branch below can
				// log the message, report it and restart the app.
				try
				{
					sd = await WebServiceClient.INSTANCE?.GetSyncData();
				}
				catch (Exception ex)
				{
					syncError = ex;
				}

				// No sync data means nothing to apply: the error is shown to the user in a normal
				// sync, only logged when tryAndUpdate is set, and the app restarts only in a
				// normal sync.
				if (sd == null)
				{
					PopupMenu.HideLoading();
					Connection.RecordActionEndClient(rowid, syncError?.Message);
					if (syncError != null)
					{
						if (!tryAndUpdate)
						{
							await App.INSTANCE.ShowExceptionAndWait(syncError);
						}
						else
						{
							Logger.AddErrorToLog(syncError);
						}
					}
					if (!tryAndUpdate)
					{
						await App.Restart();
					}
					syncRelease(sd);
					return false;
				}
				App.UpdateDebugState(sd.ServerMessage?.DebugNeeded ?? false);
				// A non-empty server message is shown to the user, and for ServerTypes.Happy it
				// ends the run; for other server types the sync continues with the same data.
				if (sd.ServerMessage != null && !string.IsNullOrEmpty(sd.ServerMessage.Message))
				{
					PopupMenu.HideLoading();
					Connection.RecordActionEnd(rowid, sd.ServerMessage.Message, true);
					// This exact server text triggers a refresh of the authorization token before
					// the message is shown.
					if ("You were not authorized to access this server. Please contact your system administrator".Equals(sd.ServerMessage.Message))
					{
						await connection.RefreshAuthorizationToken();
					}
					// Messages are passed through formatServerMessage unless the server asked for
					// debug output, in which case the raw text is shown.
					await ShowServerErrorWithShare(sd.ServerMessage, formatUserMessage: !sd.ServerMessage.DebugNeeded);
					if (connection.ServerType == ServerTypes.Happy)
					{
						syncRelease(sd);
						return false;
					}
				}
				if (string.IsNullOrEmpty(sd.ServerVersion) || string.CompareOrdinal(sd.ServerVersion, "2.2.0.0") < 0)
				{
					PopupMenu.HideLoading();
					string msg = TranslateExtensions.translateDictKey("server_too_old");
					Connection.RecordActionEnd(rowid, msg, true);
					await App.INSTANCE.ShowErrorAndWait(msg, title: "message_title");
					syncRelease(sd);
					return false;
				}

				// Keeps the in-memory connection and its database row in step with the version the
				// server last reported.
				if (!sd.ServerVersion.Equals(connection?.ServerVersion))
				{
					connection.ServerVersion = sd.ServerVersion;
					Database.ExecuteNonQuery("update Connection set ServerVersion = ? where Id = ?;", sd.ServerVersion, connection.Id);
				}

				// An empty SyncTimestamp means this connection has not completed a sync yet, and
				// only then must every system table be present in the set.
				var res = Database.ExecuteQuery(@"select SyncTimestamp from Connection where Id = ?", connection?.Id, typeof(string));
				var ts = res?.Select(res => (string)res[0]).FirstOrDefault();
				if (string.IsNullOrEmpty(ts))
				{
					// First name from SyncData.SystemTables that does not appear among the
					// received table names, or null when all are present.
					string errTable = SyncData.SystemTables?.FirstOrDefault(t => t != null && sd.Tables?.Select(tt => tt?.Name)?.Contains(t) == false);
					if (!string.IsNullOrEmpty(errTable))
					{
						PopupMenu.HideLoading();
						string errMessage = Translate.getTranslation("critical_table_is_missing");
						string errToLog = errMessage;
						// Picks the log text: some system tables arrived, so the missing one is
						// named; none arrived but other tables did; or the set held no tables at
						// all.
						if (SyncData.SystemTables?.Any(t => t != null && sd.Tables?.Select(tt => tt?.Name)?.Contains(t) == true) == true)
						{
							errToLog = "At least one of critical application definitions(" + errTable + " table) was missing.";
							Logger.AddMessageToLog(errToLog);
						}
						else if (sd.Tables?.Count > 0)
						{
							errToLog = "Application definitions were not found in synchronization set.";
							Logger.AddMessageToLog(errToLog);
						}
						else
						{
							errToLog = "No data was found in synchronizaiton set";
							Logger.AddMessageToLog(errToLog);
						}
						string mt = ", ";
						// All missing system table names are logged joined by ", " so support can
						// see every gap, not only the first.
						string missingTables = string.Join(mt, SyncData.SystemTables?.Where(t => t != null && sd.Tables?.Select(tt => tt?.Name)?.Contains(t) == false));
						Logger.AddMessageToLog("Missing tables: " + missingTables);

						Connection.RecordActionEnd(rowid, errToLog, true);
						if (!tryAndUpdate)
						{
							await App.INSTANCE.ShowErrorAndWait(errMessage, title: "message_title");
							await App.Restart();
						}
						syncRelease(sd);
						return false;
					}
				}
				// The log row gets the first client-change error message if there is one,
				// otherwise "OK, Full Rebuild" for a rebuild set or "OK".
				string errs = firstSyncMessage(sd);
				Connection.RecordActionEnd(rowid, !string.IsNullOrEmpty(errs) ? errs : sd.RebuildRequired ? "OK, Full Rebuild" : "OK");
				await ProcessSyncData(sd, false, fromSync: true, showHandleAction: true);

				Connection.RecordActionEndClient(rowid, null);
			}
			catch (Exception ex)
			{
				Logger.AddErrorToLog(ex);
				Connection.RecordActionEndClient(rowid, ex.Message);
			}
			finally
			{
				syncRelease(sd);
			}
			// Reached after a completed run and after a caught exception; early returns skip it.
			BaseViewModel.ResetMaxChangesCount();
			return true;
		}

		/// <summary>
		/// Shows a server message in an error dialog; when the server sent a stack trace, the full
		/// text with system info and time is logged and offered as share text.
		/// </summary>
		internal static async Task ShowServerErrorWithShare(ServerMessage sm, string title = null, bool formatUserMessage = false, bool showDefaultMessage = false, bool addToLog = true)
		{
			if (sm == null)
			{
				return;
			}
			string longMessag = null;
			if (!string.IsNullOrEmpty(sm.StackTrace))
			{
				longMessag = "Server message:\r\n" + sm.Message + "\r\nServer stack trace:\r\n" + sm.StackTrace;
				Logger.AddMessageToLog(longMessag);
				longMessag = Logger.AddTimeToMessage(Logger.BasicSystemInfo() + "\r\n" + longMessag);
			}
			string header = string.IsNullOrEmpty(title) ? "message_title" : title;
			// formatUserMessage wins over showDefaultMessage; with neither set the raw server text
			// is shown.
			string msg = formatUserMessage ? formatServerMessage(sm.Message) : showDefaultMessage ? App.INSTANCE.GetServerErrorMessage() : sm.Message;
			await App.INSTANCE.ShowErrorAndWait(msg, addToLog, header, shareText: longMessag);
		}

		/// <summary>
		/// Clears the guard flag and disposes the sync data; _synchronize calls it on every early
		/// return and again in its finally block.
		/// </summary>
		internal static void syncRelease(SyncData sd)
		{
			executingNow = false;
			if (sd != null)
			{
				sd.Dispose();
			}
		}

		/// <summary>
		/// Turns a raw server exception message into the app's generic server error text with a
		/// translated detail, and returns any message that does not start with the exception prefix
		/// unchanged.
		/// </summary>
		internal static string formatServerMessage(string msg)
		{
			bool serverError = !string.IsNullOrEmpty(msg) && msg.StartsWith(exceptionOnServerStartMessage);
			string errMessage = string.Empty;
			if (serverError)
			{
				if (msg.Contains(errorInSync))
				{
					// The table name is the text between the first two apostrophes, so "...query
					// of 'Orders' failed" yields "Orders".
					int tableNameStartIndex = msg.IndexOf('\'') + 1;
					int tableNameEndIndex = msg.IndexOf('\'', tableNameStartIndex);
					string tableName = msg.Substring(tableNameStartIndex, tableNameEndIndex - tableNameStartIndex);
					errMessage = " " + string.Format(Translate.getTranslation("table_sync_error"), tableName);
				}
				else if (msg.Contains(storedProcError))
				{
					errMessage = "\n\n" + TranslateExtensions.translateDictKey("stored_procedure_error") + "\n\n";
				}
				else if (msg.Contains(errorDuplicates))
				{
					int fieldNameInd = msg.IndexOf(errorDuplicates) + errorDuplicates.Length;
					// Text after the duplicate-key phrase is split on commas and the second and
					// third parts are used: " A, B, C" gives table "B" and field "C"; with fewer
					// than three parts no detail is added.
					string[] fields = msg.Substring(fieldNameInd).Split(',');
					if (fields.Length > 2)
					{
						string tableName = fields[1].Trim();
						string fieldName = fields[2].Trim();
						errMessage = string.Format("\n\n" + TranslateExtensions.translateDictKey("duplicate_key_error") + "\n\n", tableName, fieldName);
					}
				}
				else if (msg.Contains(errorDuplicatesOracle) && msg.Contains(errorDuplicatesOracle2))
				{
					int stringStart = msg.IndexOf(errorDuplicatesOracle2) + errorDuplicatesOracle2.Length;
					// Split on apostrophes after the second Oracle phrase, the quoted name lands
					// at index 1: "'Orders' x" splits to "", "Orders", " x", so the table is
					// "Orders"; the field slot is left empty.
					string[] result = msg.Substring(stringStart).Split('\'');
					if (result.Length > 2)
					{
						string tableName = result[1].Trim();
						errMessage = string.Format("\n\n" + TranslateExtensions.translateDictKey("duplicate_key_error") + "\n\n", tableName, string.Empty);
					}
				}
			}
			return serverError ? App.INSTANCE.GetServerErrorMessage(errMessage) : msg;
		}

		/// <summary>
		/// Applies a sync set locally; with reportOnly nothing is saved and only the report
		/// notification is raised, otherwise data is saved and design, theme and navigation changes
		/// follow.
		/// </summary>
		public static async Task ProcessSyncData(SyncData sd, bool reportOnly, bool fromSync = false, bool showHandleAction = false)
		{
			// if synchronization completed, save all data in local db
			bool syncedTSupdated = !reportOnly && SaveSyncData(sd);
			// A rebuild or an invalid connection marks the connection invalid before caches and
			// pages are refreshed.
			if (!Connection.IsActiveAndValid || sd.RebuildRequired)
			{
				Connection.ActiveConnection?.UpdateValidation(false);
			}
			if (sd.RebuildRequired)
			{
				Connection.ActiveConnection?.RefreshCache();
			}
			else if (sd.Tables.Any(t => t.Name.Equals("CommandItems")))
			{
				BaseTable.resetCommandItems();
			}
			if (sd.RebuildRequired || Connection.ActiveConnection?.HasConnectionPages() != true)
			{
				Connection.ActiveConnection?.SyncConnectionPages();
			}

			if (SyncSettings.SyncContactState)
			{
				Contact.SyncContacts(sd.RebuildRequired, sd.Tables);
			}

			if (SyncSettings.SyncCalendarState)
			{
				await Calendar.SyncTasks(sd.Tables);
			}

			if (sd.RebuildRequired && sd.Tables != null)
			{
				var apptable = sd.Tables.FirstOrDefault(t => t.Name.Equals("AppCompanies"));
				Connection.ActiveConnection?.SyncConnectionCompanies(apptable);
			}
			await CheckSNSValues();
			if (fromSync)
			{
				PopupMenu.HideLoading();
			}

			// Report-only sets with tables raise OnSynchronized with the report flag set so
			// handlers fill the records view without a save.
			if (reportOnly && sd?.Tables?.Count > 0) //only fill records table
			{
				await App.OnSynchronized(new SynchronizedEventArgs(sd, true));
			}

			// Everything below needs a successful save, which also moves the connection's
			// SyncTimestamp forward so the next sync starts from this set.
			if (syncedTSupdated)
			{
				Database.ExecuteNonQuery("update Connection set SyncTimestamp = ? where Id = ?", sd.Timestamp, Connection.ActiveConnection?.Id);
                Connection.ActiveConnection.SyncTimestamp = sd.Timestamp;
				// Old location logs are pruned only when the preference names the active
				// connection as the one being worked in.
				var wnic = Preference.GetValue("WorkingNowInConnection");
				if (!string.IsNullOrEmpty(wnic) && wnic.Equals(Connection.ActiveConnection?.Name))
				{
					Database.DeleteOldLocationLogs();
				}
				bool designerModeChanged = false;
				SynchronizedEventArgs sa = new SynchronizedEventArgs(sd, false);
				// A Languages table in the set resets the cached signature size kept in the
				// database.
				if (sd.Tables.Any(t => "Languages".Equals(t?.Name)))
				{
					SignatureViewModel.ResetDbSignatureSize();
				}
				// Rebuilds and sets touching system tables reset the screen state and design mode;
				// a developer app skips this unless isDeveloperAppRebuildAnyway says otherwise.
				if ((sd.RebuildRequired || sd.Tables.Any(t => SyncData.SystemTables.Contains(t.Name)) || sd.Tables.Any(t => SyncData.NonMandatorySystemTables.Contains(t.Name))) && (!isDeveloperApp() || isDeveloperAppRebuildAnyway(sd)))
				{
					DisplaySettings.ResetScreenState();
					designerModeChanged = true;
					Connection.ActiveConnection?.UpdateDesignMode();
				}
				else
				{
					// RebuildRequired is cleared before OnSynchronized, so a handler that sets it
					// back to true is read below as a request to rebuild.
					sd.RebuildRequired = false;
					await App.OnSynchronized(sa);
					designerModeChanged = sd.RebuildRequired;
				}
				bool themesChanged = Theme.SyncThemesTableInTransaction(sd);
				designerModeChanged = themesChanged || designerModeChanged;
				if (themesChanged)
				{
					await Theme.UpdateCurrentTheme();
				}
				// The server value "_password_" in OptionalData sends the user to the connections
				// screen.
				if (!string.IsNullOrEmpty(sd.ConnParams?.OptionalData) && "_password_".Equals(sd.ConnParams.OptionalData))
				{
					await App.INSTANCE.NavigateToType(new ConnectionsViewModel().GetType(), null);
				}
				if (designerModeChanged && Connection.ActiveConnection.IsValid == true)
				{
					AppSettings.UpdateSettings();
					// When this call came from an action rather than a sync, and the server
					// returned 0 with a message, the restart is deferred until the action
					// finishes; otherwise the app restarts now.
					if (!fromSync && sd.ServerMessage?.ReturnValue == 0 && !string.IsNullOrEmpty(sd.ServerMessage.Message))
					{
						Action.RebuildAfterActionFinished = true;
					}
					else
					{
						await App.Restart();
					}
				}
				else if (sa.NavigationStackInvalid)
				{
					await App.INSTANCE.RemoveInvalidPages();
				}

				// Counts distinct primary key, table and message triples among error changes, so
				// the same error reported twice counts once; the count chooses between the
				// singular and plural text.
				int? errorsChanged = sd.ClientChanges?.Where(c => c.Status == Status.Error && !string.IsNullOrEmpty(c.Message))?.Select(c => c.PrimaryKey + "@" + c.TableName + "@" + c.Message)?.Distinct()?.Count();
				if (errorsChanged > 0)
				{
					string errMsg = firstSyncMessage(sd);
					if (!string.IsNullOrEmpty(errMsg))
					{
						errMsg = string.Format(TranslateExtensions.translateDictKey(errorsChanged > 1 ? "sync_errors_msg" : "sync_one_error_msg"), errMsg);
						// With showHandleAction the user may open the change list; otherwise only
						// the error dialog is shown.
						if (showHandleAction)
						{
							await NavigateToChanges(errMsg);
						}
						else
						{
							await App.INSTANCE.ShowErrorAndWait(errMsg);
						}
					}
				}
				PriraLix.MobileErp.Models.Templates.UpdateTemplatesTable(sd);
				var test = DisplaySettings.DeviceScreenState;
			}
		}

		/// <summary>
		/// True when the current view model is a ConnectionsViewModel, or when the server deleted
		/// SysTables or SysTableColumns rows, or SysCommands rows while design mode is off.
		/// </summary>
		static bool isDeveloperAppRebuildAnyway(SyncData sd)
		{
			var vm = App.INSTANCE.CurrentViewModel;
			bool hasCommand = !vm.DesignModeEnabled && sd.ClientChanges.Any(c => c.Status == Status.Deleted && c.TableName.Equals("SysCommands"));
			return (vm is ConnectionsViewModel || hasCommand) || sd.ClientChanges.Any(c => c.Status == Status.Deleted && (c.TableName.Equals("SysTables") || c.TableName.Equals("SysTableColumns")));
		}

		/// <summary>
		/// Treats the app as a developer app when the active connection is valid, SysPage, SysList
		/// and SysTable pages exist and SysTables holds at least one row.
		/// </summary>
		internal static bool isDeveloperApp()
		{
			return Connection.IsActiveAndValid && BaseTable.PageExists("SysPage") && BaseTable.PageExists("SysList") && BaseTable.PageExists("SysTable") &&
				Connection.ActiveConnection.ExecuteQuery("select 1 from SysTables limit 1").Count() > 0;
		}

		/// <summary>
		/// Picks one error message to show: errors whose text is not one of the two generic
		/// messages come first, then errors on tables without a father table, then the lowest
		/// RowId.
		/// </summary>
		static string firstSyncMessage(SyncData sd)
		{
			return sd?.ClientChanges?.Where(c => c.Status == Status.Error && !string.IsNullOrEmpty(c.Message))?.OrderBy(c => c.Message.Equals("Error while loading records to Priority") ||
				c.Message.Equals("שגיאה בטעינת רשומות לפריוריטי") ? 2 : 1).ThenBy(c => !string.IsNullOrEmpty(BaseTable.GetTable(c.TableName)?.FatherName) ? 2 : 1).ThenBy(c => c.RowId)?.Select(c => c.Message)?.FirstOrDefault();
		}

		public static async Task NavigateToChanges(string msg)
		{
			if (await App.INSTANCE.ShowWarningAndWait(msg, buttonsMode: OkCancelMode.HandleDismiss))
			{
				navigateToLogs();
			}
		}

		/// <summary>
		/// Presentation is queued on the main thread because this can be reached from the
		/// background sync task.
		/// </summary>
		static void navigateToLogs()
		{
			Device.BeginInvokeOnMainThread(async () =>
			{
				await new ChangeList().Present();
			});
		}

		/// <summary>
		/// Returns true only when client changes were present and the inner save finished; a null
		/// ClientChanges saves nothing and leaves the sync timestamp unchanged.
		/// </summary>
		public static bool SaveSyncData(SyncData sd)
		{
			if (sd.ClientChanges == null)
			{
				return false;
			}
			try
			{
				// SQLite durability and the rollback journal are switched off around the bulk
				// transaction for speed and restored to synchronous ON and journal mode DELETE
				// after it commits.
				Connection.ActiveConnection.ExecuteNonQuery("PRAGMA synchronous=OFF");
				Connection.ActiveConnection.ExecuteQuery("PRAGMA journal_mode=OFF");
				Connection.ActiveConnection.RunInTransaction(() => SaveSyncDataInner(sd));
				Connection.ActiveConnection.ExecuteNonQuery("PRAGMA synchronous=ON");
				Connection.ActiveConnection.ExecuteQuery("PRAGMA journal_mode=DELETE");
				return true;
			}
			catch (Exception ex)
			{
				App.INSTANCE.ShowException(ex);
			}
			return false;
		}

		/// <summary>
		/// Full rebuild of the local schema: drops the Table and TableColumn metadata, recreates
		/// the internal tables and rebuilds every received table except those loaded separately
		/// through insertOneRow.
		/// </summary>
		static void recreateDb(SyncData sd)
		{
			Connection.ActiveConnection.ClearQueryCache();
			// The query cache is cleared even when there are no tables to rebuild.
			if (sd == null || sd.Tables == null || sd.Tables.Count == 0)
			{
				return;
			}
			BaseTable.GetTable("Table");
			Connection.ActiveConnection.ExecuteNonQuery("drop table if exists \"TableColumn\"");
			Connection.ActiveConnection.ExecuteNonQuery("drop table if exists \"Table\"");
			Connection.ActiveConnection.EnsureCreateInternalTables();
			recreateTables(sd.Tables.Where(t => !BaseTable.IsCreatedSeparately(t.Name)));
		}

		/// <summary>
		/// Rebuilds each table from its definition: drop, create with the column definitions, add
		/// key indexes and, when needed, an index on the father key.
		/// </summary>
		static void recreateTables(IEnumerable<Table> tbl)
		{
			foreach (Table t in tbl)
			{
				var delCol = new TableColumn()
				{
					Name = "_DeletionMarker_",
					IsDeletionMarker = true,
					Type = ColType.Boolean,
					TableName = t.Name
				};
				// Every local table gets a boolean deletion marker column; it is added to the
				// definition itself, so later insert queries built from t.Columns include it.
				if (!t.Columns.Any(cols => delCol.Name.Equals(cols.Name)))
				{
					t.Columns.Add(delCol);
				}
				Connection.ActiveConnection.ExecuteNonQuery(string.Format("drop table if exists \"{0}\"", t.Name));
				Connection.ActiveConnection.ExecuteNonQuery("create table if not exists \"" + t.Name + "\" (\n" +
					string.Join(",\n", t.Columns.Select(c => c.SqlDefinition).ToArray()) + ")");
				foreach (TableKey key in t.Keys)
				{
					string ind = "create" + (key.IsUnique ? " unique " : " ") + "index if not exists \"" + key.Name + "\" on \"" + t.Name +
						"\" (\"" + string.Join("\", \"", key.Cols.ToArray()) + "\")";
					Connection.ActiveConnection.ExecuteNonQuery(ind);
				}
				TableColumn fk = t.Columns.FirstOrDefault(a => a.IsFK);
				// The father-key index is added only when no key already starts with the first FK
				// column, since such a key index can already serve lookups by it.
				if (fk != null && !t.Keys.Any(a => fk.Name.Equals(a.Cols.ElementAt(0))))
				{
					string ind = "create index if not exists \"_" + t.Name + "_FatherKeyIndex\" on \"" + t.Name +
						"\" (\"" + fk.Name + "\")";
					Connection.ActiveConnection.ExecuteNonQuery(ind);
				}
			}
		}

		/// <summary>
		/// Merges the server's verdict on each client change into the local Change rows, matched by
		/// RowId, and repairs local data that depended on temporary "New" keys.
		/// </summary>
		static void submitChanges(List<Change> clientChanges, List<Change> uncommittedChanges, bool rebuild)
		{
			foreach (Change c in clientChanges)
			{
				Change myc = uncommittedChanges.FirstOrDefault(myc => myc.RowId == c.RowId);
				BaseTable bt = BaseTable.GetTable(c.TableName);
				Column fk = bt?.Columns?.FirstOrDefault(col => col.IsFK);
				Column pk = bt?.Columns?.FirstOrDefault(col => col.IsPK);
				if (c.ColumnName.Equals(fk?.Name) || c.ColumnName.Equals(pk?.Name))
				{
					// When the server returns a malformed temporary key but the local change still
					// holds a well-formed "New" key, the local key is kept so the change still
					// points at its local record.
					if (Change.IsMalformedNew(c.Value) && myc != null && myc.Value != null && myc.Value.StartsWith("\u2000New\u2001"))
					{
						c.Value = myc.Value;
					}
				}
				if (Change.IsMalformedNew(c.PrimaryKey) && myc != null && myc.PrimaryKey != null && myc.PrimaryKey.StartsWith("\u2000New\u2001"))
				{
					c.PrimaryKey = myc.PrimaryKey;
				}
				if (Change.IsMalformedNew(c.FatherKey) && myc != null && myc.FatherKey != null && myc.FatherKey.StartsWith("\u2000New\u2001"))
				{
					c.FatherKey = myc.FatherKey;
				}
				// An error reported on the delete-marker column takes the status of the matching
				// deleted change for the same table and primary key, if one exists.
				if (c.Status == Status.Error && c.ColumnName.StartsWith(" \u2000Del\u2001"))
				{
					Change chd = clientChanges.FirstOrDefault(cd => cd.TableName.Equals(c.TableName) && cd.Deleted && cd.PrimaryKey.Equals(c.PrimaryKey));
					if (chd != null)
					{
						c.Status = chd.Status;
					}
				}
				// Once a deletion is confirmed, an attached file is removed from the device and
				// the change no longer claims a file.
				if (c.Status == Status.Deleted)
				{
					if (c.HasFile)
					{
						DependencyService.Get<IFileManagement>().DeleteFile(c.Value);
						c.HasFile = false;
					}
					// A deleted record that was created locally, with a primary key equal to its
					// "New" value, loses its local row; in a rebuild the table is recreated
					// anyway, so only OrigValue records the temporary key.
					if (myc != null && myc.Value.StartsWith("\u2000New\u2001") && myc.PrimaryKey.Equals(myc.Value) && bt != null && pk != null)
					{
						if (!rebuild)
						{
							string delrec = string.Format("delete from {0} where {1} = ?", bt.Name, pk.Name);
							Connection.ActiveConnection.ExecuteNonQuery(delrec, myc.Value);
						}
						c.OrigValue = myc.Value;
					}
				}
				else if (c.Status == Status.Error && myc != null && !rebuild && myc.Value.StartsWith("\u2000New\u2001") && fk != null && c.ColumnName.Equals(fk.Name) &&
					c.FatherKey != null && !c.FatherKey.StartsWith("\u2000New\u2001"))
				{
					string up = string.Format("update {0} set {1} = ? where {1} = ?", bt.Name, fk.Name);
					Connection.ActiveConnection.ExecuteNonQuery(up, c.FatherKey, myc.Value);
				}
				// The in-memory change is updated as well so lists held by the connection match
				// the Change table.
				if (myc != null)
				{
					myc.Status = c.Status;
					myc.Message = c.Message;
					myc.PrimaryKey = c.PrimaryKey;
					myc.FatherKey = c.FatherKey;
					myc.Value = c.Value;
					myc.HasFile = c.HasFile;
				}
				Connection.ActiveConnection.ExecuteNonQuery("update Change set Status = ?, Message = ?, PrimaryKey = ?, FatherKey = ?, Value = ?, HasFile = ?" +
					" where rowid = ?", (int)c.Status, c.Message, c.PrimaryKey, c.FatherKey, c.Value, c.HasFile, c.RowId);
			}
		}

		/// <summary>
		/// Insert statement built at row 0 for the current table and reused for every later row of
		/// that table.
		/// </summary>
		static string insertOneRowQuery;
		/// <summary>
		/// Last row that arrived with rchars set, or -1 after row 0; the closing call reports it
		/// plus one as the loaded row count.
		/// </summary>
		static int lastrow = 0;

		/// <summary>
		/// Row loading protocol: row 0 recreates the table and opens a transaction, each call with
		/// values inserts one row, and a negative row ends the transaction and records column
		/// metadata; every call returns 1.
		/// </summary>
		public static int insertOneRow(int currow, Table t, string[] values, int[] rchars, string[] urls, bool ishtml)
		{
			if (currow < 0)
			{
				if (!Connection.ServerVersionIsOrGreaterThan("3.2.0.0"))
				{
					CleanPartPricesDict();
				}
				Connection.ActiveConnection.EndTransaction();
				Connection.ActiveConnection.ExecuteNonQuery("PRAGMA synchronous=ON");
				Connection.ActiveConnection.ExecuteQuery("PRAGMA journal_mode=DELETE");
				// cleanAll true marks the table as created separately, so recreateDb leaves it out
				// of later full rebuilds.
				insertTableColumns(t, true);
				if (rchars != null)
				{
					Device.BeginInvokeOnMainThread(async () =>
					{
						PopupMenu.HideLoading();
						// With lastrow 9 the text reports 10 rows; with lastrow -1 the no-rows
						// text names the table instead.
						string text = lastrow >= 0 ? string.Format(Translate.getTranslation("finish_loading"), lastrow + 1) : string.Format(Translate.getTranslation("finish_loading_no_rows"), t?.Name);
						if (!WebServiceClient.NoEndMessage)
						{
							await App.INSTANCE.ShowErrorAndWait(text, false);
						}
						Logger.AddMessageToLog(text + " TableName: " + t?.Name + "\n");
					});
				}
				return 1;
			}
			if (currow == 0)
			{
				// The table's metadata rows are deleted before the table is rebuilt so the closing
				// call writes fresh metadata.
				Connection.ActiveConnection.ExecuteNonQuery("delete from \"TableColumn\" where \"TableName\" = ?", t.Name);
				Connection.ActiveConnection.ExecuteNonQuery("delete from \"Table\" where \"Name\" = ?", t.Name);
				Connection.ActiveConnection.ClearQueryCache();
				recreateTables(new List<Table>() { t });
				if (values != null && !Connection.ServerVersionIsOrGreaterThan("3.2.0.0"))
				{
					PreparePartPricesDict(t);
				}
				insertOneRowQuery = "insert into \"" + t.Name + "\" (\"" + string.Join("\", \"", t.Columns.Select(c => c.Name)) + "\")\n" +
					"values(" + string.Join(", ", t.Columns.Select(c => "?")) + ")";
				// Synchronous writes and the journal stay off for the whole load and are restored
				// in the negative-row call.
				Connection.ActiveConnection.ExecuteNonQuery("PRAGMA synchronous=OFF");
				Connection.ActiveConnection.ExecuteQuery("PRAGMA journal_mode=OFF");
				Connection.ActiveConnection.BeginTransaction();
				lastrow = -1;
			}
			if (currow % backgroundLimit == 0)
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					PopupMenu.SetLoadingTitle(string.Format(Translate.getTranslation("inserting_data"), currow));
				});
			}
			// A call without values only advances progress and the end-of-table marker; nothing is
			// inserted.
			if (values != null)
			{
				// Older servers get the PartPrices denormalized columns filled from local lookups;
				// newer servers get Hebrew text and URL conversion when rchars is given.
				if (!Connection.ServerVersionIsOrGreaterThan("3.2.0.0"))
				{
					UpdatePartPrices(t, values);
				}
				else if (rchars != null)
				{
					UpdateHebrewFields(t, values, rchars, urls, ishtml);
				}
				Connection.ActiveConnection.ExecuteNonQuery(insertOneRowQuery, values);
			}
			if (rchars != null)
			{
				lastrow = currow; //mark end of table
			}
			return 1;
		}

		/// <summary>
		/// Lookups keyed by PrimaryKey from Parts (name, number, family name, family number),
		/// Customers (name, number) and Currencies (code), plus the PartPrices column positions
		/// they fill; they are set only while PartPrices is loading.
		/// </summary>
		static Dictionary<long, Tuple<string, string, string, string>> partpricesPart = null;
		static Dictionary<long, Tuple<string, string>> partpricesCust = null;
		static Dictionary<long, string> partpricesCurr = null;
		static int partpricesNameIndex;
		static int partpricesKeyIndex;
		static int partpricesNoIndex;
		static int partpricesCNameIndex;
		static int partpricesCKeyIndex;
		static int partpricesCNoIndex;
		static int partpricesUrlIndex;
		static int partpricesCurrencyCodeIndex;
		static int partpricesFamilyNoIndex;
		static int partpricesFamilyNameIndex;
		static int partpricesCurrencyKeyIndex;

		/// <summary>
		/// Drops the lookups and sets every column position to -1 so UpdatePartPrices finds nothing
		/// to fill.
		/// </summary>
		static void CleanPartPricesDict()
		{
			partpricesPart = null;
			partpricesCust = null;
			partpricesCurr = null;
			partpricesNameIndex = partpricesKeyIndex = partpricesNoIndex = partpricesCNameIndex = partpricesCKeyIndex = 
				partpricesCNoIndex = partpricesUrlIndex = partpricesCurrencyCodeIndex = partpricesFamilyNoIndex = 
				partpricesFamilyNameIndex = partpricesCurrencyKeyIndex = -1;
		}

		/// <summary>
		/// Loads the three lookups and finds the PartPrices column positions; for any other table
		/// it only clears the lookups.
		/// </summary>
		static void PreparePartPricesDict(Table t)
		{
			CleanPartPricesDict();
			if (!t.Name.Equals("PartPrices"))
			{
				return;
			}
			partpricesPart = new Dictionary<long, Tuple<string, string, string, string>>();
			partpricesCust = new Dictionary<long, Tuple<string, string>>();
			partpricesCurr = new Dictionary<long, string>();
			var tl = Connection.ActiveConnection.ExecuteQuery("select PrimaryKey, PartName, PartNo, FamilyName, FamilyNo from Parts", typeof(long), typeof(string), typeof(string), typeof(string), typeof(string)).ToList();
			if (tl != null && tl.Count() > 0)
			{
				foreach (var r in tl)
				{
					partpricesPart[(long)r[0]] = new Tuple<string, string, string, string>((string)r[1], (string)r[2], (string)r[3], (string)r[4]);
				}
			}
			tl = Connection.ActiveConnection.ExecuteQuery("select PrimaryKey, CustomerName, CustomerNo from Customers", typeof(long), typeof(string), typeof(string)).ToList();
			if (tl != null && tl.Count() > 0)
			{
				foreach (var r in tl)
				{
					partpricesCust[(long)r[0]] = new Tuple<string, string>((string)r[1], (string)r[2]);
				}
			}
			tl = Connection.ActiveConnection.ExecuteQuery("select PrimaryKey, CurrencyCode from Currencies", typeof(long), typeof(string)).ToList();
			if (tl != null && tl.Count() > 0)
			{
				foreach (var r in tl)
				{
					partpricesCurr[(long)r[0]] = (string)r[1];
				}
			}
			partpricesNameIndex = t.Columns.IndexOf(t.Columns.FirstOrDefault(p => p.Name == "PartName"));
			partpricesKeyIndex = t.Columns.IndexOf(t.Columns.FirstOrDefault(p => p.Name == "PartKey"));
			partpricesNoIndex = t.Columns.IndexOf(t.Columns.FirstOrDefault(p => p.Name == "PartNo"));
			partpricesUrlIndex = t.Columns.IndexOf(t.Columns.FirstOrDefault(p => p.Name == "Url"));
			partpricesCurrencyKeyIndex = t.Columns.IndexOf(t.Columns.FirstOrDefault(p => p.Name == "Currency"));
			partpricesCurrencyCodeIndex = t.Columns.IndexOf(t.Columns.FirstOrDefault(p => p.Name == "CurrencyCode"));
			partpricesFamilyNoIndex = t.Columns.IndexOf(t.Columns.FirstOrDefault(p => p.Name == "FamilyNo"));
			partpricesFamilyNameIndex = t.Columns.IndexOf(t.Columns.FirstOrDefault(p => p.Name == "FamilyName"));
			partpricesCNameIndex = t.Columns.IndexOf(t.Columns.FirstOrDefault(p => p.Name == "CustomerName"));
			partpricesCKeyIndex = t.Columns.IndexOf(t.Columns.FirstOrDefault(p => p.Name == "CustomerKey"));
			partpricesCNoIndex = t.Columns.IndexOf(t.Columns.FirstOrDefault(p => p.Name == "CustomerNo"));
		}

		/// <summary>
		/// Overwrites denormalized PartPrices values in place from the lookups, keyed by the row's
		/// part, customer and currency keys; each target column is written only if its position is
		/// non-negative and inside the row.
		/// </summary>
		static void UpdatePartPrices(Table t, string[] values)
		{
			if (!t.Name.Equals("PartPrices"))
			{
				return;
			}
			// PartName, PartNo, FamilyName, FamilyNo
			if (partpricesKeyIndex >= 0 && partpricesPart != null && values.Length > partpricesKeyIndex && partpricesPart.TryGetValue(Convert.ToInt64(values[partpricesKeyIndex]), out Tuple<string, string, string, string> res))
			{
				if (partpricesNameIndex >= 0 && values.Length > partpricesNameIndex)
				{
					values[partpricesNameIndex] = res.Item1;
				}
				if (partpricesNoIndex >= 0 && values.Length > partpricesNoIndex)
				{
					values[partpricesNoIndex] = res.Item2;
				}
				if (partpricesFamilyNameIndex >= 0 && values.Length > partpricesFamilyNameIndex)
				{
					values[partpricesFamilyNameIndex] = res.Item3;
				}
				if (partpricesFamilyNoIndex >= 0 && values.Length > partpricesFamilyNoIndex)
				{
					values[partpricesFamilyNoIndex] = res.Item4;
				}
			}
			// CustomerName, CustomerNo,
			if (partpricesCKeyIndex >= 0 && partpricesCust != null && values.Length > partpricesCKeyIndex && partpricesCust.TryGetValue(Convert.ToInt64(values[partpricesCKeyIndex]), out Tuple<string, string> resc))
			{
				if (partpricesCNameIndex >= 0 && values.Length > partpricesCNameIndex)
				{
					values[partpricesCNameIndex] = resc.Item1;
				}
				if (partpricesCNoIndex >= 0 && values.Length > partpricesCNoIndex)
				{
					values[partpricesCNoIndex] = resc.Item2;
				}
			}
			// CurrencyCode
			if (partpricesCurrencyKeyIndex >= 0 && partpricesCurr != null && values.Length > partpricesCurrencyKeyIndex && partpricesCurr.TryGetValue(Convert.ToInt64(values[partpricesCurrencyKeyIndex]), out string curr) &&
				partpricesCurrencyCodeIndex >= 0 && values.Length > partpricesCurrencyCodeIndex)
			{
				values[partpricesCurrencyCodeIndex] = curr;
			}
		}

		/// <summary>
		/// Applies received rows: Insert and Replace rows are upserted with insert or replace, then
		/// Delete rows are removed by primary key, then the table's metadata is written.
		/// </summary>
		static void updateTables(List<Table> tables, bool isRebuild = false)
		{
			// insert / replace everything
			foreach (Table t in tables)
			{
				if (App.IsServerDebugMode)
				{
					Logger.AddMessageToLog("updateTables: starting to update table: " + t.Name + ", startTime: " + DateTime.UtcNow.ToString("mm:ss.fff"));
				}
				TableColumn pk = t.Columns.FirstOrDefault(c => c.IsPK);
				if (pk == null)
				{
					// A table without a primary key column aborts the save, because deletes need
					// it; SaveSyncData catches the exception and returns false.
					throw new InvalidOperationException("table " + t.Name + " does not contain primary key.");
				}
				string pkname = pk.Name;
				string insertQuery = "insert or replace into \"" + t.Name + "\" (\"" + string.Join("\", \"", t.Columns.Select(c => c.Name)) + "\")\n" +
					"values(" + string.Join(", ", t.Columns.Select(c => "?")) + ")";
				IEnumerable<string> dataModelNames = BaseTable.GetListTables()?.Values;
				// New-record marking applies only when the feature is on, the set is not a
				// rebuild, the table is in the data-model list (or no list is available), and the
				// table has no father table.
				bool markNewRecords = NewRecordsList.MarkNewAddedRecords && !isRebuild && (dataModelNames == null || dataModelNames.Contains(t.Name)) && string.IsNullOrEmpty(t.FatherName);
				int cnt = 0;
				foreach (TableRow tr in t.Rows.Where(r => r.Op == CrudOp.Insert || r.Op == CrudOp.Replace))
				{
					Connection.ActiveConnection.ExecuteNonQuery(insertQuery, tr.RawData);
					cnt++;
					if (markNewRecords)
					{
						NewRecordsList.UpdateNewRecordsTable(t, tr, tr.Op);
					}
				}
				string deleteQuery = "delete from \"" + t.Name + "\" where \"" + pkname + "\" = ?";
				int dcnt = 0;
				foreach (TableRow tr in t.Rows.Where(r => r.Op == CrudOp.Delete))
				{
					Connection.ActiveConnection.ExecuteNonQuery(deleteQuery, tr[pkname]);
					dcnt++;
					if (markNewRecords)
					{
						NewRecordsList.UpdateNewRecordsTable(t, tr, tr.Op);
					}
				}
				insertTableColumns(t, BaseTable.IsCreatedSeparately(t.Name));
				if (App.IsServerDebugMode)
				{
					Logger.AddMessageToLog(string.Format("updateTables: ending to update table: {0}, endTime: {1}, {2} rows upserted, {3} rows deleted",
						t.Name, DateTime.UtcNow.ToString("mm:ss.fff"), cnt, dcnt));
				}
			}
			NewRecordsList.UpdateTiles();
		}

		/// <summary>
		/// Upserts one TableColumn row per column and the Table row; cleanAll is stored as
		/// IsCreatedSeparately and also registered with BaseTable.
		/// </summary>
		static void insertTableColumns(Table t, bool cleanAll)
		{
			foreach (TableColumn c in t.Columns)
			{
				Connection.ActiveConnection.ExecuteNonQuery(@"insert or replace into ""TableColumn"" ( ""TableName"",""Name"",""Type"",""IsPK"",""IsFK"",
                        ""IsUrl"", ""IsFileDesc"", ""IsDeletionMarker"", ""IsId"", ""IncludeAlways"", ""IsLongitude"", ""IsLatitude"", ""Decimal"",""HideInTableMode"") values(?,?,?,?,?,?,?,?,?,?,?,?,?,?)", c.TableName,
					c.Name, (int)c.Type, c.IsPK, c.IsFK, c.IsUrl, c.IsFileDesc, c.IsDeletionMarker, c.IsId, c.IncludeAlways, c.IsLongitude, c.IsLatitude, c.Decimal, c.HideInTableMode);
			}

			Connection.ActiveConnection.ExecuteNonQuery(@"insert or replace into ""Table"" (""Name"", ""FatherName"", ""IsCreatedSeparately"") values(?,?,?)", t.Name, t.FatherName, cleanAll);
			if (cleanAll)
			{
				BaseTable.SetCreatedSeparately(t.Name);
			}
		}

		/// <summary>
		/// Order matters: the schema is rebuilt first, uncommitted changes are read before the
		/// error and pending lists are reset, and local values are written into the incoming rows
		/// before those rows are stored.
		/// </summary>
		static void SaveSyncDataInner(SyncData sd)
		{
			if (sd.RebuildRequired)
			{
				NewRecordsList.TakeAllThatNotExist(sd);
				recreateDb(sd);
			}
			// Errors, pending and processing changes together form the local changes the server
			// may have answered.
			List<Change> uncommittedChanges = Connection.ActiveConnection?.AllErrors?.Union(Connection.ActiveConnection?.AllPendingChanges)?.Union(Connection.ActiveConnection?.AllProcessingChanges)?.ToList();
			submitChanges(sd.ClientChanges?.ToList(), uncommittedChanges, sd.RebuildRequired);
			// Changes whose status is covered by the Pending and Error flags and that name a page
			// are the ones whose local values must survive the incoming rows.
			List<Change> rebuildFixList = uncommittedChanges.Where(c => (Status.Pending | Status.Error).HasFlag(c.Status) && !string.IsNullOrEmpty(c.PageName)).ToList();
			foreach (Change c in rebuildFixList)
			{
				updateOrigValue(c, sd.Tables);
			}
			updateTables(sd.Tables, sd.RebuildRequired);
			// After a rebuild the recreated tables hold only server data, so locally created
			// records are rebuilt from their changes, and new-record entries whose records no
			// longer exist are removed.
			if (sd.RebuildRequired)
			{
				foreach (Change c in rebuildFixList)
				{
					reconstructErrors(c, rebuildFixList);
				}
				NewRecordsList.RemoveAllNotExisting();
			}
			resetClientOnlyChanges();
			Connection.ActiveConnection.ResetErrors();
			Connection.ActiveConnection.ResetPendingChanges();
		}

		/// <summary>
		/// Client-only change rows take the highest status among rows for the same table and
		/// primary key, then rows now marked deleted, and rows with no server-backed change for the
		/// same record, are removed.
		/// </summary>
		static void resetClientOnlyChanges()
		{
			Connection.ActiveConnection.ExecuteNonQuery("update Change set Status = (select max(Status) from Change Synced where Synced.PrimaryKey = Change.PrimaryKey and Synced.TableName = Change.TableName) where IsClientOnly = 1;");
			Connection.ActiveConnection.ExecuteNonQuery("delete from Change where IsClientOnly = 1 and Status = ?;", (int)Status.Deleted);
			Connection.ActiveConnection.ExecuteNonQuery("delete from Change where IsClientOnly = 1 and not exists (select 1 from Change A where A.IsClientOnly = 0 and A.TableName = Change.TableName and A.PrimaryKey = Change.PrimaryKey);");
		}

		/// <summary>
		/// Recreates a locally created record after a rebuild: for a primary-key change holding a
		/// "New" key, opens its page, assigns that key and every matching change value, and saves
		/// with DontSaveChanges set.
		/// </summary>
		static void reconstructErrors(Change c, List<Change> errorChanges)
		{
			if (c == null || errorChanges == null)
			{
				return;
			}
			BaseTable bt = BaseTable.GetTable(c.TableName);
			Column pk = bt?.Columns?.FirstOrDefault(cl => cl.IsPK);
			if (c.ColumnName?.Equals(pk?.Name) == true)
			{
#pragma warning disable CAA2001 // These values are not localizable
				if (c.Value?.StartsWith("\u2000New\u2001") == true)
				{
					Page p = new Page(c.PageName, CommandType.FreeAccess);
					if (p?.Rec?.PK != null)
					{
						p.Rec.PK.AssignValue(c.Value);
						foreach (var ch in errorChanges.Where(ch => ch.TableName?.Equals(c.TableName) == true && ch.PrimaryKey?.Equals(c.Value) == true))
						{
							Field f = p.Rec.FindField(ch.ColumnName, true);
							if (f != null)
							{
								f.AssignValue(ch.Value);
							}
						}
						p.Rec.DontSaveChanges = true;
						p.Rec.SaveChanges();
						p.Rec = null;
						p = null;
					}
				}
#pragma warning restore CAA2001 // These values are not localizable
			}
		}

		/// <summary>
		/// Keeps a local edit over an incoming row: the server's value for that column is stored as
		/// the change's OrigValue when it differs, and the row is overwritten with the local value
		/// before updateTables writes it.
		/// </summary>
		static void updateOrigValue(Change c, List<Table> tables)
		{
			if (c == null || tables == null)
			{
				return;
			}
			Table t = tables?.FirstOrDefault(t => t.Name?.Equals(c.TableName) == true);
			if (t == null)
			{
				return;
			}
			TableColumn tc = t.Columns?.FirstOrDefault(cl => cl.Name?.Equals(c.ColumnName) == true);
			if (tc == null)
			{
				return;
			}
			TableColumn pk = t.Columns?.FirstOrDefault(cl => cl.IsPK);
			if (pk == null)
			{
				return;
			}
			TableRow tr = t.Rows?.FirstOrDefault(r => r[pk.Name]?.Equals(c.PrimaryKey) == true);
			if (tr == null)
			{
				return;
			}
			string orig = tr[tc.Name];
			if (orig != null && !orig.Equals(c.OrigValue))
			{
				Connection.ActiveConnection?.ExecuteNonQuery("update Change set OrigValue = ? where rowid = ?", orig, c.RowId);
			}
			tr[tc.Name] = c.Value;
		}

		/// <summary>
		/// When the platform reports no SNS values, portal connections are requested with the
		/// encrypted current local time in yyyyMMddHHmmss form.
		/// </summary>
		static async Task CheckSNSValues()
		{
			if (await DependencyService.Get<ISystemMethods>().HasSnsValues())
			{
				return;
			}
			await LoginViewModel.getPortalConnections(string.Empty, string.Empty, Database.Encrypt(DateTime.Now.ToString("yyyyMMddHHmmss")), true);
		}

		/// <summary>
		/// Characters searched for by UpdateHebrewFields; filled once by InitHebRange on first use.
		/// </summary>
		static char[] hebrange = null;

		/// <summary>
		/// For each string column with text, rewrites URL prefixes and converts Hebrew text in
		/// place; urls holds prefix and replacement pairs at even and odd positions, and rchars
		/// lists column positions whose text must be reversed.
		/// </summary>
		static void UpdateHebrewFields(Table t, string[] values, int[] rchars, string[] urls, bool ishtml)
		{
			if (hebrange == null)
			{
				InitHebRange();
			}
			for (int vi = 0; vi < values.Length; vi++)
			{
				if (vi < t.Columns.Count && t.Columns[vi].Type == ColType.String && !string.IsNullOrEmpty(values[vi]))
				{
					bool isUrl = false;
					if (urls != null)
					{
						// Matching is done on a copy with backslashes turned into slashes and
						// lower-cased; that copy replaces the value only when a prefix with a
						// non-empty replacement matches, so "X:\Share\a" with pair "x:/share/",
						// "/data/" becomes "/data/a".
						string val = values[vi].Replace('\\', '/').ToLower();
						for (int ui = 0; ui < urls.Length; ui += 2)
						{
							if (!string.IsNullOrEmpty(urls[ui + 1]) && val.StartsWith(urls[ui], StringComparison.Ordinal))
							{
								if (!string.IsNullOrEmpty(urls[ui + 1]))
								{
									val = val.Replace(urls[ui], urls[ui + 1]);
								}
								values[vi] = val;
								isUrl = true;
								break;
							}
						}
					}
					if (rchars != null)
					{
						bool needReverse = rchars.Contains(vi);
						// HTML values and text without Hebrew letters skip conversion, though
						// listed columns are still reversed.
						if (!ishtml && values[vi].IndexOfAny(hebrange) >= 0)
						{
							if (needReverse)
							{
								// Listed columns are reversed before conversion; URL values use
								// the path conversion so separators are kept.
								values[vi] = HebConvert.ConvertHebrewA(HebConvert.Reverse(values[vi]));
							}
							else
							{
								if (isUrl)
								{
									values[vi] = HebConvert.ConvertHebrewPath(values[vi]);
								}
								else
								{
									values[vi] = HebConvert.ConvertHebrewA(values[vi]);
								}
							}
						}
						else if (needReverse)
						{
							values[vi] = HebConvert.Reverse(values[vi]);
						}
					}
				}
			}
		}

		/// <summary>
		/// Builds the 27 characters from code point 1488 to 1514 inclusive, which Unicode assigns
		/// to the Hebrew letters.
		/// </summary>
		static void InitHebRange()
		{
			const int first = 1488;
			const int last = 1514;
			hebrange = new char[last - first + 1];
			for (int i = first; i <= last; i++)
			{
				hebrange[i - first] = (char)i;
			}
		}
	}
}
