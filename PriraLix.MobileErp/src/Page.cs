/*
 * Loads a page definition and its working record from the local SQLite-style store. The
 * constructor reads the page row, builds Columns from the base table merged with PageItems
 * settings, and loads localized messages. MakePage then stores the command type and constraints,
 * applies width and "noautochoose" constraints, and, except for PageDesign, Clone and Trigger,
 * starts FinishPageBuilding without awaiting it. FinishPageBuilding gathers trigger and action
 * text, creates Rec, fills it and applies conditional layouts. Columns, Rec and DynamicConditions
 * are shared state: conditionIsValid fills DynamicConditions, and ShowDynamicOptions and the
 * choice popup in Present read it.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Concurrent;
using PriraLix.MobileErp.Models;
using static PriraLix.MobileErp.Models.Extensions;

namespace PriraLix.MobileErp
{
	/// <summary>
	/// A page bound to one base table, holding column layout, trigger/action scripts, the record
	/// being shown and the command context it was opened with.
	/// </summary>
	public class Page : Entity, IDisposable
	{
		public BaseTable Table { get; set; }

		public string TriggerText { get; set; }
		public string ActionText { get; set; }

		private string _tableName;
		public string TableName {
 			// Once Table is loaded its Name wins. The constructor assigns the raw name first and
 			// then calls BaseTable.GetTable with it.
 			get { return Table != null ? Table.Name : _tableName; }
			set { _tableName = value; }
		}

		public string IdInUrl { get; set; }

		public List<PageColumn> Columns { get; set; }
		public PageRecord Rec { get; set; }

		public string NewPageTitle { get; set; }

		public bool AutoSync { get; set; }

		public Command NextCmd { get; set; }

		internal bool hasActivate { get; set; }

		private PageType _pageType;
		public PageType PageType {
			get { return _pageType; }
			// Setting EditOnly forces EditModeOnly to true. Setting any other type leaves
			// EditModeOnly unchanged.
			set { _pageType = value; if (_pageType == PageType.EditOnly) EditModeOnly = true; }
		}
		
		internal bool NoAutoChoose { get; set; }

		internal bool IgnoreFastLayouts { get; private set; }

		/// <summary>
		/// Keyed by message code. The value pairs the message body, which is an HTML document when
		/// PageMessages exists, with its title, or an empty string when there is none.
		/// </summary>
		internal Dictionary<string,Tuple<string,string>> Messages { get; set; } = new Dictionary<string, Tuple<string, string>>();

		private const string maxWidthName = "Width";
		private bool conditionWasMet;
		private const string assignCond = "=";
		private bool conditionSelected;

		/// <summary>
		/// Maps a condition name to { column name, parsed expression, operator }. It is filled
		/// while conditions are validated; for a condition with several items, the last item read
		/// wins.
		/// </summary>
		public Dictionary<string,string[]> DynamicConditions { get; private set; } = new Dictionary<string, string[]>();
		public Page(string name, bool validForReadonlyRecord = false, ConcurrentDictionary<string, Models.DataModel.TableField> localvars=null)
			: base (EntityType.Page, name, null, localvars)
        {

			// The IdInUrl column is optional in older schemas. Selecting a literal null keeps the
			// result row at seven columns either way.
			var hasIdInUrl = BaseTable.TableHasColumnName("Pages", "IdInUrl");

			// Titles prefer the current-language translation; the new-record title uses the
			// translation row flagged NewPageFlag = 1. The page format falls through PageFormats
			// for the language, then Pages, then Languages, treating 0 as missing, and finally the
			// default bound to the first parameter.
			var q = @"select coalesce(Translations.Title, Pages.PageTitle) as Title, Pages.BaseTableName as TableName, Pages.IsReadOnly,
                    coalesce(NewTranslations.Title, Pages.NewPageTitle) as NewPageTitle, Pages.AutoSyncFlag, 
                    coalesce((case when PageFormats.PageFormat <> 0 then PageFormats.PageFormat else null end), 
                             (case when Pages.PageFormat <> 0 then Pages.PageFormat else null end),
                             (case when Languages.PageFormat <> 0 then Languages.PageFormat else null end),?), " +
                        (hasIdInUrl ? "Pages.IdInUrl" : "null") + @" from Pages left outer join Translations on (Translations.EntityName = Pages.PageName and Translations.ColumnName = '' and Translations.Language = ? and Translations.NewPageFlag = 0)
                    left outer join Translations NewTranslations on (NewTranslations.EntityName = Pages.PageName 
                                       and NewTranslations.ColumnName = '' and NewTranslations.Language = ? and NewTranslations.NewPageFlag = 1)
                    left outer join PageFormats on (PageFormats.PageName = Pages.PageName and PageFormats.Language = ?) 
                    left outer join Languages on (Languages.Language = ?)
                    where Pages.PageName = ?";
			// Parameters bind in textual order: default format, four locale placeholders, then the
			// page name. The trailing types describe the seven result columns in select order.
			var it = Connection.ActiveConnection.ExecuteQuery(q, Theme.DefaultPageFormat, Translate.LocaleShort, Translate.LocaleShort, Translate.LocaleShort, Translate.LocaleShort, name,
				typeof(string), typeof(string),typeof(bool), typeof(string), typeof(bool), typeof(long), typeof(string))?.FirstOrDefault();
			if (it == null)
				throw new ArgumentException("Page " + name + " does not exist.");
			// The index walk must follow the select list exactly; reordering the query without
			// reordering these reads mis-casts values.
			int i = 0;
			Title = (string)it [i++];
			TableName = (string)it [i++];
			IsReadOnly = (bool)it [i++];
			NewPageTitle = (string)it [i++];
			AutoSync = (bool)it [i++];
			long fieldFormat = (long)it [i++];
			IdInUrl = (string) it[i++];


			// A stored format of 0 means "not set" and falls back to the theme default.
			PageFieldFormats pff = fieldFormat == 0 ? Theme.DefaultPageFormat : (PageFieldFormats)fieldFormat;

			// Table must be resolved before MakeColumns, because getTableColumns enumerates
			// Table.Columns.
			Table = BaseTable.GetTable (TableName);

			PageType = PageType.Regular;

			MakeColumns(pff);


            initMessages(name);

			if (validForReadonlyRecord)
				SetValidForReadonly = true;

        }

		/// <summary>
		/// Message codes are the message or column name with its first eight characters dropped
		/// (SQL substr is 1-based, starting at 9). PageMessages rows carry a separate text and
		/// title. The Translations fallback supplies only text, with no title.
		/// </summary>
		void initMessages(string name)
		{
			if (BaseTable.TableExists("PageMessages"))
			{
				foreach (var rec in Connection.ActiveConnection.ExecuteQuery("select substr(PageMessages.MessageName,9,100), PageMessagesText.Text, PageMessages.Title from PageMessages\r\n" +
								"join PageMessagesText on (PageMessagesText.FatherKey = PageMessages.PrimaryKey) where PageMessages.FatherKey = ? and Language = ?", name, Translate.LocaleShort, typeof(string), typeof(string), typeof(string)))
				{
					string text = rec[1] as string;

					// Only plain text is wrapped: text already containing a closing tag is left as
					// authored. Right-to-left text goes through HebConvert line conversion, and
					// its newlines become <BR> inside a dir="rtl" paragraph.
					if (!text.Contains("</") && text.IsRTLString())
					{
						text = "<p dir=\"rtl\">" + HebConvert.ConvertHebrewLines(text).Replace("\n", "<BR>") + "</p>";
					}

					var binText = HtmlDocumentStart + text + HtmlDocumentEnd;

					addNewMessage(rec[0] as string, binText, rec[2] as string);
                }
			}
			else
			{
				foreach(var rec in Connection.ActiveConnection.ExecuteQuery("select substr(ColumnName,9,100), Title from Translations where EntityName = ? and ColumnName like 'Message%' and Language = ?", name, Translate.LocaleShort, typeof(string), typeof(string)))
				{
					addNewMessage(rec[0] as string, rec[1] as string);
				}
			}
		}

		/// <summary>
		/// Rows without a code are ignored. Messages.Add throws if the same code appears twice for
		/// a page.
		/// </summary>
		void addNewMessage(string code, string message, string title = null)
		{
			if (code == null)
				return;
			Messages.Add(code, new Tuple<string, string>(message, title ?? string.Empty));
		}

		public virtual bool RefreshRecord()
		{
			// Returns false when no record exists yet, for example before FinishPageBuilding has
			// created Rec.
			return Rec?.Refresh(false) ?? false;
		}

		public string ReadonlyReason { get; private set; }

		/// <summary>
		/// The reason is stored only when switching to read-only with a non-empty text. Clearing
		/// read-only leaves the last ReadonlyReason in place.
		/// </summary>
		internal void SetIsReadOnly(bool value, string reason=null)
		{
			if (IsReadOnly != value)
				IsReadOnly = value;

			if (value && !string.IsNullOrEmpty(reason))
				ReadonlyReason = reason;
		}

		public bool IsReadOnly { get; private set; }

		public bool EditModeOnly { get; internal set; }
		internal bool ensureEditMode { get; set; }

		/// <summary>
		/// EditOnly pages and ensureEditMode start in edit mode unconditionally, even when the page
		/// is read-only. The listed command types, plus EditModeOnly and New on a new record, need
		/// a writable page. They also need a record that is not read-only or SetValidForReadonly; a
		/// null Rec counts as not writable.
		/// </summary>
		public virtual bool StartInEditMode
		{
			get
			{
				if (PageType == PageType.EditOnly || ensureEditMode)
					return true;

				if (EditModeOnly
					|| (MyCmdType == CommandType.New && (Rec?.IsNewRecord ?? false))
					|| MyCmdType == CommandType.Copy || MyCmdType == CommandType.Superget || MyCmdType == CommandType.ForceServerRefresh)
				{
					if (!IsReadOnly)
						return Rec?.IsReadonly == false || SetValidForReadonly;
				}

				return false;
			}
		}

		/// <summary>
		/// Stored by MakePage and reused later by checkConstraints, InitCommands, replaceIncludes
		/// lookups and FillCatalogRecord.
		/// </summary>
		internal IEnumerable<CommandItem> myConstraints { get; set; }
		internal Record myReference { get; set; }

		/// <summary>
		/// Loads the definition through the basic constructor, then applies the command context.
		/// </summary>
		public Page(string name, CommandType cmdType, IEnumerable<CommandItem> constraints = null, Record reference = null, PageType pageType = PageType.Regular, bool isValidForReadonlyRecord = false, ConcurrentDictionary<string, Models.DataModel.TableField> localvars = null)
			:this(name, isValidForReadonlyRecord, localvars)
		{
			MakePage(cmdType, constraints, reference, pageType);
		}

		/// <summary>
		/// Order matters here. Width constraints need Columns from the constructor, and
		/// checkConstraints reads myConstraints and myReference, which are set just above.
		/// </summary>
		internal void MakePage(CommandType cmdType, IEnumerable<CommandItem> constraints, Record reference, PageType pageType = PageType.Regular)
		{
			MyCmdType = cmdType;
			myConstraints = constraints;
            myReference = reference;

			checkAndSetMaxWidth(constraints);

			checkConstraints();
	
			PageType = pageType;

			// Message display is switched off while the page builds in the background. The
			// continuation turns it back on when the task ends, whether it completed or faulted,
			// so MakePage returns before Rec may be filled.
			if (MyCmdType != CommandType.PageDesign && MyCmdType != CommandType.Clone && MyCmdType != CommandType.Trigger)
			{
				App.INSTANCE.EnableShowMessage(false);
				FinishPageBuilding(IsSameRecord, myConstraints, reference).ContinueWith((x) =>
				{
					App.INSTANCE.EnableShowMessage(true);
				});
			}

			// This assignment replaces any value the PageType setter just set. StartInEditMode
			// still tests PageType.EditOnly directly. Edit-only here means line commands or Logout
			// on a writable page whose reference is absent, writable, or allowed through
			// SetValidForReadonly.
			EditModeOnly = !IsReadOnly && (reference == null || !reference.IsReadonly || SetValidForReadonly) && (
				cmdType.IsLines() ||
				cmdType == CommandType.Logout
				);
		}

		/// <summary>
		/// A constraint whose FromCol is "Width" sets MaxWidth on the column named by ToCol when
		/// Expr parses as an integer. For example, ToCol "Amount" with Expr "120" gives Amount a
		/// MaxWidth of 120. Unknown columns and non-numeric values are ignored.
		/// </summary>
		void checkAndSetMaxWidth(IEnumerable<CommandItem> constraints)
        {
			if (constraints == null)
				return;

			var maxWidthConstraints = constraints.Where((c) => maxWidthName.Equals(c.FromCol));

			if (maxWidthConstraints == null || maxWidthConstraints.Count() == 0)
				return;

            foreach (CommandItem cmd in maxWidthConstraints)
            {
                PageColumn pc = Columns.FirstOrDefault((c) => c.Name.Equals(cmd.ToCol));
                if (pc != null && int.TryParse(cmd.Expr, out int maxWidth))
                    pc.MaxWidth = maxWidth;
            }

			// The same CommandItem objects stay in myConstraints, so blanking their Expr and
			// FromCol here is seen by every later user of the constraint list. Because the filter
			// is deferred, enumerating it again after this yields nothing.
			clearValues(maxWidthConstraints);
        }

        private void clearValues(IEnumerable<CommandItem> constraints)
        {
            if (constraints == null)
				return;

			foreach (var constraint in constraints)
			{
				constraint.Expr = constraint.FromCol = string.Empty;
			}
        }

        public bool SetValidForReadonly { get; set; }
		
		public bool IsSameRecord => CommandTypeExtensions.IsSameRecord(MyCmdType);

		/// <summary>
		/// Triggers are collected before Rec exists, and Logout stops right after that step. The
		/// first conditionsPostFill call runs against the new, unfilled record; its result is
		/// ignored, but it can already replace column settings and populate DynamicConditions. The
		/// second call, after filling, decides conditionWasMet.
		/// </summary>
		public async Task<bool> FinishPageBuilding(bool sameRec, IEnumerable<CommandItem> constraints, Record reference)
		{
			await makeTriggers();

			if (MyCmdType == CommandType.Logout)
				return true;

			Rec = new PageRecord(this);

			InitCommands(myReference, true);

			conditionsPostFill(Name);
			var ret =  await fillPageRecord(sameRec, constraints, reference);

			conditionWasMet = conditionsPostFill(Name);
			if (conditionWasMet)
				reorderColumns();

			return ret;
		}

		/// <summary>
		/// Visible columns come first, then ShowOrder, then name. Rec.PageFields is sorted the same
		/// way so that fields stay aligned with columns.
		/// </summary>
		void reorderColumns(List<PageColumn> updatedCols=null)
		{
			Columns = (from c in Columns
			   orderby c.ToShow descending, c.ShowOrder, c.Name select c).ToList();

			Rec.PageFields = (from f in Rec.PageFields
							  orderby f.ToShow descending, f.ShowOrder, f.ColumnName select f).ToList();
			
			if (updatedCols !=null) 
			{
				// Only fields whose column appears in updatedCols are refreshed on screen. Null
				// entries from failed column lookups are tolerated by the null-conditional checks.
				var manyFields = Rec.PageFields.Where(pf => updatedCols.Any(c => c?.Name?.Equals(pf?.ColumnName) == true));
				updatePageFiels(manyFields);
			}
		}

		void updatePageFiels(IEnumerable<PageField> fields)
		{
			if (fields == null)
				return;

			// UI changes are marshalled to the main thread. They apply only when the current page
			// is a PageView, which gets cell visibility updates, a size reset and a relayout at
			// its current width truncated to int.
			Task.Run(() => {
				Xamarin.Forms.Device.BeginInvokeOnMainThread(() => 
				{
					if (App.INSTANCE.CurrentPage is PageView pv)
					{
						foreach(var field in fields)
							pv.UpdateCellVisibility(field);

						pv.ResetPageSize();
						pv.updateChildrensLayouts((int)pv.Width, (pv.BindingContext as PageViewModel)?.UseFastLayouts ?? false);
						pv.ForceLayout();
					}
				});
			});
		}

		/// <summary>
		/// Offered only for new records opened by New, NewLine, Duplicate or CopyLine. At least one
		/// dynamic condition must name a field of this record, meaning a non-empty name without a
		/// dot.
		/// </summary>
		internal bool ShowDynamicOptions()
		{
			if (Rec?.IsNewRecord != true)
				return false;

			var validActions = new [] { CommandType.New, CommandType.NewLine, CommandType.Duplicate, CommandType.CopyLine };
			var validCondition = !validActions.Contains(MyCmdType);
			if (validCondition) return false;

			return DynamicConditions?.Any(c => c.Value?.FirstOrDefault() is string x && conditionBelongsToCurrentRecord(x)) == true;
		}

		private bool conditionsPostFill(string pageName)
		{
			// All three condition tables must exist and the page must have conditions. Otherwise
			// the step is skipped without touching layout.
			var hasConditions =
				BaseTable.TableExists("PageConditions") &&
				BaseTable.TableExists("PageCondFormat") &&
				BaseTable.TableExists("PageCondItems") &&
				BaseTable.PageHasConditions(pageName);
			if (!hasConditions)
				return false;

			var conds = getValidConditions(pageName);
			if (conds != null && !conds.Any())
				return false;

			// Fast layouts are disabled as soon as any valid condition exists, even before its
			// columns are applied.
			IgnoreFastLayouts = true;
			return replaceConditionColumn(pageName, conds);
		}

		private bool conditionBelongsToCurrentRecord(string fieldName)
		{
			// A dotted name is treated as referring outside the current record.
			return !string.IsNullOrEmpty(fieldName) && !fieldName.Contains(".");
		}

		/// <summary>
		/// A true result means "continue presenting": nothing needed choosing, or a condition
		/// already applied. After the popup, the result is conditionSelected as set by the chosen
		/// menu command, which stays false if nothing set it.
		/// </summary>
		internal async Task<bool> CreateDynamicPageOfTypeAsync()
		{
			var options = new List<CommandLink>();
			if (conditionWasMet)
				return true;

			if (!ShowDynamicOptions())
				return true;

			foreach (var cond in DynamicConditions)
			{
				var fieldName = cond.Value[0];
				// Conditions with an empty field name are still offered; only dotted names are
				// skipped.
				if (!string.IsNullOrEmpty(fieldName) && !conditionBelongsToCurrentRecord(fieldName))
					continue;

				var field = !string.IsNullOrEmpty(fieldName) ? Rec.FindField(fieldName, true) : null;
				// An assignment condition ("=") whose target field is read-only is not offered.
				if (field != null && field.IsReadonly && 
					cond.Value != null && cond.Value.Count()>=2 && assignCond.Equals(cond.Value[2]))
					continue;

				// A field found by FindField but absent from Rec.Fields is not offered.
				if (field != null && !Rec.Fields.Any(f => f?.ColumnName?.Equals(field?.ColumnName) == true))
					continue;

				options.Add(
					new CommandLink
					{
						MenuItemTitle = cond.Key,
						MenuItemCommand = conditionSelectedCmd(cond.Key),
					}
				);
			}

			if (options.Count == 0)
				return true;

			await (new PopupMenuModel(options, Translate.getTranslation("choose_page_type_label"), Rec, PopupPosition.Center)).Present();		

			return conditionSelected;
		}

		/// <summary>
		/// Only conditions whose operator is "=" assign a value, writing the parsed expression into
		/// the named column. Other operators, unknown names and an empty name all return true.
		/// </summary>
		async Task<bool> assignIfExpressionIsEqual(string conditionName)
		{
			if (string.IsNullOrEmpty(conditionName))
				return true;

			if (DynamicConditions?.ContainsKey(conditionName) == true)
			{
				var details = DynamicConditions[conditionName];
				if (details != null && details.Length >= 3 &&
					(assignCond).Equals(details[2])) 
					return await setPageFieldValue(details[0], details[1]);
			}

			return true;
		}

		private async Task<bool> setPageFieldValue(string colname, string value)
		{
			var pageField = Rec?.PageFields?.FirstOrDefault(c => c?.ColumnName?.Equals(colname) == true);
			if (pageField == null)
				return false;

			// The input type is set to Auto before SetValue runs, so the write is recorded as
			// automatic rather than typed by the user.
			App.INSTANCE.LastInputType = InputType.Auto;

			return await pageField.SetValue(value);
		}

		/// <summary>
		/// The chosen condition's column layout is applied first, then its assignment runs. The
		/// assignment's result becomes the value that CreateDynamicPageOfTypeAsync returns.
		/// </summary>
		Xamarin.Forms.Command conditionSelectedCmd(string name)
		{
			return new Xamarin.Forms.Command(async () => {
				replaceConditionColumn(Name, new List<string> { name });
				var e = await assignIfExpressionIsEqual(name);
				conditionSelected = e;
			});
		}

		/// <summary>
		/// The tableName argument is matched against PageCondFormat.PageName, and callers pass the
		/// page name. It returns true once any condition name is processed, even if that condition
		/// has no format rows.
		/// </summary>
		bool replaceConditionColumn(string tableName, List<string> conditionNames)
		{
			if (conditionNames == null || conditionNames.Count == 0)
				return false;

			bool setColumnReplaced = false;
			var conditionColumns = new List<PageColumn>();
			foreach(var conditionName in conditionNames) {
				foreach(var rec in Connection.ActiveConnection.ExecuteQuery(@"select ColumnName, Title, ToShow, IsMandatory, IsReadonly, ""Order"", LookupCmd, DeviceCmd, NextCmd, FontStyle, TitleStyle, ItemFormat 
                    from PageCondFormat where ConditionName = ? and PageName = ?", conditionName, tableName, typeof(string), typeof(string), typeof(bool), typeof(bool), typeof(bool), typeof(int), typeof(string), typeof(string), typeof(string), typeof(string), typeof(string), typeof(long)))
				{
					// isCondition skips the Width and Query positions, which this select does not
					// have. The matching existing column object in Columns is updated in place, so
					// Columns itself changes. A missing column yields null in conditionColumns.
					var pc = initPageColumn(rec, Columns, Theme.DefaultPageFormat, true);
					conditionColumns.Add(pc);
				}

				setColumnReplaced = true;
			}

			if (setColumnReplaced)
				reorderColumns(conditionColumns);
			
			return setColumnReplaced;
		}

		/// <summary>
		/// Condition names come in ascending Preference order, and only those whose every item
		/// validates are kept. An empty result makes conditionsPostFill return false.
		/// </summary>
		List<string> getValidConditions(string pageName)
		{
			var conds = getConditionNames(pageName);
			if (conds == null)
				return null;
			
			var ret = conds.Where(c => conditionIsValid(pageName, c));
			if (ret == null)
				return null;

			return ret.ToList();
		}

		IEnumerable<string> getConditionNames(string pageName)
		{
			return Connection.ActiveConnection
				.ExecuteQuery("select ConditionName from PageConditions where FatherKey = ? order by Preference asc", pageName, typeof(string))
				.Select(c => c[0] as string).ToList();
		}


		/// <summary>
		/// Every item is registered in DynamicConditions before validation, so conditions that fail
		/// still become choices for the popup. A condition with no items counts as valid, because
		/// All over an empty sequence is true.
		/// </summary>
		bool conditionIsValid(string pageName, string condName)
		{
			if (string.IsNullOrEmpty(pageName) || string.IsNullOrEmpty(condName))
				return false;

			// In server debug mode the item query is timed, and the start and end times are posted
			// as a debug message.
			var debugMessage = App.IsServerDebugMode ? "Validating  condition " + condName + " for page " + pageName + "\nStart time: " + DateTime.UtcNow.ToString("mm:ss.fff") : string.Empty;
			var conditions = Connection.ActiveConnection.ExecuteQuery("select ColumnName, Expr, ConditionName from PageCondItems where PageName = ? and ConditionName = ?",
			pageName, condName, typeof(string), typeof(string), typeof(string));

			if (App.IsServerDebugMode)
			{
				debugMessage += "\nEnd time: " + DateTime.UtcNow.ToString("mm:ss.fff");
				App.INSTANCE.AddDebugMessage(debugMessage);
			}
			var condOperator = string.Empty;
			var parsedExpr = string.Empty;
			var isLiteral = false;
			if (conditions != null && conditions.Any()) 
			{
				foreach (var cond in conditions) 
				{
					Record.ParseExpression(cond[1] as string, out condOperator, out parsedExpr, out isLiteral);
					DynamicConditions[cond[2] as string] = new[] { cond[0] as string, parsedExpr, condOperator };	
				}
			}


			if (conditions == null)
				return false;

			// Validation uses the raw Expr column, not the parsed expression stored in
			// DynamicConditions, and is evaluated against the current Rec.
			return conditions.All(c => Record.ValidateCondition(Rec, c?[0] as string, c?[1] as string, c?[2] as string, Name, LocalVars));
		}
		internal PageFieldFormats fieldFormat => _fieldFormat;
		private PageFieldFormats _fieldFormat;
		/// <summary>
		/// Columns configured in PageItems come first in query order. Because getColumns returns
		/// objects taken from tableCols itself, the remaining unconfigured table columns are
		/// appended after them.
		/// </summary>
		public void MakeColumns(PageFieldFormats defaultFieldFormat)
		{
			_fieldFormat = defaultFieldFormat;

			var tableCols = getTableColumns();

			Columns = getColumns(tableCols, defaultFieldFormat);

			var rest = tableCols.Except(Columns).ToList();

			Columns.AddRange(rest);
		}
		/// <summary>
		/// Cached on the first read with non-null Columns. Later replacements of Columns, such as
		/// reorderColumns, do not change the cached count. A null Columns returns 0 without
		/// caching.
		/// </summary>
		private int _columnCount = -1;
		public int ColumnCount 
		{ 
			get 
			{ 
				if (_columnCount >= 0)
					return _columnCount;

				if (Columns == null)
					return 0;

				return _columnCount = Columns.Count;
			}
			
		}
		/// <summary>
		/// Creates a fresh PageColumn per table column, copying schema flags. Page-level settings
		/// are applied afterwards by initPageColumn.
		/// </summary>
		List<PageColumn> getTableColumns()
		{
			var q = from c in Table.Columns
					select new PageColumn()
					{
						Name = c.Name,
						Type = c.Type,
						IsPK = c.IsPK,
						IsFK = c.IsFK,
						IsUrl = c.IsUrl,
						IsFileDesc = c.IsFileDesc,
						IsLatitude = c.IsLatitude,
						IsLongitude = c.IsLongitude,
						IsDeletionMarker = c.IsDeletionMarker,
						IsId = c.IsId,
						IncludeAlways = c.IncludeAlways,
						TableName = c.TableName,
						ColumnQuery = c.ColumnQuery,
						Decimal = c.Decimal
					};

			return q.ToList();
		}

		List<PageColumn> getColumns(List<PageColumn> tableCols, PageFieldFormats defaultFieldFormat)
		{
			// PageItemsQuery is optional. When present, each item's query pieces are concatenated
			// as "Ord:Query" separated by tab; otherwise a single-space placeholder keeps the
			// result column count unchanged.
			var queryExistsInDb = BaseTable.TableExists("PageItemsQuery");

			var columns = Connection.ActiveConnection
				.ExecuteQuery(@"select PageItems.ColumnName as Name, coalesce(Translations.Title, PageItems.Title) as ColTitle,
                            PageItems.ToShow, PageItems.IsMandatory, PageItems.IsReadonly, PageItems.ShowOrder,
                            PageItems.LookupCmd, PageItems.DeviceCmd, PageItems.Width, PageItems.NextCmd, PageItems.FontStyle, PageItems.TitleStyle, 
                            coalesce(ItemFormats.ItemFormat, PageItems.ItemFormat) as ColItemFormat, " + (queryExistsInDb ? "group_concat(PageItemsQuery.Ord || ':' || PageItemsQuery.Query, x'09') " : "' '") + @" as Query
                            from  PageItems 
                            left outer join Translations on (Translations.EntityName = PageItems.PageName and Translations.ColumnName = PageItems.ColumnName and Translations.Language = ?)
                            left outer join ItemFormats on (ItemFormats.Language = ? and ItemFormats.PageName = ? and ItemFormats.ColName = PageItems.ColumnName) 
                            " + (queryExistsInDb ? " left outer join PageItemsQuery on (PageItemsQuery.FatherKey = PageItems.PrimaryKey)" : string.Empty) + @"where PageItems.PageName = ? 
                            group by Name, ColTitle, PageItems.ToShow, PageItems.IsMandatory, PageItems.IsReadonly, PageItems.ShowOrder,
                            PageItems.LookupCmd, PageItems.DeviceCmd, PageItems.Width, PageItems.NextCmd, PageItems.FontStyle, PageItems.TitleStyle, ColItemFormat
                            order by PageItems.ToShow desc, PageItems.ShowOrder, PageItems.ColumnName" + (queryExistsInDb ? ", PageItemsQuery.Ord" : string.Empty),
					Translate.LocaleShort, Translate.LocaleShort, Name, Name, typeof(string), typeof(string), typeof(bool), typeof(bool), typeof(bool), typeof(int), typeof(string), typeof(string), typeof(int), typeof(string), typeof(string), typeof(string), typeof(long), typeof(string));

			if (columns == null)
                return null;

            // Page items that name no column of the base table are dropped here.
            var tableColumns = columns.Where(r => tableCols.Any(c => c.Name.Equals(r[0])));

			if (tableColumns == null)
				return null;

			var pageColumns = tableColumns.Select(r => initPageColumn(r, tableCols, defaultFieldFormat));
            if (pageColumns == null)
                return null;

			var retCols = pageColumns.Where (c => c != null);
			if (retCols == null)
				return null;

			return retCols.ToList ();
		}

		/// <summary>
		/// Reads a settings row into the matching table column object, which is mutated in place
		/// rather than copied. It logs and returns null when the column does not exist.
		/// </summary>
		private PageColumn initPageColumn(List<object> r, List<PageColumn> tableCols, PageFieldFormats defaultFieldFormat, bool isCondition=false)
		{
			int i = 0;
			string colname = (string)r[i++];
			var pageCol = tableCols.Find(c => c.Name.Equals(colname));
			if (pageCol == null) {
				Logger.AddMessageToLog($"Page {Name}: can't init column for name {colname}");
				return null;
			}

			pageCol.Title = (string)r[i++];
			pageCol.ToShow = (bool)r[i++];
			pageCol.IsMandatory = (bool)r[i++];
			pageCol.IsReadonly = (bool)r[i++];
			pageCol.ShowOrder = (int)r[i++];
			pageCol.LookupCmd = (string)r[i++];
			pageCol.DeviceCmd = (string)r[i++];
			// A device command ending in "ident" has that suffix removed, so "scanident" becomes
			// "scan".
			if (pageCol.DeviceCmd.EndsWith("ident"))
				pageCol.DeviceCmd = pageCol.DeviceCmd.Substring(0, pageCol.DeviceCmd.Length - 5);
			if (!isCondition)
				pageCol.MaxWidth = (int)r[i++];
			pageCol.NextCmd = (string)r[i++];
			pageCol.FontStyle = (string)r[i++];
			pageCol.TitleStyle = (string)r[i++];
			var fieldFormatF = (long)r[i++];
			// An item format of 0 means "use the page's format".
			pageCol.FieldFormat = fieldFormatF == 0 ? defaultFieldFormat : (PageFieldFormats)fieldFormatF;
			if (!isCondition)
			{
				pageCol.ColumnQuery = transformColumnQuery((string)r[i++]);
				// A column backed by a query is always read-only.
				if (!string.IsNullOrWhiteSpace(pageCol.ColumnQuery))
					pageCol.IsReadonly = true;

				pageCol.TableName = TableName;
			}

			return pageCol;
		}

		/// <summary>
		/// Rebuilds a query from tab-separated "Ord:text" pieces, sorted by Ord and joined with
		/// spaces. For example, "2:b\t1:a:x" becomes "a:x b", because only the first colon
		/// separates the number. Pieces without a numeric prefix, including the single-space
		/// placeholder, are dropped, and a repeated Ord keeps the later piece.
		/// </summary>
		internal static string transformColumnQuery(string text)
		{
			if (string.IsNullOrEmpty(text))
				return text;

			if (text.Equals("0"))
				return string.Empty;

			var lines = text.Split('\t');
			if (lines != null && lines.Count() <= 0)
				return string.Empty;

			var dictMap = new Dictionary<int, string>();
			foreach (var line in lines)
			{
				var splt = line.Split(':');
				if (int.TryParse(splt[0], out int n))
					dictMap[n] = string.Join(":",splt.Skip(1));
			}

			return string.Join(" ", dictMap.OrderBy(x => x.Key).Select(x => x.Value));
		}

		/// <summary>
		/// Column triggers are read from PageItemsTriggers keyed "Page.Column", and only if none
		/// exist, from "Page:Column". Rows are appended in Ord order, each followed by a newline.
		/// </summary>
		private async Task makeTriggers()
		{
			bool hasByComma = false;
			foreach (var rec in Connection.ActiveConnection.ExecuteQuery("select FatherKey, TriggerText from PageItemsTriggers where FatherKey like ? order by FatherKey, Ord", Name + ".%", typeof(string), typeof(string)))
			{
				hasByComma = true;
				var colname = ((string)rec[0]).Split('.')[1];
				var text = (string)rec[1];

				var col = Columns.Find((c) => c.Name.Equals(colname));
				if (col != null)
					col.TriggerText = (col.TriggerText ?? string.Empty) + text + "\n";
			}

			if (!hasByComma)
			{
				foreach (var rec in Connection.ActiveConnection.ExecuteQuery("select FatherKey, TriggerText from PageItemsTriggers where FatherKey like ? order by FatherKey, Ord", Name + ":%", typeof(string), typeof(string)))
				{
					hasByComma = true;
					var colname = ((string)rec[0]).Split(':')[1];
					var text = (string)rec[1];

					var col = Columns.Find((c) => c.Name.Equals(colname));
					if (col != null)
						col.TriggerText = (col.TriggerText ?? string.Empty) + text + "\n";
				}
			}


			if (hasByComma)
			{
				foreach (var col in Columns.Where((c) => !string.IsNullOrEmpty(c.TriggerText)))
				{
                    // The expansion repeats until no line starts with "#include ", so an included
                    // trigger that itself includes others is expanded too. Comments are then
                    // removed and newlines flattened to spaces.
                    while (hasInclude(col.TriggerText))
                        col.TriggerText = await replaceIncludes(col.TriggerText, col.Name);

					col.TriggerText = commentsAndNewLine(col.TriggerText);
				}

			}

			if (BaseTable.TableExists("PageTriggers"))
			{
				foreach (var rec in Connection.ActiveConnection.ExecuteQuery("select TriggerText from PageTriggers where FatherKey = ?", Name, typeof(string)))
				{
					var text = (string)rec[0];

					// Page-level triggers follow the same pattern but need the optional
					// PageTriggers table.
					TriggerText = (TriggerText ?? string.Empty) + text + "\n";
				}

				if (!string.IsNullOrEmpty(TriggerText))
				{
                    while (hasInclude(TriggerText))
						TriggerText = await replaceIncludes(TriggerText, null);
					
					TriggerText = commentsAndNewLine(TriggerText);
				}
			}


			// A column whose name contains "PageTrigger" contributes its already-flattened trigger
			// text to the page trigger.
			var miscCol = Columns.FirstOrDefault((c) => c.Name.Contains("PageTrigger"));
			if (miscCol != null && !string.IsNullOrEmpty(miscCol?.TriggerText))
				TriggerText = (TriggerText ?? string.Empty) + "\n" + miscCol.TriggerText + "\n";

			if (BaseTable.TableExists("PageActions"))
			{
				foreach (var rec in Connection.ActiveConnection.ExecuteQuery("select ActionText from PageActions where FatherKey = ?", Name, typeof(string)))
				{
					var text = (string)rec[0];

					ActionText = (ActionText ?? string.Empty) + text + "\n";
				}

				if (!string.IsNullOrEmpty(ActionText))
				{
					// Action text gets one include pass only. Includes nested inside included text
					// stay unexpanded.
					if (hasInclude(ActionText))
						ActionText = await replaceIncludes(ActionText, null);

					ActionText = commentsAndNewLine(ActionText);
				}
			}

			// A column whose name contains "PageAction" contributes its trigger text to the page's
			// action text.
			var miscCol2 = Columns.FirstOrDefault((c) => c.Name.Contains("PageAction"));
			if (miscCol2 != null && !string.IsNullOrEmpty(miscCol2?.TriggerText))
				ActionText = (ActionText ?? string.Empty) + "\n" + miscCol2.TriggerText + "\n";
		}

		public static bool hasInclude(string text)
		{
			return text.Split('\n').Any((l) => l.StartsWith("#include "));
		}

		/// <summary>
		/// Comments must be removed before newlines are flattened; otherwise a line comment would
		/// swallow everything after it on the joined line.
		/// </summary>
		public static string commentsAndNewLine(string text)
		{
			text = removeComments(text);
			text = text.Replace('\n', ' ');
			return text;
		}

        /// <summary>
        /// Strips comments and expands one level of includes in every column trigger that has text.
        /// </summary>
        private async Task replaceIncludes()
		{

            foreach (var c in Columns.Where((c) => c.TriggerText != null))
            {
                c.TriggerText = removeComments(c.TriggerText);
                c.TriggerText = await replaceIncludes(c.TriggerText, c.Name);
            }
        }

        /// <summary>
        /// Supported forms: "#include Function.Name" inserts that function's TriggerText; "#include
        /// Page.Column" inserts a column trigger from another page; "#include Column" uses this
        /// page. For example, "#include Orders.Total" splits into ["Orders","Total"].
        /// String.Replace substitutes every occurrence of the same line.
        /// </summary>
        private async Task<string> replaceIncludes(string triggerText, string name)
        {
            triggerText = removeComments(triggerText);
            foreach (string line in triggerText.Split('\n'))
            {
                if (line.StartsWith("#include "))
                {
                    var splt = line.Substring(9).Split('.');
                    var m = this;
                    if (splt.Length == 2)
                    {
						if (splt[0].Trim().Equals("Function"))
						{
							var fun = getFunctionTrigger(splt[1].Trim());
							if (fun != null)
							{
								triggerText = triggerText.Replace(line, fun);
                                continue;
                            }
							else
							{
								// An unknown function is reported and waited on, and its include
								// line is removed so the outer while loop can finish.
								await App.INSTANCE.ShowErrorAndWait("Trigger of " + (name == null ? Name : "field " + name) + " contains line \n" + line + " .\nBut function " + splt[1] + " does not exist");
								triggerText = triggerText.Replace(line, string.Empty);
								continue;
							}
						}

                        var theName = splt[0].Trim();
                        if (!Name.Equals(theName))
                        {
                            try
                            {
                                // Loading another page runs its constructor and MakePage with this
                                // page's command type. If that page does not exist, lookup falls
                                // back to this page's columns.
                                m = new Page(theName, MyCmdType, null, null);
                            }
                            catch (ArgumentException)
                            {
                            }
                        }
                    }

                    // With more than one dot, splt.Length is not 2, so the last segment is looked
                    // up on this page.
                    var col = m.Columns.FirstOrDefault((cl) => cl.Name.Equals(splt[splt.Length - 1].Trim()));
                    if (col != null)
                        triggerText = triggerText.Replace(line, removeComments(col.TriggerText));
					else
					{
						// A missing field is reported and its include line removed, again so
						// repeated expansion terminates.
						await App.INSTANCE.ShowErrorAndWait("Trigger of " + (name == null ? Name : "field " + name) + " contains line \n" + line + ".\nBut field " + splt[splt.Length - 1] + " does not exist in page " + m.Name);
						triggerText = triggerText.Replace(line, string.Empty);
						
                    }
				}
            }

            return triggerText;
        }

        /// <summary>
        /// Returns null when the Functions table is missing or has no row with that name.
        /// </summary>
        public static string getFunctionTrigger(string name)
        {
			if (!BaseTable.TableExists("Functions"))
				return null;

            var rec = Connection.ActiveConnection.ExecuteQuery(@"select TriggerText from Functions where Name = ?",
                name, typeof(string))?.FirstOrDefault();
            if (rec != null && rec.Count > 0)
                return (string)rec[0];

            return null;
         }

		public static string removeComments(string str)
		{
            return Models.DataModel.TableField.RemoveComments(str);
		}

		public Page()
		{
		}

		/// <summary>
		/// Before filling a catalog record, its temporary new-record key is renumbered so it does
		/// not clash with siblings. The fill then uses the constraints stored by MakePage.
		/// </summary>
		public async Task<bool> FillCatalogRecord(Record reference, PageRecord r)
		{
			fixPK(reference, r );
 
			return await fillPageRecord(false, myConstraints, reference, r);
		}

		/// <summary>
		/// A pending PK starting with the marker denotes an unsaved record numbered by NewRecordId.
		/// If any other catalog record in the parent list, plus changed DB-search items when a DB
		/// search is active, has an equal or higher number, this one becomes that maximum + 1. For
		/// example, 3 versus a maximum of 5 becomes 6.
		/// </summary>
		void fixPK(Record reference, PageRecord r)
		{
			if (r.PK.PendingValue != null && r.PK.PendingValue.ToString().StartsWith("\u2000New\u2001"))
			{
				int nid = r.NewRecordId;

				IEnumerable<ListRecord> recList = (reference as ListRecord)?.Parent?.OriginalItems?.Where(lr => lr.CatalogFillRecord != null && lr.CatalogFillRecord != r && lr.CatalogFillRecord.PK.PendingValue != null &&
					lr.CatalogFillRecord.PK.PendingValue.ToString().StartsWith("\u2000New\u2001"));

                if (((reference as ListRecord)?.Parent.ListDBSearch == true) && ((reference as ListRecord)?.Parent.DBSearchCatalogChangedItemsPageRecord.Any() == true))
                {
					recList = recList.ToList();
                    (recList as List<ListRecord>).AddRange(((reference as ListRecord)?.Parent.DBSearchCatalogChangedItemsPageRecord.Values).Select(f => f.Item1));
					var distinctRecList = recList.DistinctBy(lr => lr?.CatalogFillRecord?.PK?.ToString());
                }

                // Max over nullable ints returns null for an empty set, so with no siblings the
                // key is left unchanged.
                var nid_other = recList.Max(lr => lr.CatalogFillRecord?.NewRecordId);

				if (nid_other.HasValue && nid_other.Value >= nid)
				{
					nid = nid_other.Value + 1;

					r.PK.PendingValue = "\u2000New\u2001" + nid;
				}
			}
		}

		/// <summary>
		/// Fills Rec by default, or the given record for catalog fills. Except for the Trigger
		/// command, it returns true after any fill that did not fail in fillByConstraints or the FK
		/// trigger, even if nothing was loaded. Any exception is logged and returns false.
		/// </summary>
		protected virtual async Task<bool> fillPageRecord(bool sameRec, IEnumerable<CommandItem> constraints, Record reference, PageRecord recordToFill = null)
		{
			bool fillSucceeded = false;
			if (recordToFill == null)
				recordToFill = Rec;
			try
			{
				fillSucceeded = updateValuesAndParent(sameRec, reference, recordToFill, fillSucceeded);

				if (recordToFill != null)
				{
					// EditOnly pages without a parent, and Clone or Trigger commands, take the
					// reference itself as parent.
					if ((recordToFill.ParentRecord == null && PageType == PageType.EditOnly) || MyCmdType == CommandType.Clone || MyCmdType == CommandType.Trigger)
						recordToFill.ParentRecord = reference;
				}

				// Constraints apply only when the reference did not already fill the record. A
				// failed constraint fill restores the record and aborts.
				if (!fillSucceeded && constraints != null && recordToFill != null)
				{
					var cs = constraints.ToList();
					if (! await recordToFill.fillByConstraints(reference, cs))
					{
						recordToFill.restoreRecord();
						return false;
					}

					// For a same-table reference with an empty FK, the FK field's triggers run
					// with the reference's FK value. A false result aborts and restores the
					// record.
					if (reference?.TableName?.Equals(TableName)==true)
					{
						if (recordToFill?.FK != null && recordToFill.FK.FieldValue == null)
						{
							if (recordToFill?.FK is PageField pf && await pf.RunTriggers(reference?.FK?.FieldValue) == false)
                            {
								recordToFill.restoreRecord();
								return false;
							}
						}
					}

					if (recordToFill?.PK?.FieldValue != null)
						fillSucceeded = recordToFill.Refresh(false);
				}

				// Trigger commands report success only if the record loaded. Records with an FK
				// also have their full parent chain rebuilt from the database.
				if (MyCmdType == CommandType.Trigger)
				{
					if (!fillSucceeded)
						App.INSTANCE?.AddDebugMessage($"Could not set reference record for {Name} page");

					if (fillSucceeded)
					{
                        if (recordToFill?.FK != null)
                        {
							fillSucceeded = restoreParentRecord(recordToFill);
						}
					}

					return fillSucceeded;
				}

				updateCommandsReference(recordToFill);

			}
			catch(Exception x)
			{
				Logger.AddErrorToLog(x);
				return false;
			}

			return true;
		}

		/// <summary>
		/// For a same-table reference, the record shares the reference's parent. With sameRec it
		/// also copies the PK, refreshes, and then overwrites each field with the reference's value
		/// by column name, which counts as a successful fill. Otherwise the parent is searched
		/// along the reference chain.
		/// </summary>
		private bool updateValuesAndParent(bool sameRec, Record reference, PageRecord recordToFill, bool fillSucceeded)
		{
			if (recordToFill != null)
			{
				if (reference != null && (reference.TableName?.Equals(TableName) == true))
				{
					recordToFill.ParentRecord = reference.ParentRecord;

					if (sameRec)
					{
                        if (recordToFill.PK != null)
                            recordToFill.PK.Value = reference.PK?.Value;
						recordToFill.Refresh(false);
						if (reference?.Fields != null)
						{
							foreach (Field f in reference.Fields)
							{
								var other = recordToFill?.FindField(f?.ColumnName, true);
								if (other != null && f != null)
									other.Value = f.Value;
							}
						}

						fillSucceeded = true;
					}
				}
				else
					recordToFill.ParentRecord = findParent(reference);
			}

			return fillSucceeded;
		}

		private void updateCommandsReference(PageRecord recordToFill)
		{
			if (Commands != null)
			{
				foreach (var c in Commands)
				{
					if (c != null)
						c.ReferenceRecord = recordToFill;
				}
			}
		}

		/// <summary>
		/// Walks up the father tables recursively, for example line to order header to customer. It
		/// loads each parent by setting its PK to the child's FK and refreshing, and stops with
		/// true at a table that has no FatherName. A missing FK, page or row logs a debug message
		/// and returns false.
		/// </summary>
		private bool restoreParentRecord(Record rec)
		{
			if (rec == null)
				return false;
			if (string.IsNullOrEmpty(rec.Table?.FatherName))
				return true;
			if (rec.FK == null || rec.FK.Value == null)
			{
				App.INSTANCE.AddDebugMessage($"Could not find parent record for the record with key {rec.PK.DisplayText}, table {rec.TableName}");
				return false;
			}

			var parTable = BaseTable.GetTable(rec.Table.FatherName);
			var parPage = BaseTable.GetPageName(rec.Table.FatherName);

			if (parTable == null || string.IsNullOrEmpty(parPage))
			{
				App.INSTANCE.AddDebugMessage($"Could not find page for the parent record of the record with key {rec.PK.DisplayText}, table {rec.TableName}");
                return false;
			}

			try
			{
                // Only the page definition is built, with validForReadonly set. MakePage is not
                // called, so no background building starts for the parent.
                var parPageRecord = new Page(parPage, true, LocalVars);
                if (parPageRecord == null)
                    return false;
                var parRec = new PageRecord(parPageRecord);
				if (parRec?.PK == null)
					return false;

				parRec.PK.Value = rec.FK.Value;
				if (!parRec.Refresh(false))
				{
					App.INSTANCE.AddDebugMessage($"Could not find parent record for the record with key {parRec.PK.DisplayText}, table {parRec.TableName}");
					return false;
				}

				rec.ParentRecord = parRec;
				return restoreParentRecord(parRec);
			}
			catch (Exception x)
			{
				Logger.AddErrorToLog(x);
				return false;
			}
		}

		/// <summary>
		/// Same table as this page gives the reference's own parent, and the father table gives the
		/// reference itself. Anything else recurses up the reference's ParentRecord chain,
		/// returning null if it ends or this table has no father.
		/// </summary>
		internal Record findParent(Record reference)
		{
			if (reference == null)
				return null;

			if (string.IsNullOrEmpty(Table.FatherName))
				return null;

			if (reference.TableName.Equals(TableName))
				return reference.ParentRecord;
			else if (reference.TableName.Equals(Table.FatherName))
				return reference;
			else
				return findParent(reference.ParentRecord);
		}

		/// <summary>
		/// Message display is re-enabled and App.ShowDisabledErrorsAsync is awaited; a false result
		/// stops presentation. PageDesign, Clone and Trigger pages go through AutoSkipPage instead
		/// of being shown.
		/// </summary>
		public override async Task<object> Present()
		{
			App.INSTANCE.EnableShowMessage(true);
			var res = await App.ShowDisabledErrorsAsync();
			if (!res)
				return null;

			if (MyCmdType == CommandType.PageDesign || MyCmdType == CommandType.Clone || MyCmdType == CommandType.Trigger)
			{
				return await new PageViewModel().AutoSkipPage(this);
			}

			// When dynamic choices apply and none is chosen or its assignment fails, presentation
			// stops and returns null.
			var shouldRun = ShowDynamicOptions();
			if (shouldRun)
				shouldRun = !await CreateDynamicPageOfTypeAsync();

			// A page with no visible column shows a translated error naming the record title and
			// returns null.
			if (shouldRun || !Columns.Any(c => c.ToShow))
            {
				if (!Columns.Any(c => c.ToShow))
					await App.INSTANCE.ShowErrorAndWait(string.Format(Translate.getTranslation("no_visible_items_in_page"), RecordTitle));

				return null;
			}

			return await base.Present();
		}


		public override Type GetViewModelType()
		{
			return typeof(PageViewModel);
		}

		public string RecordTitle
		{
			get
			{
				// New records use NewPageTitle when set, otherwise Title. Parameters in the title
				// are substituted from Rec and the local variables.
				return Record.SubstituteParams(Rec, (Rec?.IsNewRecord == true) && !string.IsNullOrEmpty(NewPageTitle) ? NewPageTitle : Title, false, null, LocalVars);
			}
		}
		
		public OkCancelMode? ButtonMode { get; internal set; }

		internal bool DesignModeOnly { get; set; } = false;

		/// <summary>
		/// Wraps every PageMessages body, so message text is always a complete HTML document.
		/// </summary>
		public static string HtmlDocumentStart = "<html><head></head><body>";
		private static string HtmlDocumentEnd = "</body></html>";

		
		/// <summary>
		/// A constraint whose ToCol is "noautochoose" in any letter case sets NoAutoChoose when its
		/// integer expression evaluates above zero against the reference record.
		/// </summary>
		private void checkConstraints()
        {
			var constraint = myConstraints?.FirstOrDefault((c)=> "noautochoose".Equals(c?.ToCol?.ToLower()));
			if (constraint != null)
				NoAutoChoose = Command.parseIntExpr(constraint, myReference) > 0;
		}


        public void Dispose()
        {
            DisposeResources();
		}

		/// <summary>
		/// Base resources are released first. Then every reference this page holds is cleared; the
		/// referenced objects are only dropped, not disposed.
		/// </summary>
		protected override void DisposeResources()
		{
            base.DisposeResources();
            Commands = null;
            OriginalCommands = null;
            Rec = null;
			Columns = null;
			Table = null;
			NextCmd = null;
			myConstraints = null;
			myReference = null;
        }
    }
}
