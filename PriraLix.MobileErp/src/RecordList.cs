/*
 * Loads a named list definition and its rows from the local database and keeps them sorted,
 * filtered and searchable for the list views. The constructor reads the Lists row and builds
 * ListColumn objects; assigning them to Columns derives the layout, sort, primary-key and
 * father-key indexes. It then strips directive constraints, sets up catalog mode and calls
 * fillList. fillList assembles a where clause from constraints, the saved filter and search terms,
 * builds the SQL or takes a list-trigger query, binds parameters in placeholder order, turns the
 * rows into ListRecord items and passes them to Sort. The first full load becomes OriginalItems,
 * and later filtered or searched loads are mapped back onto those same record objects by primary
 * key, which server list triggers, new-record marking, filter menus and in-memory constraint
 * checks also build on.
 */
#pragma warning disable 1591
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using PriraLix.MobileErp.Models;
using PriraLix.MobileErp.Models.DataModel;
using Xamarin.Forms;

namespace PriraLix.MobileErp
{
	/// <summary>
	/// Entity of list type whose columns, conditions and items come from the Lists, ListItems and
	/// TableColumn tables for one list name; the protected virtual hooks near the end let
	/// subclasses add catalog joins, selected values, parameters and types.
	/// </summary>
	public class RecordList : Entity
	{
		private const string listTilesStateKey = "ListTilesState";

		/// <summary>
		/// Starts as the Lists.ListType value. The constructor can turn a lookup list into Chooser
		/// or Complex, and a catalog without a usable fill page into Simple. GetViewModelType picks
		/// the view model from the final value.
		/// </summary>
		public ListType ListType { get; set; }

		private const string partsTableName = "Parts";
		public bool IsAutoCatalogSearch { get; private set; }
		public bool ListAutoSearch { get; set; }

		/// <summary>
		/// Since &amp;&amp; binds tighter than ||, this is true for a barcode-scanner command on a
		/// scanner device, or whenever a hidekeyboard or hidekeyboardicons directive was present in
		/// the constraints.
		/// </summary>
		public bool HideKeyboardInAutoSearch
        {
            get
            {
                return MyCmdType == CommandType.BarcodeScanner && AdvancedSettings.IsBarcodeScannerOrDevice || HasHideKeyboardCommand || HasHideKeyboardIconsCommand;
            }
        }

		/// <summary>
		/// True for both DB-search command types. In that mode createItems returns no rows until
		/// search terms are given, and executeFilterCommand reruns the last search instead of
		/// rebuilding.
		/// </summary>
		public bool ListDBSearch { get; set; }

		/// <summary>
		/// Only the ListDBSearch command sets this. It makes each search term match any visible
		/// text search column; otherwise only the first such column is searched.
		/// </summary>
		private bool listDbSearchAll { get; set; }

		public bool ListAutoBarcode { get; set; }

		/// <summary>
		/// Both stay null unless the matching directive constraint was given; the parsed value is
		/// stored with no range check.
		/// </summary>
		internal int? MaxMapNavigationItems;
		internal int? MaxMapPresentedItems;

		private string _searchText;

		public string SearchTextForHighlight
		{
			get
			{
				return _searchText;
			}

			set
			{
				_searchText = value;
			}
		}

		/// <summary>
		/// Filled by initMenuFilterConstraints with the items of the first MenuFilter command that
		/// have a ToCol and an Expr or FromCol, ordered by Expr and then FromCol.
		/// </summary>
		internal List<CommandItem> MenuFilterContraints;

		/// <summary>
		/// Conditions that getWhere turns into the SQL where clause and that ShouldShow checks in
		/// memory. checkConstraintsAndDeleteThem removes directive items, and the constructor may
		/// append a father-key condition.
		/// </summary>
		protected List<CommandItem> myConstraints;

		/// <summary>
		/// Record whose fields supply the values for constraint FromCol entries and for the catalog
		/// father join; the constructor also stores it as ParentRecord.
		/// </summary>
		private Record myReference;

		internal Record Reference
		{
			get { return myReference; }
		}

		public BaseTable Table { get; set; }

		/// <summary>
		/// Once Table is loaded its name wins; before that, and when no table object exists, the
		/// value assigned here is returned.
		/// </summary>
		public string TableName
		{
			get
			{
				if (Table != null)
					return Table.Name;
				return _tableName;
			}
			set
			{
				_tableName = value;
			}
		}

		private string _tableName;

		/// <summary>
		/// Positions of the primary-key and father-key columns in Columns, and so in each
		/// ListRecord's Fields. Both are recomputed whenever Columns is assigned.
		/// </summary>
		internal int pkIndex;
		internal int fkIndex;

		/// <summary>
		/// Command named by Lists.NextCmd. For a catalog it must be a FillCatalog command, and the
		/// constructor clears it when catalog mode cannot be used.
		/// </summary>
		internal Command NextCmd { get; set; }

		/// <summary>
		/// Designed SortOrder and IsDescendingSort of each column, taken by position right after
		/// the first resetColumns and before any saved user sort is applied.
		/// </summary>
		private List<Tuple<int, bool>> originSort;

		public Record ParentRecord { get; set; }

		/// <summary>
		/// Full set of rows from the first load, or from the first load after it was cleared. Sort
		/// sets it, and later loads are mapped back onto these objects.
		/// </summary>
		internal List<ListRecord> OriginalItems { get; private protected set; }

		/// <summary>
		/// Rows currently shown; it may be the very list object held in OriginalItems or a subset
		/// of its records.
		/// </summary>
		internal List<ListRecord> Items { get; set; }

		/// <summary>
		/// Same list object that resetColumns assigned to Columns, so in-place removals there also
		/// affect it; ResetColumnsForTableMode copies from it.
		/// </summary>
		private List<ListColumn> originalColumns;
		private List<ListColumn> _cols;
		/// <summary>
		/// Assigning a list recomputes every derived index at once. In-place edits to a column's
		/// Line, Col or flags do not refresh these indexes.
		/// </summary>
		public List<ListColumn> Columns
		{
			get
			{
				return _cols;
			}
			set
			{
				_cols = value;
				reverseHebCols(_cols);
				updateSortColIndexes();
				// lineColIndexes keeps one shown column per (Line, Col) cell, the first in list
				// order, ordered by line then column. For example, shown columns A(1,1), B(1,1),
				// C(1,2) and D(2,1) give the indexes of A, C and D.
				var visible =
					(from x in _cols where x.IsFieldShown select x)
					?.GroupBy(x => new { x.Line, x.Col })
					?.Select(x => x.First())?.OrderBy(x => x.Line)?.ThenBy(x => x.Col)
					?.Select(c => _cols.IndexOf(c))?.ToList();
				lineColIndexes = visible;
				// galleryColIndexes is grouped the same way, so it also keeps one column per cell.
				// resetColumns orders columns by Line, Col and OrderInLine, so the kept column is
				// normally the one with the lowest OrderInLine.
				var visibleCols =
					(from x in _cols where x.IsFieldShown select x)
					?.GroupBy(x => new { x.Line, x.Col })?.Select(group => group?.FirstOrDefault())
					?.OrderBy(c => c.Line)?.ThenBy(c => c.Col)?.ThenBy(c => c.OrderInLine)
					?.Select(c => _cols.IndexOf(c))?.ToList();
				galleryColIndexes = visibleCols;
				// IndexOf(null) returns -1 when there is no PK or FK column, so pkIndex or fkIndex
				// is -1.
				pkIndex = _cols.IndexOf(_cols.Find(c => c.IsPK));
				fkIndex = _cols.IndexOf(_cols.Find(c => c.IsFK));
			}

		}

		public int StartPosition { get; set; } = -1;

		/// <summary>
		/// Builds sortColIndexes as (column index, descending, type) tuples, one per column with a
		/// non-zero SortOrder. CompareForSort walks them in this order.
		/// </summary>
		private void updateSortColIndexes()
		{
			BaseViewModel tableRenderViewModel = App.INSTANCE.CurrentViewModel;
			// Design mode is read from the current view model, so the result depends on which page
			// is active when Columns is assigned.
			if (tableRenderViewModel != null && tableRenderViewModel.DesignModeEnabled)
			{
				int nonVisibleCount = 0;
				// ToShow false sorts before true under OrderBy, so hidden columns are listed ahead
				// of visible ones.
				sortColIndexes = _cols.Where(f => f.SortOrder != 0).OrderBy(f => f.ToShow).ThenBy(f => f.SortOrder)
				.Select(c =>
				{
					var index = _cols.IndexOf(c);
					// In design mode, hidden sort columns get an offset of 100 or more on their
					// index. This keeps them distinct from visible positions; the third hidden
					// column, for example, gets index + 102.
					var pos = c.ToShow ? 0 : 100 + nonVisibleCount++;
					// When a record has fewer fields than such an offset index, the bounds check
					// in CompareForSort passes over that column.
					return new Tuple<int, bool, ColType>(index + pos, c.IsDescendingSort, c.Type);
				}
				)
				.ToList();
				return;
			}
			// Outside design mode, SortOrder 2 on column B and 1 on column A give the tuple for A
			// and then B; negative SortOrder values also count and come first.
			sortColIndexes = _cols.Where(f => f.SortOrder != 0).OrderBy(f => f.SortOrder)
				.Select(c => new Tuple<int, bool, ColType>(_cols.IndexOf(c), c.IsDescendingSort, c.Type)).ToList();
		}

		private void reverseHebCols(List<ListColumn> cols)
		{
			// Only lines whose columns are exactly 1 and 2 get swapped for right-to-left layouts.
			// Any line that uses a column outside 1..2 is left unchanged.
			if (!Translate.RTL) return;
			var linesColExists =
				from x in cols
				group x by x.Line
				into grp
				where grp.Any(c => c.Col == 2)
				where grp.Any(c => c.Col == 1)
				where !grp.Any(c => c.Col > 2 || c.Col < 1)
				select grp;
			foreach (var line in linesColExists)
			{
				foreach (var lineCol in line)
				{
					lineCol.Col = lineCol.Col == 1 ? 2 : 1;
				}
			}
		}

		/// <summary>
		/// Row limit from a positive limit directive; above zero, fillList adds an SQL order by and
		/// limit clause.
		/// </summary>
		private int selectLimit { get; set; }

		internal List<int> lineColIndexes { get; set; }

		internal List<int> galleryColIndexes { get; set; }

		/// <summary>
		/// Null until Columns is first assigned; while null, CompareForSort treats every pair as
		/// equal.
		/// </summary>
		private List<Tuple<int, bool, ColType>> sortColIndexes { get; set; }

		private CommandType myCmdType { get; set; }
		public Dictionary<string, PageRecord> pageRecordDict { get; private set; } = new Dictionary<string, PageRecord>();
		/// <summary>
		/// Name passed to NewRecordsList to choose which newly added records count for this list;
		/// it is exposed read-only as IsInterestingNewRecordName.
		/// </summary>
		private string newRecordsCmdName { get; set; }

		internal string IsInterestingNewRecordName
		{
			get { return newRecordsCmdName; }
		}

		private int _columnCount = -1;

		public int ColumnCount
		{
			get
			{
				// The count is cached on first read; anything that replaces Columns must set
				// _columnCount back to -1.
				if (_columnCount < 0)
				{
					if (Columns != null)
						return _columnCount = Columns.Count;
					// With no columns, 0 is returned without caching, so a later read counts
					// again.
					return 0;
				}
				return _columnCount;
			}
		}

		/// <summary>
		/// Page built from NextCmd for a catalog list. Its columns follow the list columns in every
		/// query row and hold the values filled in per item.
		/// </summary>
		internal Page FillPage { get; private set; }

		internal Dictionary<string, Tuple<ListRecord, PageRecord>> DBSearchCatalogChangedItemsPageRecord = new Dictionary<string, Tuple<ListRecord, PageRecord>>();

		/// <summary>
		/// Leaves the list empty: no definition is read, Columns stays null and no query runs.
		/// </summary>
		public RecordList()
		{
		}

		/// <summary>
		/// Order matters here. Columns must exist before the sort snapshot, and constraints are
		/// cleaned before the father condition is added. Catalog setup must finish before fillList
		/// reads isCatalog and FillPage, and initListFilter needs the final columns.
		/// </summary>
		public RecordList(string name, IEnumerable<CommandItem> constraints = null, Record reference = null, bool is_lookup = false, CommandType cmdType = CommandType.Undefined, bool newRecordsCountUse = false, string newRecordsCmdName = null, ConcurrentDictionary<string, TableField> localvars = null) : base(EntityType.List, name, null, localvars)
		{
			myCmdType = cmdType;
			IsAutoCatalogSearch = cmdType == CommandType.AutoCetalog;
			ListDBSearch = cmdType == CommandType.ListDBSearch2 || cmdType == CommandType.ListDBSearch;
			listDbSearchAll = cmdType == CommandType.ListDBSearch;
			ListAutoBarcode = cmdType == CommandType.BarcodeScanner;

			// The first ? is the locale and the second the list name. The translated title wins
			// over Lists.ListTitle, and only the first row is used.
			var res = Connection.ActiveConnection.ExecuteQuery(@"select coalesce(Translations.Title, Lists.ListTitle), Lists.BaseTableName, Lists.ListName, Lists.ListType, Lists.NextCmd
                          from Lists left outer join Translations on (Translations.EntityName = Lists.ListName and Translations.ColumnName = '' and Translations.Language = ?)
                          where Lists.ListName = ?", Translate.LocaleShort, Name, typeof(string), typeof(string), typeof(string), typeof(int), typeof(string))?.FirstOrDefault();
			// An unknown list shows an error and returns with Columns still null, so Present later
			// stops in isValid with the no_items_msg message.
			if (res == null)
			{
				App.INSTANCE.ShowError(string.Format("List {0} does not exist", Name));
				return;
			}
			Title = (string)res[0];
			TableName = (string)res[1];
			Name = (string)res[2];
			ListType = (ListType)res[3];
			var nextCmdName = (string)res[4];
			if (!string.IsNullOrEmpty(nextCmdName))
			{
				NextCmd = new Command(nextCmdName, false, null, localvars);
			}
			this.newRecordsCmdName = newRecordsCmdName;
			Table = BaseTable.GetTable(TableName);

			resetColumns();
			// The snapshot of the designed sort is positional, and resetColumnsSort applies it
			// only while the column count still matches.
			originSort = Columns.Select(c => new Tuple<int, bool>(c.SortOrder, c.IsDescendingSort)).ToList();
			// The saved user sort replaces the designed one only after originSort is taken, so
			// resetSort can still return to the design.
			if (DisplaySettings.SaveSortState)
			{
				updateColumnsByUserSort();
			}
			InitCommands(reference, true);
			// ToList copies the caller's constraints, so the directive removals below do not
			// change the sequence that was passed in.
			myConstraints = ((constraints == null) ? new List<CommandItem>() : constraints.ToList());
			checkConstraintsAndDeleteThem();
			myReference = reference;
			ParentRecord = reference;
			// When the list's table names the reference record's table as its father, rows are
			// limited to that record's children: the list's father-key column must equal the
			// reference's primary key.
			if (Table?.FatherName != null && myReference != null && myReference.Fields != null && Table?.FatherName.Equals(myReference.TableName) == true)
			{
				myConstraints.Add(new CommandItem { FromCol = myReference.PK.ColumnName, ToCol = Columns.Find(c => c.IsFK).Name, Name = myReference.TableName });
			}
			if (IsMenuFilterAvaliable)
			{
				initMenuFilterConstraints();
			}

			// Lookup lists that aren't already a chooser or complex become a Chooser when no
			// visible column sits below line 1, and Complex otherwise.
			if (is_lookup && ListType != ListType.Chooser && ListType != ListType.Complex
				&& cmdType != CommandType.MultiSelect)
			{
				ListType = Columns == null || !Columns.Any(c => c.Line > 1 && c.ToShow) ? ListType.Chooser : ListType.Complex;
			}
			if (ListType == ListType.Catalog)
			{
				// Catalog mode needs a FillCatalog next command and either no reference, an
				// editable reference, or a command marked editable by hand.
				if (NextCmd != null && NextCmd.CmdType == CommandType.FillCatalog && (reference == null || !reference.IsReadonly || NextCmd.IsSetAsEditableManually))
				{
					FillPage = NextCmd.CreateNewEntity(null) as Page;
					if (FillPage != null && !FillPage.IsReadOnly)
					{
						// Editable catalog columns are the FillPage columns that some NextCmd item
						// targets with neither FromCol nor Expr. The CatalogEditColumns setter
						// then records their FillPage indexes, so FillPage must already be set.
						CatalogEditColumns = FillPage.Columns.Where(c =>
								NextCmd.Items.Exists(i => string.IsNullOrEmpty(i.FromCol) && string.IsNullOrEmpty(i.Expr) && c.Name.Equals(i.ToCol))).ToList();
						if (CatalogEditColumns?.Count > 0)
						{
							// Only the first NextCmd item with a matching ToCol is consulted for
							// each column, both for HideInTableMode here and for the summary
							// settings below.
							foreach (var c in CatalogEditColumns)
							{
								bool? HideInTableMode = NextCmd.Items?.FirstOrDefault(i => i.ToCol.Equals(c.Name))?.HideInTableMode;
								if (HideInTableMode ?? false)
								{
									c.HideInTableMode = true;
								}
							}
							foreach (var c in CatalogEditColumns)
							{
								var item = NextCmd.Items?.FirstOrDefault(i => i.ToCol.Equals(c.Name));
								if (item != null)
								{
									c.Summarize = item.Summarize;
									c.SameCatalogLine = item.SameCatalogLine;
									c.FieldFormat = PageFieldFormats.CatalogColumn;
								}
							}
						}
					}
					else
					{
						// A read-only or missing fill page turns the list into a simple one and
						// drops the per-item commands.
						FillPage = null;
						ListType = ListType.Simple;
						NextCmd = null;
						Commands = Commands.Except(Commands.Where(c => c.IsPerItem())).ToList();
					}
				}
				else
				{
					ListType = ListType.Simple;
					NextCmd = null;
					Commands = Commands.Except(Commands.Where(c => c.IsPerItem())).ToList();
				}
			}
			// Categories lists do not load their rows here.
			if (Columns != null && !(this is CategoriesRecordList) && !(this is PartsCategoriesRecordList))
			{
				if (Columns.Any(c => c.ToShow))
				{
					// When a saved filter exists, the first call runs with filters ignored and
					// builds the unfiltered OriginalItems. The second call then yields the
					// filtered Items, which Sort maps back onto that full set.
					if (OriginalItems == null && myCmdType != CommandType.MultiSelect && getFilterForList()?.Items?.Count > 0)
					{
						fillList(null, true, newRecordsCountUse);
					}
					fillList(null, false, newRecordsCountUse);
				}
				else if (!newRecordsCountUse)
				{
					Logger.AddMessageToLog("List " + Name + ": There are no columns to show.");
					App.INSTANCE.StopCurrentNavigation(string.Format(Translate.getTranslation("no_visible_items_in_list"), Name));
				}
			}
			// initListFilter runs last because it reads the final Columns for its filter columns.
			initListFilter();
		}

		/// <summary>
		/// Each directive is matched on ToCol ignoring case, and only its first occurrence is taken
		/// out. A second occurrence stays in myConstraints and becomes an ordinary condition.
		/// </summary>
		private void checkConstraintsAndDeleteThem()
		{
			// Directive constraints are taken out of myConstraints so they never reach the SQL
			// where clause. A limit that evaluates to zero or less stays in the list as an
			// ordinary condition.
			CommandItem limitConstraint = myConstraints.FirstOrDefault(c => "limit".Equals(c?.ToCol?.ToLower()));
			if (limitConstraint != null)
			{
				// For example, an expression that evaluates to 50 sets selectLimit to 50, so
				// fillList adds limit 50 to the query.
				int limit = Command.parseIntExpr(limitConstraint, myReference);
				if (limit > 0)
				{
					myConstraints.Remove(limitConstraint);
					selectLimit = limit;
				}
			}

			CommandItem hideKeyboardConstraint = myConstraints.FirstOrDefault(c => "hidekeyboard".Equals(c?.ToCol?.ToLower()));
			if (hideKeyboardConstraint != null)
			{
				myConstraints.Remove(hideKeyboardConstraint);
				HasHideKeyboardCommand = true;
			}

			CommandItem hideKeyboardIconsConstraint = myConstraints.FirstOrDefault(c => "hidekeyboardicons".Equals(c?.ToCol?.ToLower()));
			if (hideKeyboardIconsConstraint != null)
			{
				myConstraints.Remove(hideKeyboardIconsConstraint);
				HasHideKeyboardIconsCommand = true;
			}

			CommandItem noLinesCountConstraint = myConstraints.FirstOrDefault(c => "nolinecount".Equals(c?.ToCol?.ToLower()));
			if (noLinesCountConstraint != null)
			{
				myConstraints.Remove(noLinesCountConstraint);
				IncludeCountLines = false;
				// When called from the constructor, CatalogEditColumns is not yet set, so here
				// only list summarize columns can keep the line count visible.
				LinesCountVisible = SummarizeColumns()?.Any() == true || CatalogSummarizeColumns()?.Any() == true;
			}

			CommandItem MaxMapNavigationItemsConstraint = myConstraints.FirstOrDefault(c => "maxmapnavigationitems".Equals(c?.ToCol?.ToLower()));
			if (MaxMapNavigationItemsConstraint != null)
			{
				// The value is stored even when it is zero or negative.
				MaxMapNavigationItems = Command.parseIntExpr(MaxMapNavigationItemsConstraint, myReference);
				myConstraints.Remove(MaxMapNavigationItemsConstraint);
			}

			CommandItem MaxMapPresentedItemsConstraint = myConstraints.FirstOrDefault(c => "maxmappresenteditems".Equals(c?.ToCol?.ToLower()));
			if (MaxMapPresentedItemsConstraint != null)
			{
				MaxMapPresentedItems = Command.parseIntExpr(MaxMapPresentedItemsConstraint, myReference);
				myConstraints.Remove(MaxMapPresentedItemsConstraint);
			}

			CommandItem IgnoreFilterCountConstraint = myConstraints.FirstOrDefault(c => "ignorefiltercount".Equals(c?.ToCol?.ToLower()));
			if (IgnoreFilterCountConstraint != null)
			{
				IgnoreFilterCount = true;
				myConstraints.Remove(IgnoreFilterCountConstraint);
			}

			CommandItem exactSearchCountConstraint = myConstraints.FirstOrDefault(c => "exactsearch".Equals(c?.ToCol?.ToLower()));
			if (exactSearchCountConstraint != null)
			{
				ExactSearch = true;
				myConstraints.Remove(exactSearchCountConstraint);
			}


			CommandItem likeSearchCountConstraint = myConstraints.FirstOrDefault(c => "likesearch".Equals(c?.ToCol?.ToLower()));
			if (likeSearchCountConstraint != null)
			{
				LikeSearch = true;
				// For example, an Expr of 2 gives LikeSearchType 2, while an empty or non-numeric
				// Expr gives 0.
				LikeSearchType = int.TryParse(likeSearchCountConstraint.Expr, out int t) ? t : 0;
				myConstraints.Remove(likeSearchCountConstraint);
			}

			CommandItem schedulerFromHourConstraint = myConstraints.FirstOrDefault(c => "schedulerfromhour".Equals(c?.ToCol?.ToLower()));
			if (schedulerFromHourConstraint != null)
			{
				// The scheduler directives are only taken out of the conditions; this class keeps
				// none of their values.
				myConstraints.Remove(schedulerFromHourConstraint);
			}

			CommandItem schedulerToHourConstraint = myConstraints.FirstOrDefault(c => "schedulertohour".Equals(c?.ToCol?.ToLower()));
			if (schedulerToHourConstraint != null)
			{
				myConstraints.Remove(schedulerToHourConstraint);
			}

			CommandItem schedulerIntervalConstraint = myConstraints.FirstOrDefault(c => "schedulerinterval".Equals(c?.ToCol?.ToLower()));
			if (schedulerIntervalConstraint != null)
			{
				myConstraints.Remove(schedulerIntervalConstraint);
			}

			// Width constraints are also removed from the list while their sizes are read.
			TableModeSizes = getFieldsWidth(myConstraints);
		}

		/// <summary>
		/// Column name to display width for table mode, or null when no width items were given.
		/// </summary>
		internal Dictionary<string, double> TableModeSizes;

		private const string sizeFromColName = "width";

		/// <summary>
		/// Width items are recognized by FromCol equal to width, ignoring case, unlike the
		/// directives above, which use ToCol. A repeated column name keeps the last width.
		/// </summary>
		private Dictionary<string, double> getFieldsWidth(List<CommandItem> contraints)
		{
			if (contraints == null || contraints.Count == 0)
			{
				return null;
			}

			var sizeConstraints = contraints.Where(c => sizeFromColName.Equals(c?.FromCol?.ToLower()))?.ToList();
			if (sizeConstraints == null || sizeConstraints.Count == 0)
			{
				return null;
			}
			var result = new Dictionary<string, double>();
			double _ = DependencyService.Get<ISystemMethods>().ScreenWidth;
			foreach (var sizeConstraint in sizeConstraints)
			{
				// Negative or non-numeric widths are logged and skipped.
				if (double.TryParse(sizeConstraint?.Expr, out double sizeConstraintResult)
						&& sizeConstraintResult >= 0)
				{
					// Widths are given in font-size units. With a width of 10 and a cell font size
					// of 14, the column gets 140.
					double actualSize = sizeConstraintResult * Theme.ListCellViewFontSize;
					string colName = sizeConstraint.ToCol;
					if (!string.IsNullOrEmpty(colName))
					{
						result[colName] = actualSize;
					}
					else
					{
						Logger.AddMessageToLog("RecordList: getFieldsWidth: column name (contraint ToCol field) is empty for table column width");
					}
				}
				else
				{
					Logger.AddMessageToLog("RecordList: getFieldsWidth: parse failed for item: Expr: " + sizeConstraint?.Expr + ", ToCol: " + sizeConstraint?.ToCol + ", FromCol: " + sizeConstraint?.FromCol + ", Name: " + sizeConstraint?.Name);
				}
				// The constraint is removed even when parsing fails, so a bad width never becomes
				// a query condition.
				contraints.Remove(sizeConstraint);
			}
			return result;
		}

		/// <summary>
		/// Reloads the column definitions from TableColumn joined with this list's ListItems, so
		/// each column of the table's schema can become a ListColumn. With includeAll false, only
		/// shown columns and columns with a role such as key, URL, sort or return value are kept.
		/// </summary>
		private void resetColumns(bool includeAll = false)
		{
			var db = Connection.ActiveConnection;
			// The optional schema parts are checked first. A missing ListItemsQuery table,
			// Summarize column or HideInTableMode column is replaced by a constant, so the select
			// keeps the same positions.
			bool hasListItemsQueryTable = BaseTable.TableExists("ListItemsQuery");
			// Every query row for a column is joined as "Ord:Query" and separated by tabs; when
			// the table is absent, a single space is selected instead.
			string selectListItemsQuery = hasListItemsQueryTable ? "group_concat(ListItemsQuery.Ord || ':' || ListItemsQuery.Query, x'09') " : "' '";
			bool hasSummarize = BaseTable.TableHasColumnName("ListItems", "Summarize");
			bool hasHideInTableMode = BaseTable.TableHasColumnName("ListItems", "HideInTableMode");
			// Reset before Columns is assigned, so ColumnCount recounts the new list.
			_columnCount = -1;
			// Parameters bind in order: list name, locale, table name. The group by folds the
			// several ListItemsQuery rows of a column into one group_concat value. The order by
			// puts shown columns first, then sorts by Line, Col, OrderInLine and name.
			Columns = db.ExecuteQuery(@"select TableColumn.Name as ColName, ListItems.IsDescendingSort, ListItems.Line, ListItems.OrderInLine, ListItems.IsReturnValue,
                                ListItems.Separator, ListItems.ShowTitle, ListItems.Col,  ListItems.FontStyle as FontStyleName,
                                ListItems.TitleStyle as TitleStyleName, coalesce(Translations.Title, ListItems.Title) as ColTitle, ListItems.SortOrder, ListItems.ToShow, ListItems.IsCalendar,
                                TableColumn.Type, TableColumn.IsPK, TableColumn.IsFK, TableColumn.IsUrl, TableColumn.IsFileDesc, TableColumn.IsDeletionMarker, TableColumn.IsId, TableColumn.IsLongitude,
                                TableColumn.IsLatitude, TableColumn.Decimal, " + (hasHideInTableMode ? "ListItems.HideInTableMode" : "0") + @" as HideInTable, " + selectListItemsQuery + " as Query, " + (hasSummarize ? "ListItems.Summarize" : "0") + @" as Summarize, TableColumn.IncludeAlways as IncludeAlways
                            from TableColumn
                            left outer join ListItems on (ListItems.ListName = ? and TableColumn.Name = ListItems.ColumnName)
                            left outer join Translations on (Translations.EntityName = ListItems.ListName and Translations.ColumnName = ListItems.ColumnName and Translations.Language = ?) " +
(hasListItemsQueryTable ? @"left outer join ListItemsQuery on (ListItemsQuery.PrimaryKey like (ListItems.ListName || ':' || ListItems.ColumnName ||  ':%'))" : string.Empty) + @" where TableColumn.TableName = ? " +
(includeAll ? string.Empty : @"and (ListItems.ToShow = 1 or TableColumn.IsPK = 1 or TableColumn.IsFK = 1 or TableColumn.IsUrl = 1 
                            or TableColumn.IsDeletionMarker = 1 or TableColumn.IsFileDesc = 1 or ListItems.IsReturnValue = 1 or ListItems.SortOrder > 0 or ListItems.IsDescendingSort > 0
                            or TableColumn.IsId = 1 or TableColumn.IsLongitude = 1  or TableColumn.IsLatitude = 1 or TableColumn.Name like '%IsEditable%' or TableColumn.IncludeAlways = 1 )") + @"  
                            group by ColName, ListItems.IsDescendingSort, ListItems.Line, ListItems.OrderInLine, ListItems.IsReturnValue,
                                ListItems.Separator, ListItems.ShowTitle, ListItems.Col,  FontStyleName,
                                TitleStyleName, ColTitle, ListItems.SortOrder, ListItems.ToShow, ListItems.IsCalendar,
                                TableColumn.Type, TableColumn.IsPK, TableColumn.IsFK, TableColumn.IsUrl, TableColumn.IsFileDesc, TableColumn.IsDeletionMarker, TableColumn.IsId, TableColumn.IsLongitude,
                                TableColumn.IsLatitude, TableColumn.Decimal, HideInTable, Summarize, IncludeAlways
                                order by ListItems.ToShow desc, ListItems.Line, ListItems.Col, ListItems.OrderInLine, TableColumn.Name", Name, Translate.LocaleShort, TableName, typeof(string), typeof(bool), typeof(int),
typeof(int), typeof(bool), typeof(string), typeof(bool), typeof(int), typeof(string), typeof(string),
typeof(string), typeof(int), typeof(bool), typeof(bool), typeof(int), typeof(bool), typeof(bool),
typeof(bool), typeof(bool), typeof(bool), typeof(bool), typeof(bool), typeof(bool),
typeof(int), typeof(bool), typeof(string), typeof(bool), typeof(bool))?.Select(r =>
			{
				// The r[i] positions here and the type list passed to ExecuteQuery follow the
				// select order exactly, so a new selected column has to be added at the same
				// position in all three.
				return new ListColumn(this)
				{
					Name = (string)r[0],
					TableName = TableName,
					IsDescendingSort = (bool)r[1],
					Line = (int)r[2],
					OrderInLine = (int)r[3],
					IsReturnValue = (bool)r[4],
					DBSeparator = (string)r[5],
					ShowTitle = (bool)r[6],
					Col = (int)r[7],
					FontStyleName = (string)r[8],
					TitleStyleName = (string)r[9],
					Title = (string)r[10],
					SortOrder = (int)r[11],
					ToShow = (bool)r[12],
					IsCalendar = (bool)r[13],
					Type = (ColType)r[14],
					IsPK = (bool)r[15],
					IsFK = (bool)r[16],
					IsUrl = (bool)r[17],
					IsFileDesc = (bool)r[18],
					IsDeletionMarker = (bool)r[19],
					IsId = (bool)r[20],
					IsLongitude = (bool)r[21],
					IsLatitude = (bool)r[22],
					Decimal = (int)r[23],
					HideInTableMode = hasHideInTableMode ? (bool)r[24] : false,
					ColumnQuery = Page.transformColumnQuery((string)r[25]),
					Summarize = (bool)r[26],
					IncludeAlways = (bool)r[27]
				};
			})?.ToList();
			originalColumns = Columns;
			// When all columns are loaded, hidden URL columns are dropped so they don't show up
			// among the extra columns.
			if (includeAll)
			{
				Columns.RemoveAll(c => !c.ToShow && c.IsUrl);
			}
			var visibleColumns = Columns.Where(c => c.ToShow);
			if (!visibleColumns.Any())
				return;
			// Visible lines are renumbered so the topmost line is 1. Only the first line is moved,
			// so a layout of lines 2 and 3 becomes 1 and 3.
			var minLine = visibleColumns.Min(c => c.Line);
			if (minLine != 1)
			{
				foreach (var col in Columns.Where(col => col.Line == minLine))
				{
					col.Line = 1;
				}
			}

			ColumnsPrepareTitles(includeAll);
		}

		/// <summary>
		/// Lets each column prepare its titles, passing includeAll and isTableMode through
		/// unchanged.
		/// </summary>
		internal void ColumnsPrepareTitles(bool includeAll, bool isTableMode = false)
		{
			foreach (var column in Columns)
			{
				column.PrepareTitles(includeAll, isTableMode);
			}
		}

		/// <summary>
		/// Title with parameters filled in from ParentRecord and LocalVars, worked out again on
		/// every read.
		/// </summary>
		public string SubstitutedTitle
		{
			get
			{
				return Record.SubstituteParams(ParentRecord, Title, false, null, LocalVars);
			}
		}

		/// <summary>
		/// The saved sort is stored per connection name and list name, so two lists on one table
		/// keep separate sorts.
		/// </summary>
		internal string SortTableName
		{
			get
			{
				return Name;
			}
		}

		internal string SortConnectionName
		{
			get
			{
				return Connection.ActiveConnection?.Name;
			}
		}


		/// <summary>
		/// User-chosen sort as (column name, order, descending) tuples. It is the sort source when
		/// sort state is not saved, and a non-empty value also makes Sort narrow and resort the
		/// shown rows.
		/// </summary>
		internal List<Tuple<string, int, bool>> currentSortColumns;

		/// <summary>
		/// Only entries with a positive order are applied, and every column is first reset to
		/// SortOrder 0. For example, saved entries [(B, 1, true)] leave B as the only sort column,
		/// descending. Names with no matching column are ignored.
		/// </summary>
		private void updateColumnsByUserSort()
		{
			var sortColumns = DisplaySettings.SaveSortState ? ListSortItems.GetSortColumns(SortConnectionName, SortTableName) : currentSortColumns;
			if (sortColumns != null && sortColumns.Count > 0)
			{
				var sortedDict = sortColumns.Where(t => t.Item2 > 0).OrderBy(t => t.Item2);
				if (sortedDict != null && sortedDict.Count() > 0)
				{
					foreach (var col in Columns)
					{
						col.SortOrder = 0;
					}
					foreach (var item in sortedDict)
					{
						var col = Columns.FirstOrDefault(c => c.ColumnName.Equals(item.Item1));
						if (col != null)
						{
							col.SortOrder = item.Item2;
							col.IsDescendingSort = item.Item3;
						}
					}
				}
				// sortColIndexes is rebuilt only when the sort source had entries; an empty source
				// leaves the current sort untouched.
				updateSortColIndexes();
			}
		}

		/// <summary>
		/// Reapplies the user sort and resorts Items without forcing, so an existing OriginalItems
		/// is kept and Items is derived from it.
		/// </summary>
		internal void UpdateSort()
		{
			updateColumnsByUserSort();
			Sort(false);
		}

		/// <summary>
		/// Restores the designed sort taken by the constructor and rebuilds the sort tuples; rows
		/// are not reordered until the next Sort.
		/// </summary>
		internal void resetSort()
		{
			resetColumnsSort();
			updateSortColIndexes();
		}

		/// <summary>
		/// A column set of a different size, such as one reloaded with includeAll, leaves the
		/// current sort in place.
		/// </summary>
		private void resetColumnsSort()
		{
			if (originSort == null || Columns == null || originSort.Count != Columns.Count)
				return;
			for (int i = 0; i < Columns.Count; i++)
			{
				Columns[i].SortOrder = originSort[i].Item1;
				Columns[i].IsDescendingSort = originSort[i].Item2;
			}
		}

		/// <summary>
		/// Reloads the column definitions, optionally with every table column, then refills with
		/// OriginalItems cleared, search text refreshed and filters ignored.
		/// </summary>
		internal void ResetColumnsAndRebuild(bool includeNonVisible = false)
		{
			resetColumns(includeNonVisible);
			RebuildAll(null, true, true, true);
		}

		/// <summary>
		/// Starts again from the columns of the last resetColumns, and table mode drops columns
		/// marked HideInTableMode. The rebuild clears OriginalItems and ignores filters without
		/// refreshing search text.
		/// </summary>
		internal void ResetColumnsForTableMode(bool isTableMode = false)
		{
			Columns = new List<ListColumn>(originalColumns);
			_columnCount = -1;
			if (isTableMode)
			{
				Columns = Columns.Where(c => !c.HideInTableMode).ToList();
			}
			RebuildAll(null, true, false, true);
		}

		/// <summary>
		/// Clearing OriginalItems makes the next Sort take the new rows as the full set; without a
		/// reset, the new rows are mapped onto the existing OriginalItems. The current catalog view
		/// model's UnSignPropChanges runs before the items are dropped.
		/// </summary>
		internal void RebuildAll(string[] searchConstraints = null, bool resetListItems = false, bool updateSearch = false, bool ignoreFilters = false)
		{
			if (resetListItems)
			{
				if (App.INSTANCE.CurrentViewModel is CatalogListViewModel viewModel)
					viewModel.UnSignPropChanges();
				OriginalItems = null;
			}
			fillList(searchConstraints, ignoreFilters, false);
			if (updateSearch)
			{
				foreach (var item in Items)
				{
					item.UpdateSearchText();
				}
			}
		}

		/// <summary>
		/// Builds and runs the list query. getWhere and getSearchFields give the where text and
		/// parameter fields, getQuery the select, and addConditions the parameters in placeholder
		/// order. The types follow select order, and the rows go through createItems and Sort. In
		/// count mode only the query text is built.
		/// </summary>
		protected virtual void fillList(string[] searchConstraints = null, bool ignoreFilters = false, bool newRecordsCountUse = false)
		{
			var cond = new List<TableField>();
			string ExtendedQuery = string.Empty;
			if (selectLimit > 0)
			{
				// The limit is applied in SQL, so the ordering has to be in SQL too; otherwise the
				// wrong rows would be cut off.
				var ordering = string.Join(",", (from f in Columns where f.SortOrder != 0 orderby f.SortOrder select TableName + "_" + f.Name + (f.IsDescendingSort ? " desc" : " ")).ToArray());
				if (ordering.Length > 0)
				{
					ExtendedQuery = " order by " + ordering;
				}
				ExtendedQuery += string.Format(" limit {0}", selectLimit);
			}
			// The zoom column is the return-value column or, failing that, the list column that is
			// the table's Id column; getWhere uses it for zoom constraints.
			var zoomCol = Columns.FirstOrDefault(c => c.IsReturnValue);
			if (zoomCol == null)
			{
				var tcol = Table?.Columns.FirstOrDefault(cc => cc.IsId);
				zoomCol = Columns.FirstOrDefault(c => c.Name.Equals(tcol?.Name));
			}
			if (zoomCol == null && myConstraints.Any(c => c.IsZoom))
			{
				throw new Exception(string.Format("List {0}: please mark one of the columns as return value to perform a zoom.", Name));
			}
			string parentQuery = string.Empty;
			// parentQuery receives the where clause text. getSearchFields appends search
			// conditions to it, and their parameter fields join the where fields.
			var where = getWhere(zoomCol?.Name, out parentQuery, ignoreFilters, newRecordsCountUse);
			var listSearchFields = getSearchFields(searchConstraints, ref parentQuery);
			where.AddRange(listSearchFields);
			Field filterField = null;
			// getQuery must run before addConditions, because it sets filterField for a catalog
			// father join, whose parameter goes ahead of the where parameters.
			string query = getQuery(ref filterField, parentQuery, ExtendedQuery, newRecordsCountUse);
			addConditions(cond, filterField, where);
			// The types follow select order: list columns, then FillPage columns for a catalog,
			// then any types from getCatalogAddTypes.
			IEnumerable<ColType> types = Columns.Select(c => c.Type);
			int catPkIndex = -1;
			int pcn = 0;
			if (isCatalog)
			{
				types = types.Concat(FillPage.Columns.Select(c => c.Type));
				pcn = FillPage.Columns.Count;
				var catPK = FillPage.Columns.FirstOrDefault(c => c.IsPK);
				if (catPK != null)
					catPkIndex = FillPage.Columns.IndexOf(catPK);
			}
			var catTypes = getCatalogAddTypes();
			if (catTypes != null)
				types = types.Concat(catTypes);

			// A list trigger query, when one applies, replaces the SQL, the types and the
			// parameters, and colmap then maps each list column to its position in that query's
			// result.
			int[] colmap = null;
			if (!isCatalog)
			{
				string lq = null;
				var listtypes = new List<ColType>();
				var fieldlist = new List<TableField>();
				colmap = listQuery(ref lq, fieldlist, listtypes);
				if (colmap != null && lq != null)
				{
					query = lq;
					types = listtypes;
					cond = fieldlist;
				}
			}

			string debug = null;
			if (App.IsServerDebugMode)
			{
				debug = "Executing query:\n" + query + "\nParameters:\n" + string.Join("\n", cond.Select(f => (!string.IsNullOrEmpty(f.ColumnName) ? f.ColumnName + ": " : string.Empty) + f.FieldValue?.ToString()));
				debug += "\nStart time: " + DateTime.UtcNow.ToString("mm:ss.fff");
			}
			// Count mode only needs the query text, which getQuery stores in newRecordsCountQuery,
			// so no rows are loaded.
			if (newRecordsCountUse)
				return;
			var result = createItems(listSearchFields, query, cond, types, catPkIndex, pcn, colmap);
			if (App.IsServerDebugMode)
			{
				debug += string.Format("\nEnd time: {0}\n{1} rows retrieved.", DateTime.UtcNow.ToString("mm:ss.fff"), result.Count);
				App.INSTANCE.AddDebugMessage(debug);
			}
			Sort(result);

			if (isCatalog)
			{
				// remove QueryTableName in case of repreated fillList invokation
				foreach (var col in FillPage.Columns)
					col.QueryTableName = null;
			}
		}

		/// <summary>
		/// Trigger text that starts with activate and contains a slash is run on the server by
		/// listActivateQuery; listQuery ignores it.
		/// </summary>
		private static bool isActivateList(string listquery)
        {
			return listquery.Trim().ToLower().StartsWith("activate ") && listquery.Contains("/");
		}

		/// <summary>
		/// Runs the list's activate trigger as a report-only server action and replaces the rows
		/// with the result. It returns silently when there is no trigger, when the trigger has an
		/// error or is not an activate trigger, or when there is no connection.
		/// </summary>
		public async Task listActivateQuery(bool lookup)
		{
			string error = null;
			string triggerText = getListTrigger(ref error);
			if (string.IsNullOrEmpty(triggerText)) return;
			if (!string.IsNullOrEmpty(error)) return;

			if (!isActivateList(triggerText)) return;

			if (!WebServiceClient.IsConnected()) return;

			// The second space-separated word is the action name. For example, "activate Foo;"
			// becomes "Foo".
			string actionname = triggerText.Trim().Split(' ')[1].Replace(";", "").Trim();
			// For a lookup the action runs on the parent record's table and gets this list's table
			// name as its last argument; otherwise it runs on this list's table.
			Action action = new Action(true, (lookup ? ParentRecord?.TableName : TableName), "@LQ/" + actionname, (lookup ? TableName : null));
			action.SetReportOnly(true);
			var response = await action.ExecuteActionInTrigger(ParentRecord);

			if (response == null || string.IsNullOrEmpty(response.Message))
			{
				await App.INSTANCE.ShowErrorAndWait("Wrong result received from server on trigger: " + actionname);
				return;
			}

			if (response.ReturnValue == 0)
			{
				await App.INSTANCE.ShowErrorAndWait(response.Message);
				return;
			}


			// The reply is split on the vertical tab character. The first part holds tab-separated
			// column names, and the second holds the rows, one per line with tab-separated cells.
			string[] resSplit = response.Message.Split(new char[] { '\u000B' });
			if (resSplit.Length < 2)
			{
				await App.INSTANCE.ShowErrorAndWait("Wrong result received from server on trigger: " + actionname);
				return;
			}
			string srvColumnNames = resSplit[0];
			string srvList = resSplit[1];
			if (string.IsNullOrEmpty(srvColumnNames) || string.IsNullOrEmpty(srvList))
			{
				return;
			}

			// When the server omits the primary or father key column, its name is added to the
			// column names and a pk or fk marker to the row text, so tabDelimitedToList generates
			// the missing values.
			var strnames = srvColumnNames.Split('\t');
			string newCols = string.Empty;
			var pk = Columns.Where(c => c.IsPK).FirstOrDefault();
			if (pk != null && !strnames.Contains(pk.Name))
			{
				srvColumnNames = srvColumnNames + '\t' + pk.Name;
				newCols += "pk\t";
			}

			if (!string.IsNullOrEmpty(Table.FatherName))
			{
				var fk = Columns.Where(c => c.IsFK).FirstOrDefault();
				if (fk != null && !strnames.Contains(fk.Name))
				{
					srvColumnNames = srvColumnNames + '\t' + fk.Name;
					newCols += "fk\t";
				}
			}
			var list = new List<ColType>();
			strnames = srvColumnNames.Split('\t');
			error = buildColTypes(strnames, list);
			if (!string.IsNullOrEmpty(error))
			{
				await App.INSTANCE.ShowErrorAndWait(error);
				return;
			}

			// The row text is passed as the query with tabdelimited set, and buildColMap maps list
			// columns to the server column positions.
			var newList = createItems(null, srvList + newCols, null, list, -1, 0, buildColMap(strnames), true);

			if (newList != null)
			{
				// OriginalItems is cleared so the server rows become the full set.
				OriginalItems = null;
				Sort(newList);
			}
		}

		/// <summary>
		/// Looks up the type of each query column by the part before any comma. On the first
		/// unknown column it returns an error message and leaves coltypes partly filled.
		/// </summary>
		private string buildColTypes(string[] names, List<ColType> coltypes)
		{
			for (int i = 0; i < names.Length; i++)
			{
				var col = Columns.FirstOrDefault(c => c.Name.Equals(names[i].Split(',')[0]));
				if (col == null)
				{
					return string.Format("List {0}: Unknown column {1} in list query", Name, names[i]);
				}
				coltypes.Add(col.Type);
			}
			return null;
		}
		/// <summary>
		/// Maps each list column to the position of the query column with the same name, or of a
		/// comma-separated name that contains it. For example, Columns [PK, Name, Qty] and names
		/// [Name, PK] give [1, 0, -1].
		/// </summary>
		private int[] buildColMap(string[] names)
		{
			var map = new int[Columns.Count];
			// Deletion-marker columns keep 0 in the map, but createItems writes false for them and
			// never reads the map there. Every other column gets -1 when the query does not return
			// it.
			for (int i = 0; i < Columns.Count; ++i)
			{
				if (!Columns[i].IsDeletionMarker)
				{
					map[i] = -1;
					// The loop does not stop at a match, so a later matching name overwrites an
					// earlier position.
					for (int j = 0; j < names.Length; ++j)
					{
						if (Columns[i].Name.Equals(names[j]))
						{
							map[i] = j;
						}
						else if (names[j].Contains(","))
						{
							var middleSplit = names[j].Split(',');
							for (int k = 0; k < middleSplit.Length; ++k)
							{
								if (Columns[i].Name.Equals(middleSplit[k]))
								{
									map[i] = j;
									break;
								}
							}
						}
					}
				}
			}
			return map;
		}

		/// <summary>
		/// Prepares a list trigger query in place of the normal select. It returns null, so
		/// fillList keeps its own query, when there is no trigger, when the trigger is an activate
		/// trigger, or when variable replacement gives no result. Errors are thrown.
		/// </summary>
		private int[] listQuery(ref string listquery, List<TableField> fieldlist, List<ColType> coltypes)
		{
			string error = null;
			listquery = getListTrigger(ref error);
			if (string.IsNullOrEmpty(listquery))
				return null;
			if (!string.IsNullOrEmpty(error))
				throw new Exception(error);
			if (isActivateList(listquery)) return null;

			// Variables in the trigger are replaced, and their values are collected in fieldlist
			// as query parameters.
			var success = PageRecord.ReplaceVariables(null, ParentRecord, ref listquery, null, LocalVars, fieldlist, Name, null, TableField.Operations.Undefined, ref error);
			if (!string.IsNullOrEmpty(error))
				throw new Exception(error);
			if (success == null)
				return null;

			// Values of Message. variables are turned from HTML into plain text before they are
			// bound.
			foreach (var f in fieldlist)
			{
				if (f.ColumnName.StartsWith("Message.") && !string.IsNullOrEmpty(f.FieldValue.ToString()))
				{
					f.FieldValue = HtmlToText.ConvertHtml(f.FieldValue.ToString()).Trim();
				}
			}
			// ParseQuery gives the result column names, which drive both the types and the column
			// map.
			var names = Connection.ActiveConnection.ParseQuery(listquery, ref error);
			if (error != null)
				throw new Exception(string.Format("List {0}: Error parsing list query: {1}", Name, error));

			error = buildColTypes(names, coltypes);
			if (error != null)
				throw new Exception(error);

			var pk = Columns.Where(c => c.IsPK).FirstOrDefault();
			// The list query must return the primary key, and the father key when the table has a
			// parent, because rows and their links are built from them.
			if (pk == null || !names.Contains(pk.Name))
				throw new Exception(string.Format("List {0}: Missing column PrimaryKey in list query", Name));

			if (!string.IsNullOrEmpty(Table.FatherName))
			{
				var fk = Columns.Where(c => c.IsFK).FirstOrDefault();
				if (fk == null || !names.Contains(fk.Name))
					throw new Exception(string.Format("List {0}: Missing column FatherKey in list query", Name));
			}

			return buildColMap(names);
		}

		/// <summary>
		/// Turns query rows or server rows into ListRecord items, filling each field by position or
		/// through colmap. The local Record named Table hides the Table property in this method: it
		/// takes the parent of the first catalog fill record and is passed to every later
		/// ListRecord.
		/// </summary>
		private List<ListRecord> createItems(IEnumerable<Field> searchFields, string query, List<TableField> cond, IEnumerable<ColType> types, int catPkIndex, int pcn, int[] colmap, bool tabdelimited = false)
		{
			int fieldLength = Columns.Count;
			Record Table;
			bool? hasSortOrderColumn = null;

			Table = null;
			// A DB-search list loads nothing until a search is given, unless OriginalItems already
			// exists or the source is tab-delimited.
			if (!ListDBSearch || OriginalItems != null || (searchFields != null && searchFields.Count() > 0) || tabdelimited)
			{
				List<List<object>> result = null;
				if (tabdelimited)
				{
					result = tabDelimitedToList(query, types);
					if (result == null)
						return new List<ListRecord>();
				}
				else
				{
					var sqlresult = Connection.ActiveConnection.ExecuteQuery(query, cond, types);
					if (sqlresult == null)
						return new List<ListRecord>();
					result = sqlresult.ToList();
				}
				var newItems = new List<ListRecord>(result.Count);
				// The new-record keys are refreshed and the current Items re-marked before the new
				// rows are built.
				UpdateNewAddedRecordsList();
				bool sortByStoreDistance = this is PartsCategoriesRecordList partsCategoriesRecordList && partsCategoriesRecordList.HasSort;
				foreach (var sqlrow in result)
				{
					// With a colmap the query columns are in query order, so the primary key is
					// read at colmap[pkIndex]; without one, row positions match Columns one to
					// one.
					var res = colmap != null ? sqlrow[colmap[pkIndex]] : sqlrow[pkIndex];
					var row = new ListRecord(this, Table, res.ToString());
					if (Table == null && row.CatalogFillRecord != null)
						Table = row.CatalogFillRecord.ParentRecord;
					row.isConstructing = true;
					row.Fields[pkIndex].Value = res;
					for (int i = 0; i < fieldLength; i++)
					{
						if (i != pkIndex)
						{
							if (colmap == null)
							{
								row.Fields[i].Value = sqlrow[i];
							}
							else if (row.Fields[i].IsDeletionMarker)
							{
								row.Fields[i].Value = false;
							}
							else
							{
								var pos = colmap[i];
								if (pos >= 0)
								{
									row.Fields[i].Value = sqlrow[pos];
								}
								else
								{
									row.Fields[i].Value = Columns[i].Type.defaultValue();
								}
							}
						}
					}
					row.isConstructing = false;
					// Chooser and complex lists skip rows that are new records. Catalog lists keep
					// a new row only when it belongs to the fill record's table.
					if ((ListType == ListType.Complex || ListType == ListType.Chooser) && row.IsNewRecord)
					{
						continue;
					}
					if (ListType == ListType.Catalog && row.IsNewRecord)
					{
						if (!row.TableName.Equals(row.CatalogFillRecord.TableName))
							continue;
					}
					if (isCatalog && catPkIndex >= 0)
					{
						// Catalog rows carry the list columns first and then the FillPage columns,
						// so FillPage column k sits at fieldLength + k. A null catalog key means
						// the left outer join found no fill row, and the fill record keeps its
						// defaults.
						if (sqlrow[fieldLength + catPkIndex] != null)
						{
							row.CatalogFillRecord.Fields[catPkIndex].Value = sqlrow[fieldLength + catPkIndex];
							for (int i = fieldLength; i < pcn + fieldLength; i++)
							{
								if (i != fieldLength + catPkIndex)
								{
									row.CatalogFillRecord.Fields[i - fieldLength].Value = sqlrow[i];
								}
							}
						}
					}
					// Only PartsCategoriesRecordList sorting by store distance checks the first
					// row for an integer last column. The result is cached in hasSortOrderColumn
					// and the rest of the rows are read the same way.
					if (!hasSortOrderColumn.HasValue)
					{
						if (sortByStoreDistance)
						{
							var last = sqlrow.Last();
							hasSortOrderColumn = last is int || last is long;
							if (hasSortOrderColumn.Value)
							{
								// SQLite integers can come back as long; the cast narrows them to
								// int for SortOrder.
								row.SortOrder = last is int ? (int)last : (int)(long)last;
							}
						}
					}
					else if (hasSortOrderColumn.Value)
					{
						var last = sqlrow.Last();
						row.SortOrder = last is int ? (int)last : (int)(long)last;
					}
					// Only rows that survive the new-record, catalog and sort-order checks above
					// are added; skipped rows never reach Items or OriginalItems.
					newItems.Add(row);
				}
				return newItems;
			}
			return new List<ListRecord>();
		}

		/// <summary>
		/// Parses server row text into typed rows. Rows are split on newline, and the last line is
		/// never parsed as data. For example, a line with cells a and b followed by a pk marker
		/// line gives one row: a, b and the key 1.
		/// </summary>
		List<List<object>> tabDelimitedToList(string tabdelimited, IEnumerable<ColType> types)
		{
			var rows = tabdelimited.Split('\n');
			if (rows.Length == 0)
				return null;
			string lastRow = rows[rows.Length - 1];
			// The trailing "pk\t" / "fk\t" markers appended by listActivateQuery end up in the
			// last line after the split. That line is treated as a marker line and is never turned
			// into a row.
			bool hasPk = lastRow.Contains("pk\t");
			// The father key is added only when the parent record has a primary key, and every row
			// gets that same parent key.
			bool hasFk = lastRow.Contains("fk\t") && ParentRecord?.PK != null;

			List<List<object>> result = new List<List<object>>();
			for (var i = 0; i < rows.Length - 1; ++i)
			{
				string[] cols = rows[i].Split('\t');
				int j = 0;
				List<object> res = new List<object>();
				for (; j < cols.Length; ++j)
				{
					// types must list the server columns in order. A row with more cells than
					// types makes ElementAt throw.
					res.Add(Field.ValueFromString(cols[j], types.ElementAt(j)));
				}
				if (hasPk)
				{
					// Server rows have no key, so the 1-based row number stands in as the primary
					// key. For example, the third data line gets key "3".
					res.Add(Field.ValueFromString((i + 1).ToString(), ColType.Text));
				}
				if (hasFk)
				{
					res.Add(Field.ValueFromString(ParentRecord.PK.ToString(), ColType.Text));
				}
				result.Add(res);
			}
			return result;
		}

		/// <summary>
		/// Adds one parameter per {name} placeholder in each column query. A name is looked up on
		/// the reference record first, then on an empty ListRecord of this list. After that, names
		/// starting with system are taken from system constants and names starting with local from
		/// LocalVars under the lowercased name.
		/// </summary>
		private void addColumnsConditions(List<TableField> cond, List<Column> columns)
		{
			var fakeRec = new ListRecord(this, null, null);
			foreach (var column in from c in columns where !string.IsNullOrEmpty(c.ColumnQuery) select c)
			{
				// Each {name} in a column query becomes one positional parameter, in order of
				// appearance. An unresolved name still adds an empty text parameter so the
				// placeholder count stays right.
				var matches = Regex.Matches(column.ColumnQuery, @"(?<=\{).+?(?=\})");
				foreach (Match match in matches)
				{
					Field f = (myReference != null && myReference.Fields != null) ? myReference.FindField(match.Value, true) : null;
					if (f != null)
					{
						cond.Add(f);
					}
					else
					{
						Field ffc = fakeRec.FindField(match.Value, true);
						if (ffc == null && match.Value?.ToLower()?.StartsWith("system") == true)
						{
							var sppar = TableField.ReplaceConstant(match.Value, Record.SystemConstants);
							if (!string.IsNullOrEmpty(sppar?.FieldValue?.ToString()))
							{
								ffc = new Field(new Column() { Name = sppar.ColumnName, Type = sppar.Type });
								ffc.Value = sppar.FieldValue;
							}
						}
						if (ffc == null && match.Value?.ToLower()?.StartsWith("local") == true)
						{
							string columnName = match.Value.ToLower();
							if (LocalVars != null && LocalVars.ContainsKey(columnName))
							{
								var sppar = LocalVars[columnName];
								if (!string.IsNullOrEmpty(sppar?.FieldValue?.ToString()))
								{
									ffc = new Field(new Column() { Name = sppar.ColumnName, Type = sppar.Type });
									ffc.Value = sppar.FieldValue;
								}
							}
						}
						if (ffc != null)
						{
							cond.Add(ffc);
						}
						else
						{
							cond.Add(new Field(new Column() { Name = match.Value, Type = ColType.Text }));
						}
					}
				}
			}

		}

		/// <summary>
		/// Clears the temporary new status and bold marking of items that were sorted first as new;
		/// other statuses are left alone.
		/// </summary>
		internal void ResetItemsAsNew()
		{
			foreach (var item in Items)
			{
				if (item.temporarySortingStatus == Status.New)
				{
					item.temporarySortingStatus = Status.Undefined;
					item.IsBold = item.MarkAsNew = false;
				}
			}
		}

		/// <summary>
		/// Primary keys of newly added records for this table, or null when new records are neither
		/// marked nor sorted first.
		/// </summary>
		private List<object> newAddedRecordsPks { get; set; }

		/// <summary>
		/// Refreshes the new-record keys and re-marks the shown rows; catalog lists are not
		/// re-marked.
		/// </summary>
		internal void UpdateNewAddedRecordsList()
		{
			if (NewRecordsList.MarkNewAddedRecords || NewRecordsList.SortNewAddedRecordsFirst)
			{
				newAddedRecordsPks = NewRecordsList.GetPksOfTable(TableName, IsInterestingNewRecordName);
			}
			else
			{
				newAddedRecordsPks = null;
			}

			if (ListType != ListType.Catalog)
			{
				var list = Items?.ToList();
				markNewAddedRecords(list);
			}
		}

		private void addConditions(List<TableField> cond, Field fatherJoinField, IEnumerable<Field> searchFields)
		{
			// The parameters must be added in the same order as the ? placeholders in the query:
			// column queries, catalog columns, catalog extras, father join, search fields, then
			// the parent key.
			addColumnsConditions(cond, Columns.ToList<Column>());
			if (FillPage != null && FillPage.Columns != null)
				addColumnsConditions(cond, FillPage.Columns.ToList<Column>());
			catalogAddConditions(cond);
			if (fatherJoinField != null)
				cond.Add(fatherJoinField);
			if (searchFields != null && searchFields.Count() > 0)
				cond.AddRange(searchFields);
			if (ParentRecord != null && ParentRecord.Fields != null)
				cond.Add(ParentRecord.PK);
		}

		/// <summary>
		/// Builds the where clause from myConstraints plus the saved filter's items and returns the
		/// parameter fields in placeholder order. Filters are skipped for MultiSelect lists and
		/// when ignoreFilters is set. Items with neither an Expr nor a FromCol found on the
		/// reference are dropped.
		/// </summary>
		private List<Field> getWhere(string zoomName, out string where, bool ignoreFilters = false, bool newRecordsCountUse = false)
		{
			where = string.Empty;
			var fields = new List<Field>();
			List<CommandItem> filters = (myCmdType == CommandType.MultiSelect) || ignoreFilters ? null : getFilterForList()?.Items;
			if ((myConstraints != null && myConstraints.Count() > 0) || filters != null)
			{
				var cons = myConstraints != null ? new List<CommandItem>(myConstraints) : new List<CommandItem>();
				if (filters != null)
				{
					foreach (var f in filters)
					{
						cons.Add(f);
					}
				}
				// A constraint whose FromCol cannot be found on a live reference record stops the
				// build instead of silently dropping the condition.
				CommandItem errorconstr = myReference == null || myReference.IsDisposed ? null : cons.FirstOrDefault(c => !string.IsNullOrEmpty(c?.FromCol) && myReference?.FindField(c.FromCol, true) == null);
				if (errorconstr != null)
				{
					throw new Exception(string.Format("List {0}: Cannot resolve column {1} in list conditions.", Name, errorconstr.FromCol));
				}
				// For a FromCol item the reference field becomes the parameter. For example,
				// FromCol CustKey and ToCol Cust with no matching list column give TableName.Cust
				// = ?, bound to the reference's CustKey.
				var conditions = string.Join(" and ", cons.Where(c => !string.IsNullOrEmpty(c?.Expr) || myReference?.FindField(c?.FromCol, true) != null)
							   .Select(c =>
							   {
								   string op = string.Empty, expr = string.Empty;
								   bool isCondition = false;
								   string condexpr = null;
								   ListColumn col = Columns?.FirstOrDefault(cc => cc.Name.Equals(c?.ToCol));
								   if (!string.IsNullOrEmpty(c?.Expr))
								   {
									   condexpr = c?.Expr;
									   string error = string.Empty;
									   var fieldlist = new List<TableField>();
									   // An Expr is first run through variable replacement. If the
									   // text changed and values were collected, the replaced text
									   // follows the column, and the first collected value is
									   // bound as the parameter.
									   var success = TableField.ReplaceVariables(Xamarin.Forms.DependencyService.Get<ISystemMethods>()?.GetPosition(), ref condexpr, null, LocalVars, fieldlist, Name, "List", TableField.Operations.Undefined, ref error, Record.SystemConstants, App.getParamFromStartCommand);
									   if (success && !condexpr.Equals(c.Expr) && fieldlist.Count > 0)
									   {
										   Field f = new Field(new Column() { Name = c.ToCol + "_condition", Type = fieldlist[0].Type });
										   f.Value = fieldlist[0].FieldValue;
										   condexpr = " " + condexpr;
										   fields.Add(f);
									   }
									   else
									   {
										   // Otherwise the Expr is parsed. A condition becomes op
										   // ? with the operand as the parameter, and a
										   // non-condition is written literally after its
										   // operator. An Expr that does not parse is compared
										   // with = ? as a plain value.
										   if (Record.ParseExpression(c.Expr, out op, out expr, out isCondition))
										   {
											   if (isCondition)
											   {
												   condexpr = addFieldFromExpr(fields, c, col, op, expr);
											   }
											   else
											   {
												   condexpr = " " + op + " " + expr;
											   }
										   }
										   else
										   {
											   condexpr = addFieldFromExpr(fields, c, col, "=", c.Expr);
										   }
									   }
								   }
								   else
								   {
									   var sub = myReference?.FindField(c?.FromCol, true);
									   if (sub != null) fields.Add(sub);
									   else return string.Empty;
								   }
								   // The column side is the zoom column for zoom items,
								   // TableName.ToCol when the column is not in the list or in
								   // count mode, and the column's select name otherwise. A named
								   // item gets an SQL comment in front.
								   return (!string.IsNullOrEmpty(c?.Name) ? "/* " + c.Name + " condition: */ " : string.Empty) +
									   (c?.IsZoom == true ? TableName + "." + zoomName : col == null || newRecordsCountUse ? TableName + "." + c?.ToCol : col.NameInSelect)
									   + (condexpr != null ? condexpr : " = ?");
							   }).Where(exp => !string.IsNullOrEmpty(exp)));
				if (string.IsNullOrEmpty(conditions))
				{
					addEmptyConditionsErrorToLog();
				}
				where = string.IsNullOrEmpty(conditions) ? string.Empty : (" where " + conditions);
			}
			return fields;
		}

		/// <summary>
		/// Adds a condition parameter typed like the list column, or as text when the column is
		/// unknown. For example, op &lt; and expr 10 on an Integer column add the value 10 and
		/// return " &lt; ?".
		/// </summary>
		private string addFieldFromExpr(List<Field> fields, CommandItem c, ListColumn col, string op, string expr)
		{
			Field f = new Field(new Column() { Name = c.ToCol + "_condition", Type = col != null ? col.Type : ColType.Text });
			f.Value = col == null ? expr : Field.ValueFromString(expr, col.Type);
			fields.Add(f);
			return " " + op + " ?";
		}

		/// <summary>
		/// When set, DisposeResources returns at once, and the list keeps its items, columns and
		/// commands.
		/// </summary>
		internal bool DoNotDispose { get; set; }

		internal virtual void Dispose()
		{
			DisposeResources();
		}

		/// <summary>
		/// Disposes every item in OriginalItems and Items and detaches commands from their
		/// reference records. It then drops the references to columns, constraints, indexes and
		/// pages, so the list's fill and sort state is gone.
		/// </summary>
		protected override void DisposeResources()
		{
			if (DoNotDispose)
				return;
			base.DisposeResources();

			if (OriginalItems != null)
			{
				foreach (var item in OriginalItems)
				{
					item.Dispose();
				}
			}
			OriginalItems = null;
			if (Items != null)
			{
				foreach (var item in Items)
				{
					item.Dispose();
				}
			}
			Items = null;
			if (OriginalCommands != null)
			{
				foreach (var cmd in OriginalCommands)
				{
					cmd.ReferenceRecord = null;
				}
			}
			Commands = null;
			OriginalCommands = null;
			_filterCommand = null;
			ParentRecord = null;
			Table = null;
			NextCmd = null;
			_cols = null;
			myReference = null;
			_catalogEditColumnsField = null;
			galleryColIndexes = null;
			lineColIndexes = null;
			myConstraints = null;
			originSort = null;
			sortColIndexes = null;
			FillPage = null;
			MenuFilterContraints = null;
			originalColumns = null;
			originalItemsSortedByPk = null;
		}

		/// <summary>
		/// Logs every remaining constraint when none of them produced a condition.
		/// </summary>
		private void addEmptyConditionsErrorToLog()
		{
			string conditionss = string.Join("\t", myConstraints.Select(c => "Name: " + c.Name + ", FromCol: " + c.FromCol + ", ToCol: " + c.ToCol + ", Expr: " + c.Expr));
			Logger.AddMessageToLog(TableName + ": Wrong condition in list: " + Title + ", conditions: " + conditionss);
		}

		/// <summary>
		/// Adds search conditions to the where text and returns their parameters. The candidate
		/// columns are shown, searchable text columns ordered by Line, Col and OrderInLine; only
		/// the first one is used unless listDbSearchAll is set.
		/// </summary>
		private Field[] getSearchFields(string[] searchConstraints, ref string where)
		{
			var resultfields = new List<Field>();
			if (searchConstraints != null && searchConstraints.Length > 0)
			{
				List<ListColumn> searchCols = null;
				if (listDbSearchAll)
				{
					searchCols = Columns.Where(c => c.ToShow && c.IsForSearch && c.Type == ColType.Text)
						.OrderBy(c => c.Line).ThenBy(c => c.Col).ThenBy(c => c.OrderInLine).ToList();
				}
				else
				{
					searchCols = new List<ListColumn>();
					var searchcol = Columns.Where(c => c.ToShow && c.IsForSearch && c.Type == ColType.Text)
						.OrderBy(c => c.Line).ThenBy(c => c.Col).ThenBy(c => c.OrderInLine).FirstOrDefault();
					if (searchcol != null)
						searchCols.Add(searchcol);
				}
				if (searchCols.Count > 0)
				{
					// By default a term matches anywhere in the value, because it is wrapped in %
					// on both sides.
					string showCondition = " like ('%' || ? || '%') ";
					if (ExactSearch || LikeSearch)
					{
						// Exact or like search turns regex-like input into a SQL like pattern:
						// ".*" becomes "%" and the anchors are removed. For example, "^ab.*c$"
						// becomes "ab%c". This applies only to a single search term.
						if (searchConstraints.Length == 1)
						{
							string showExpr = searchConstraints.FirstOrDefault().Replace(".*", "%").Replace("^", "").Replace("$", "");
							showCondition = " like ? ";
							searchConstraints = new string[] { showExpr };
						}
					}
					if (listDbSearchAll)
					{
						resultfields = dbsearchWhere(searchConstraints, searchCols, ref where, showCondition);
					}
					else
					{
						where += (string.IsNullOrEmpty(where) ? " where " : " and ") + searchCols[0].NameInWhere + showCondition;
						// Several terms are joined with % into one pattern. For example, "a" and
						// "b" give "%a%b%" in the query.
						resultfields.Add(new Field(new Column() { Name = searchCols[0].Name, Type = ColType.Text }) { Value = string.Join("%", searchConstraints) });
					}
				}
			}
			return resultfields.ToArray();
		}

		/// <summary>
		/// Each term becomes a parenthesized OR over all search columns, and the groups are joined
		/// with and. Terms a and b over columns X and Y give (X like ? or Y like ?) and (X like ?
		/// or Y like ?), with the parameters a, a, b, b.
		/// </summary>
		private List<Field> dbsearchWhere(string[] searchConstraints, List<ListColumn> searchCols, ref string where, string searchCondition)
		{
			List<Field> fields = new List<Field>();
			foreach (string item in searchConstraints)
			{
				where += (string.IsNullOrEmpty(where) ? " where (" : " and (");
				var linecol = searchCols.Last();
				foreach (var col in searchCols)
				{
					where += col.NameInWhere + searchCondition;
					if (col != linecol)
						where += "or ";
					fields.Add(new Field(new Column() { Name = col.Name, Type = ColType.Text }) { Value = item });
				}
				where += ")";
			}
			return fields;
		}

		/// <summary>
		/// Finds the first original command link of type DBSearch; the local function's name hides
		/// the ListDBSearch property inside this method.
		/// </summary>
		internal CommandLink GetDbSearchCommand()
		{
			var links = OriginalCommands;
			bool ListDBSearch(CommandLink c)
			{
				return c != null && c.LinkType == CommandLinkType.DBSearch;
			}
			return links?.FirstOrDefault(ListDBSearch);
		}

		public bool HasHideKeyboardIconsCommand { get; private set; }
		internal bool HasHideKeyboardCommand { get; private set; }

		/// <summary>
		/// All three must hold. The constructor clears NextCmd and FillPage when catalog mode
		/// cannot be used, so this is false for lists turned into Simple.
		/// </summary>
		internal bool isCatalog { get { return NextCmd != null && FillPage != null && ListType == ListType.Catalog; } }

		/// <summary>
		/// NextCmd items that have both a FromCol and a ToCol.
		/// </summary>
		internal List<CommandItem> catalogItems
		{
			get
			{
				return NextCmd?.Items?.Where(a => !string.IsNullOrEmpty(a?.FromCol) && !string.IsNullOrEmpty(a?.ToCol))?.ToList();
			}
		}

		/// <summary>
		/// Builds the select text. A catalog left-joins the fill page's table under the alias
		/// FillPage.TableName plus _Catalog_, on NextCmd items that link a list column to a
		/// fill-page column. Count mode counts rows that appear in NewListRecords, and the plain
		/// case selects the list columns from the table.
		/// </summary>
		private string getQuery(ref Field fatherJoinField, string where, string orderBy, bool newRecordsCountUse = false)
		{
			string query;
			if (isCatalog)
			{
				string catalogTname = FillPage.TableName + "_Catalog_";
				// Every fill-page column gets the alias as QueryTableName, and fillList clears it
				// after the rows are read.
				foreach (var col in FillPage.Columns)
				{
					col.QueryTableName = catalogTname;
				}
				string fatherJoin = string.Empty;
				Field fatherPK = null;
				// The whole reference chain is walked, so the outermost ancestor of the father
				// table sets the join key.
				for (Record rec = myReference; rec != null; rec = rec.ParentRecord)
				{
					if (rec.TableName.Equals(FillPage.Table?.FatherName))
						fatherPK = rec.PK;
				}
				// When a father record is in the chain, the join also requires the fill page's
				// father-key column to equal that record's key, bound through fatherJoinField.
				if (fatherPK != null)
				{
					var fkCol = FillPage.Columns.FirstOrDefault(c => c.IsFK);
					if (fkCol != null)
					{
						fatherJoin = " and " + fkCol.Expr + " = ?";
						fatherJoinField = fatherPK;
					}
				}
				// Each join part compares a quoted list column with a quoted fill-page column, so
				// names match exactly as given. Items whose columns are missing on either side are
				// left out.
				var joinConditions = string.Join(" and ", NextCmd.Items
					.Where(ci => Table.Columns.Any(c => c.Name.Equals(ci.FromCol)) && FillPage.Columns.Any(c => c.Name.Equals(ci.ToCol)))
					.Select(ci => "\"" + TableName + "\".\"" + ci.FromCol + "\" = \"" + catalogTname + "\".\"" + ci.ToCol + "\""));
				if (string.IsNullOrEmpty(joinConditions))
				{
					Logger.AddMessageToLog(string.Format("Failed to present {0} Catalog - no conditions:\r\nNextCmd is {1}, it has {2} items.", Name, NextCmd.Name, NextCmd.Items.Count()));
					Logger.AddMessageToLog(string.Format("FillPage is {0}. It has {1} columns.", FillPage.Name, FillPage.Columns.Count()));
					Logger.AddMessageToLog(string.Format("Table is {0}. It has {1} columns.", Table.Name, Table.Columns.Count()));
				}
				var join = " left outer join " + FillPage.TableName + " " + catalogTname + " on ( " + joinConditions + " " + fatherJoin + " )";
				var select = string.Join(",", Columns.Select(c => c.SelectExpr).Concat(FillPage.Columns.Select(c => c.SelectExpr)).ToArray());
				select += catalogSelectQuery();
				query = "select " + select + " from " + TableName + " " + catalogJoinQuery() + " " + join + " " + where + " " + orderBy + ";";
			}
			else if (newRecordsCountUse)
			{
				string pkName = Columns.FirstOrDefault(c => c != null && c.IsPK)?.ColumnName;
				// The table name is placed into the SQL literally instead of as a parameter.
				string join = " inner join NewListRecords on NewListRecords.PrimaryKey = " + TableName + "." + pkName + " and NewListRecords.TableName = '" + TableName + "'";
				query = "select count(*) from " + TableName + join + where + ";";
				// The count query and a copy of the constraints are stored, and fillList returns
				// before running anything in this mode.
				newRecordsCountQuery = query;
				newRecordsCountConditions = new List<CommandItem>(myConstraints);
			}
			else
			{
				query = "select " + string.Join(",", Columns.Select(c => c.SelectExpr).ToArray()) + catalogSelectQuery() + " from " + TableName + catalogJoinQuery() + where + orderBy + ";";
			}
			return query;
		}

		/// <summary>
		/// Concatenates every TriggerText row of this list, each followed by a newline, expands
		/// include lines and passes the text through Page.commentsAndNewLine. It returns null when
		/// the ListTriggers table is missing.
		/// </summary>
		private string getListTrigger(ref string error)
		{
			string triggerText = null;
			if (!BaseTable.TableExists("ListTriggers"))
				return triggerText;
			foreach (var row in Connection.ActiveConnection.ExecuteQuery("select TriggerText from ListTriggers where FatherKey = ?", Name, typeof(string)))
			{
				string text = (string)row[0];
				triggerText = triggerText + text + "\n";
			}
			if (string.IsNullOrEmpty(triggerText))
				return triggerText;
			if (Page.hasInclude(triggerText))
			{
				triggerText = replaceIncludes(triggerText, ref error);
			}
			triggerText = Page.commentsAndNewLine(triggerText);
			return triggerText;
		}

		/// <summary>
		/// Replaces each #include Function.Name line with that function's trigger text. An unknown
		/// function or another prefix removes the line and sets error, so only the last such error
		/// is kept. Replace swaps every identical copy of a line at once.
		/// </summary>
		private string replaceIncludes(string triggerText, ref string error)
		{
			error = null;
			foreach (string line in triggerText.Split('\n'))
			{
				if (line.StartsWith("#include "))
				{
					// A valid include line has the form "#include Function.Name"; lines with any
					// other number of dot parts are left as they are.
					string[] parts = line.Substring(9).Split('.');
					if (parts.Length == 2)
					{
						if (parts[0].Equals("Function"))
						{
							string functionText = Page.getFunctionTrigger(parts[1].Trim());
							if (functionText != null)
							{
								triggerText = triggerText.Replace(line, functionText);
							}
							else
							{
								error = "The trigger of list " + Name + " contains line\n" + line + " .\nBut function " + parts[1] + " does not exist";
								triggerText = triggerText.Replace(line, string.Empty);
							}
						}
						else
						{
							error = "The trigger of list " + Name + "contains an unrecognized include line: " + line;
							triggerText = triggerText.Replace(line, string.Empty);
						}
					}
				}
			}
			return triggerText;
		}

		/// <summary>
		/// Subclasses can add join text here; this base list adds none.
		/// </summary>
		protected virtual string catalogJoinQuery()
		{
			return string.Empty;
		}

		/// <summary>
		/// Extra select text goes after the list and fill-page columns, so the types from
		/// getCatalogAddTypes must follow the same order.
		/// </summary>
		protected virtual string catalogSelectQuery()
		{
			return string.Empty;
		}

		/// <summary>
		/// Parameters added here come after the column-query parameters and before the father join,
		/// as addConditions orders them.
		/// </summary>
		protected virtual void catalogAddConditions(List<TableField> conditions)
		{
		}

		/// <summary>
		/// Null means no extra result columns.
		/// </summary>
		protected virtual IEnumerable<ColType> getCatalogAddTypes()
		{
			return null;
		}

		public bool AutoAddShareFile { get; set; }

		/// <summary>
		/// Opens the attachment list for a record. It looks for a list whose base table is a child
		/// of the record's table and has exactly two URL or file-description columns, one only a
		/// URL and the other only a file description. When there is none, the search climbs to the
		/// parent records.
		/// </summary>
		public static RecordList createAttachmentList(Record parent)
		{
			if (parent == null)
				return null;
			var links = Connection.IsActiveAndValid ? Connection.ActiveConnection?.ExecuteQuery(@"select Lists.ListName from ""Table"" T inner join Lists on (Lists.BaseTableName = T.Name) 
                    inner join TableColumn TC on ((TC.IsUrl = 1 or TC.IsFileDesc = 1) and TC.TableName = T.Name) where T.FatherName = ? 
                    group by Lists.ListName having count(distinct TC.Name) = 2 and count(distinct TC.IsUrl) = 2 and count(distinct TC.IsFileDesc) = 2", parent.TableName, typeof(string))?.Select(r => (string)r[0])?.ToList() : null;
			if (links == null || links.Count == 0)
			{
				// If this record has no attachment list, the search moves on to its parent
				// records.
				return parent?.ParentRecord != null ? createAttachmentList(parent.ParentRecord) : null;
			}

            string listToShow = null;
            // The list already shown in the current view is preferred, then a list that some
            // command of the record's page or list targets, then the first one found.
            if (App.INSTANCE?.CurrentViewModel is RecordListViewModel currentViewModel)
            {
                var curList = currentViewModel.RecList?.Name;
                listToShow = links.FirstOrDefault(l => l?.Equals(curList) == true);
            }
            var cmds = (parent as PageRecord)?.Page?.Commands ?? (parent as ListRecord)?.Parent?.Commands;
			if (cmds != null && listToShow == null)
			{
				listToShow = links.FirstOrDefault(al => cmds.Any(c => c?.TargetEntityName?.Equals(al) == true));
			}
			if (listToShow == null)
				listToShow = links[0];
			return new RecordList(listToShow, null, parent);
		}

		/// <summary>
		/// Catalog and chooser lists get their own view models; every other type uses
		/// RecordListViewModel.
		/// </summary>
		public override Type GetViewModelType()
		{
			if (ListType == ListType.Catalog)
				return typeof(CatalogListViewModel);
			if (ListType == ListType.Chooser)
				return typeof(ChooseListViewModel);
			return typeof(RecordListViewModel);
		}

		/// <summary>
		/// Resorts a copy of the current Items. With forceSort false an existing OriginalItems is
		/// kept, and the rows are derived from it.
		/// </summary>
		public virtual void Sort(bool forceSort)
		{
			Sort(Items?.ToList(), forceSort);
		}

		protected void Sort(List<ListRecord> list, bool forceSort = false)
		{
			if (list == null)
				return;

			// OriginalItems is set only on the first load or a forced sort. Later loads are
			// narrowed down to those same record objects, so per-item state carries over.
			if (OriginalItems == null || forceSort)
			{
				Items = getSortedItems(list);
				if (OriginalItems == null)
				{
					OriginalItems = Items;
				}
				if (IsFilterAvaliable)
				{
					// This sorts the same list object that Items was copied from, so the copy
					// keeps its order, while originalItemsSortedByPk keeps the PK order for
					// merging.
					list.Sort((r1, r2) => sortByPK(r1, r2));
					originalItemsSortedByPk = list;
				}
			}
			else
			{
				// With no filter name, no new filter, no saved filter and no user sort,
				// OriginalItems is shown as it is. Otherwise the loaded rows are sorted by key and
				// mapped onto OriginalItems.
				if (string.IsNullOrEmpty(currentFilterName)
					&& !NewFilterEnabled
					&& !filterIsEnabled
					&& (currentSortColumns == null || currentSortColumns.Count == 0))
				{
					Items = OriginalItems;
				}
				else
				{
					list.Sort((r1, r2) => sortByPK(r1, r2));
					Items = takeListFromOriginal(list);
				}
			}
		}

		/// <summary>
		/// Returns the records of OriginalItems whose keys appear in list, in OriginalItems order,
		/// resorted when a user sort exists. For example, original keys a, b and c with a filtered
		/// list of b and c give the original b and c objects.
		/// </summary>
		private List<ListRecord> takeListFromOriginal(List<ListRecord> list)
		{
			if (list == null)
			{
				Logger.AddMessageToLog("takeListFromOriginal:" + (list == null ? " list parameter is null" : string.Empty) + (originalItemsSortedByPk == null ? " originalItemsSortedByPk is null" : string.Empty));
				return OriginalItems;
			}
			if (originalItemsSortedByPk != null)
			{
				var i = 0;
				var j = 0;
				var result = new List<ListRecord>();
				// This is a merge walk over two PK-ordered lists and works only if both are sorted
				// with the same ordinal comparison.
				while (i < originalItemsSortedByPk.Count && j < list.Count)
				{
					var oit = originalItemsSortedByPk[i];
					var olf = oit.Fields[pkIndex];
					var flf = list[j].Fields[pkIndex];
					if (olf.IsEqual(flf))
					{
						result.Add(oit);
						j++;
					}
					i++;
				}
				var set = new HashSet<string>();
				foreach (var item in result)
				{
					// The key set assumes string keys; non-string keys all map to null and end up
					// matching one another.
					set.Add(item.Fields[pkIndex].FieldValue as string);
				}
				result.Clear();
				foreach (var item in OriginalItems)
				{
					if (set.Contains(item.Fields[pkIndex].FieldValue as string))
						result.Add(item);
				}
				list = result;
			}
			if (currentSortColumns != null && currentSortColumns.Count > 0)
			{
				list = getSortedItems(list);
			}
			return new List<ListRecord>(list);
		}

		/// <summary>
		/// Orders records by primary key using ordinal string comparison, with null records first;
		/// it gives the key order that takeListFromOriginal's merge walk relies on.
		/// </summary>
		private int sortByPK(ListRecord r1, ListRecord r2)
		{
			if (r1 == null)
			{
				if (r2 != null)
					return -1;
				return 0;
			}
			if (r2 == null)
				return 1;
			var lf1 = r1.Fields[pkIndex];
			var lf2 = r2.Fields[pkIndex];
			return string.CompareOrdinal(lf1.FieldValue as string, lf2.FieldValue as string);
		}

		private List<ListRecord> originalItemsSortedByPk { get; set; }

		/// <summary>
		/// Sorts list in place: it optionally assigns updated-record status, refreshes the
		/// new-record marks, orders by CompareForSort and returns a copy.
		/// </summary>
		protected List<ListRecord> getSortedItems(List<ListRecord> list)
		{
			if (list == null)
				return null;
			if (RecordListViewModel.UpdatedRecordsFirst)
			{
				Connection.ActiveConnection.AssignStatus(list);
			}
			markNewAddedRecords(list);
			list.Sort((r1, r2) => CompareForSort(r1, r2));
			return new List<ListRecord>(list);
		}

		public bool NewFilterEnabled { get; internal set; }

		public bool HasUnreadNewRecords
		{
			get
			{
				return newAddedRecordsPks != null && newAddedRecordsPks.Count > 0;
			}
		}

		/// <summary>
		/// Sets each item's new status. Catalog lists are skipped, and every item is marked not new
		/// when this list's new-record name is not displayed or there are no keys.
		/// </summary>
		private void markNewAddedRecords(List<ListRecord> list)
		{
			if (ListType == ListType.Catalog)
				return;
			bool isNewRecordsTable = NewRecordsList.DisplayNewForTable(IsInterestingNewRecordName);
			if (list == null)
				return;
			foreach (var item in list)
			{
				// This uses Contains on boxed objects, so a key stored as long will not match the
				// same number held as int.
				item.UpdateNewStatus(isNewRecordsTable && newAddedRecordsPks != null && newAddedRecordsPks.Count > 0 && newAddedRecordsPks.Contains(item.PK?.Value));
			}
		}

		/// <summary>
		/// Drops one key from the new-record keys and clears the new marks of the matching shown
		/// row.
		/// </summary>
		public void RemoveRecFromNewAdded(object pk)
		{
			if (pk == null || newAddedRecordsPks == null)
			{
				return;
			}
			if (newAddedRecordsPks.Contains(pk))
			{
				newAddedRecordsPks.Remove(pk);
				updateListRecordIsNewAdded(pk, added: false);
			}
		}

		/// <summary>
		/// Updates the shown row with the given key. When new rows sort first, added sets
		/// Status.New and removal turns New back into Undefined. When new rows are marked, IsBold
		/// and MarkAsNew follow added.
		/// </summary>
		private void updateListRecordIsNewAdded(object pk, bool added)
		{
			if (pk == null || ((!NewRecordsList.MarkNewAddedRecords && !NewRecordsList.SortNewAddedRecordsFirst) || !NewRecordsList.DisplayNewForTable(IsInterestingNewRecordName)))
				return;
			var itm = Items?.FirstOrDefault(r => pk.Equals(r?.PK?.Value));
			if (itm != null)
			{
				if (NewRecordsList.SortNewAddedRecordsFirst)
				{
					itm.temporarySortingStatus = added ? Status.New : (itm.temporarySortingStatus == Status.New ? Status.Undefined : itm.temporarySortingStatus);
				}
				if (NewRecordsList.MarkNewAddedRecords)
				{
					itm.IsBold = itm.MarkAsNew = added;
				}
			}
		}
		public int CompareForSort(ListRecord r1, ListRecord r2)
		{
			if (sortColIndexes == null)
				return 0;
			if (r1 == null)
			{
				if (r2 != null)
					return -1;
				return 0;
			}
			if (r2 == null)
				return 1;
			Status s1 = r1.temporarySortingStatus;
			Status s2 = r2.temporarySortingStatus;
			if (s1 != s2)
			{
				// Status decides first, so a higher Status value sorts earlier. Next, the larger
				// SortOrder comes first. Only after both is the per-column order applied.
				return (int)s2 - (int)s1;
			}
			if (r1.SortOrder != r2.SortOrder)
			{
				return r2.SortOrder - r1.SortOrder;
			}
			foreach (var tuple in sortColIndexes)
			{
				if (tuple != null)
				{
					bool desc = tuple.Item2;
					int index = tuple.Item1;
					ColType type = tuple.Item3;
					if (r1.Fields != null && r2.Fields != null && r1.Fields.Count > index && r2.Fields.Count > index)
					{
						Field f1 = r1.Fields?[index];
						Field f2 = r2.Fields?[index];
						if (f1 != null && f2 != null)
						{
							// A missing value compares as its type's default value.
							object val1 = f1.FieldValue ?? type.defaultValue();
							object val2 = f2.FieldValue ?? type.defaultValue();
							int result = SortByType(type, val1, val2);
							if (desc)
								result = -result;
							if (result != 0)
								return result;
						}
					}
				}
			}
			return 0;
		}

		/// <summary>
		/// Compares two values by column type. Dates need DateTime values and real or currency
		/// columns need double or float, or the casts throw. Text and every other type compare as
		/// ordinal strings.
		/// </summary>
		internal static int SortByType(ColType type, object val1, object val2)
		{
			switch (type)
			{
				case ColType.Integer:
					// The subtraction can overflow for integers far apart, which would flip the
					// sign of the comparison. Mixed int and long values are converted to long.
					return val1 is int && val2 is int ? (int)val1 - (int)val2 : (int)(Convert.ToInt64(val1) - Convert.ToInt64(val2));
				case ColType.Date:
				case ColType.Time:
				case ColType.TimeStamp:
					return DateTime.Compare((DateTime)val1, (DateTime)val2);
				case ColType.Boolean:
					return ((bool)val1 ? 1 : 0) - ((bool)val2 ? 1 : 0);
				case ColType.Real:
				case ColType.Currency:
					{
						var dv1 = val1 is double ? (double)val1 : (float)val1;
						var dv2 = val2 is double ? (double)val2 : (float)val2;
						var sub = dv1 - dv2;
						// Using the sign of the difference, not a cast to int, keeps fractional
						// differences such as 0.4 from collapsing to 0.
						return sub > 0 ? 1 : sub < 0 ? -1 : 0;
					}
				default:
					return string.CompareOrdinal((string)val1, (string)val2);
			}
		}

		/// <summary>
		/// Checks that there is something to show and reports an empty PartPrices table. For
		/// detailed-summary commands it shows a route summary; otherwise it presents through the
		/// base entity.
		/// </summary>
		public override async Task<object> Present()
		{
			if (!await hasData())
			{
				ReturnValue = null;
				return null;
			}

			if (Items == null || Items.Count == 0)
			{
				if (checkPartPricesIsEmpty())
				{
					return null;
				}
			}

			if (myCmdType == CommandType.ListDetailedSummary)
			{
				if (Items == null || Items.Count == 0)
				{
					await App.INSTANCE.ShowErrorAndWait(Translate.getTranslation("no_items_to_display"));
					return null;
				}
				// NoDetails and NoNavigate are matched on ToCol with exact case;
				// checkConstraintsAndDeleteThem does not remove them.
				bool noDetails = myConstraints?.Any(t => t.ToCol.Equals("NoDetails")) == true;
				bool noNavigate = myConstraints?.Any(t => t.ToCol.Equals("NoNavigate")) == true;
				return await RecordListViewModel.ShowRouteByTime(title: SubstitutedTitle, itemsList: Items, ignoreDetails: noDetails, ignoreNavigation: noNavigate);
			}

			return await base.Present();
		}

		/// <summary>
		/// On top of the column checks in isValid, a chooser with no items fails with its own
		/// message.
		/// </summary>
		private async Task<bool> hasData()
		{
			var result = await isValid();
			if (ListType == ListType.Chooser)
			{
				if (Items == null || Items.Count == 0)
				{
					await App.INSTANCE.ShowErrorAndWait(Translate.getTranslation("no_values_to_choose_label"), false);
					result = false;
				}
			}
			return result;
		}

		private async Task<bool> isValid()
		{
			var result = true;
			if (Columns == null)
			{
				await App.INSTANCE.ShowErrorAndWait(Translate.getTranslation("no_items_msg"), false);
				result = false;
			}
			else if (!Columns.Any(c => c.ToShow))
			{
				await App.INSTANCE.ShowErrorAndWait(string.Format(Translate.getTranslation("no_visible_items_in_list"), Title), false);
				result = false;
			}
			return result;
		}

		/// <summary>
		/// For the PartPrices table, an empty table shows a message naming the ActGetPartPrices
		/// command's title and returns true, so Present stops. When that title is empty, nothing is
		/// shown and false is returned.
		/// </summary>
		protected bool checkPartPricesIsEmpty()
		{
			if (isPartPrices)
			{
				var rows = Connection.ActiveConnection.ExecuteQuery("select * from PartPrices limit 1");
				string command = new Command("ActGetPartPrices", false, null)?.Title;
				if (rows == null || rows.Count() == 0)
				{
					if (!string.IsNullOrEmpty(command))
					{
						App.INSTANCE.ShowError(string.Format(Translate.getTranslation("empty_table_run_xxx_command"), command));
						return true;
					}
				}
			}

			return false;
		}

		protected bool isPartPrices { get { return "PartPrices".Equals(TableName); } }

		public bool DeleteIsVisible { get; set; }
		public bool IsGalleryMode { get; set; }
		/// <summary>
		/// A category entity is a Parts table or a table with a PartKey column that also has a
		/// category command and a Categories table.
		/// </summary>
		public bool IsCategoryEntity
		{
			get
			{
				return ((partsTableName.Equals(TableName) || BaseTable.TableHasColumnName(TableName, "PartKey")) && HasCategoriesCommand && BaseTable.TableExists("Categories"));
			}
		}

		public string CategoryName { get; protected set; }

		public string CategoryNo { get; protected set; }

		protected bool HasCategoriesCommand
		{
			get
			{
				return Commands?.Any(c => c.IsCategory) == true;
			}
		}

		public List<string> CategoriesPathList { get; protected set; } = new List<string>();

		public virtual Xamarin.Forms.Command CategoryTapCommand
		{
			get
			{
				return null;
			}
		}

		protected static string replaceIfEmpty(string categoryName)
		{
			if (string.IsNullOrEmpty(categoryName))
			{
				return Translate.getTranslation("all_categories");
			}
			return categoryName;
		}

		/// <summary>
		/// The previous path is copied, so the caller's list is not changed.
		/// </summary>
		protected void addCategoriesPath(List<string> prevList, string categoryName)
		{
			CategoriesPathList = prevList != null ? new List<string>(prevList) : new List<string>();
			CategoriesPathList.Add(categoryName);
		}

		/// <summary>
		/// True when any original command is a Filter; Sort then keeps a key-ordered copy for
		/// mapping filtered loads.
		/// </summary>
		public bool IsFilterAvaliable
		{
			get
			{
				return OriginalCommands?.Any(c => c.CmdType == CommandType.Filter) == true;
			}
		}

		/// <summary>
		/// User filters come from calendar-flagged columns that are not date types;
		/// PartsCategoriesRecordList never offers them.
		/// </summary>
		public bool UserFilterAvaliable
		{
			get
			{
				return Columns.Any(c => FilterColumn(c)) && !(this is PartsCategoriesRecordList);
			}
		}

		public List<string> UserFilterNames { get; set; }

		/// <summary>
		/// The filter names are the titles of those columns in Line, Col and OrderInLine order.
		/// </summary>
		private void initListFilter()
		{
			if (!UserFilterAvaliable)
				return;
			UserFilterNames = Columns?.Where(c => FilterColumn(c))?.OrderBy(c => c.Line).ThenBy(c => c.Col).ThenBy(c => c.OrderInLine).Select(c => c.Title).ToList();
		}

		public bool IsMenuFilterAvaliable
		{
			get
			{
				return OriginalCommands?.Any(c => c.CmdType == CommandType.MenuFilter && c.Items?.Count > 0) == true;
			}
		}

		private void initMenuFilterConstraints()
		{
			if (IsMenuFilterAvaliable)
				MenuFilterContraints = new List<CommandItem>(OriginalCommands?.FirstOrDefault(c => c.CmdType == CommandType.MenuFilter)?.Items?.Where(c => !string.IsNullOrEmpty(c.ToCol) && (!string.IsNullOrEmpty(c.Expr) || !string.IsNullOrEmpty(c.FromCol)))?.OrderBy(c => c.Expr)?.ThenBy(c => c.FromCol));
		}


		/// <summary>
		/// Calendar-flagged columns are split by type: dates and timestamps are calendar columns,
		/// and every other type is a filter column.
		/// </summary>
		internal static bool FilterColumn(ListColumn col)
		{
			return col != null && col.IsCalendar && col.Type != ColType.Date && col.Type != ColType.TimeStamp;
		}

		internal static bool CalendarColumn(ListColumn col)
		{
			return col != null && col.IsCalendar && (col.Type == ColType.Date || col.Type == ColType.TimeStamp);
		}

		/// <summary>
		/// Created on first read, with its icon showing the filter state at that moment;
		/// executeFilterCommand updates the icon later.
		/// </summary>
		public ICommandMenuItem FilterCommand { get { return _filterCommand ?? (_filterCommand = createFilterCommand()); } }

		private ICommandMenuItem _filterCommand = null;

		private const string listFilterValue = "ListFilterValue";

		private string currentFilterName;

		private ICommandMenuItem createFilterCommand()
		{
			// The async lambda is passed as a System.Action, so the command does not wait for
			// runFilters to finish.
			System.Action filterAction = async () =>
			{
				await runFilters();
			};
			return new CommandLink
			{
				Name = "Filter",
				MenuItemIcon = filterIsEnabled ? "list_filter_active" : "list_filter",
				MenuItemCommand = new Xamarin.Forms.Command(filterAction),
				MenuItemCommandParameter = null,
				CmdType = CommandType.ListFilter,
				IsPrimary = true,
				LinkOrder = 5,
				MenuItemTitle = "filters_popup_title".translateDictKey()
			};
		}

		/// <summary>
		/// With one filter the button toggles it on and off. With several, a popup lists them with
		/// the active one in bold, plus a no-filter entry when a filter is on.
		/// </summary>
		private async Task runFilters()
		{
			var list = (OriginalCommands?.Where(c => c.CmdType == CommandType.Filter))?.ToList();
			if (list == null)
			{
				return;
			}

			if (list.Count == 1)
			{
				executeFilterCommand(filterIsEnabled ? string.Empty : list.FirstOrDefault().Name);
				return;
			}

			List<CommandLink> actions = new List<CommandLink>();
			var filter = getFilterForList();
			foreach (var f in list)
			{
				var item = Models.Extensions.Clone(f);
				item.MenuItemCommand = runAndSaveFilter(f.Name);
				item.CmdType = CommandType.MenuCommand;
				item.IsBold = item.Name?.Equals(filter?.Name) == true;
				actions.Add(item);
			}

			if (filterIsEnabled)
				actions.Add(new CommandLink
				{
					Name = "Empty",
					MenuItemTitle = "no_filter".translateDictKey(),
					MenuItemCommand = runAndSaveFilter(string.Empty),
					MenuItemIcon = "list_filter",
					CmdType = CommandType.MenuCommand
				});

			await new PopupMenuModel(actions, "filters_popup_title".translateDictKey()).Present();
		}

		private System.Windows.Input.ICommand runAndSaveFilter(string name)
		{
			return new Xamarin.Forms.Command(() => executeFilterCommand(name));
		}

		/// <summary>
		/// Saves the name, where an empty name clears the filter, updates the icon, reloads the
		/// rows and sends SendFilterEventName. A DB-search list reruns its last search instead of
		/// rebuilding.
		/// </summary>
		private void executeFilterCommand(string name)
		{
			saveFilterName(name);
			var item = OriginalCommands?.FirstOrDefault(c => name?.Equals(c?.Name) == true);
			FilterCommand.MenuItemIcon = item != null ? "list_filter_active" : "list_filter";
			if (ListDBSearch)
			{
				(App.INSTANCE.CurrentViewModel as RecordListViewModel)?.RunDbSearchWithLastSearchText();
			}
			else
			{
				// RebuildAll keeps OriginalItems and applies filters, so Sort maps the filtered
				// rows onto the full set.
				RebuildAll();
			}
			MessagingCenter.Send<Entity>(this, "SendFilterEventName");
		}

		/// <summary>
		/// The key holds only the connection name, not the list name, so all lists on a connection
		/// share one saved filter name, and each list resolves it against its own commands.
		/// </summary>
		private string ListFilterValueName
		{
			get
			{
				return listFilterValue + Connection.ActiveConnection?.Name;
			}
		}

		private void saveFilterName(string name)
		{
			if (DisplaySettings.SaveFilterState)
			{
				Preference.UpdateValue(ListFilterValueName, name);
			}
			currentFilterName = name;
		}

		internal CommandLink getFilterForList()
		{
			// A name with no matching command in this list returns null, which getWhere treats as
			// no filter.
			var name = DisplaySettings.SaveFilterState ? Preference.GetValue(ListFilterValueName) : currentFilterName;
			return OriginalCommands?.FirstOrDefault(c => name?.Equals(c?.Name) == true);
		}

		/// <summary>
		/// &amp;&amp; binds tighter than ||: a filter is on when a saved name exists while filter
		/// state is saved, or when a current name is set.
		/// </summary>
		internal bool filterIsEnabled
		{
			get
			{
				return DisplaySettings.SaveFilterState && !string.IsNullOrEmpty(Preference.GetValue(ListFilterValueName)) || !string.IsNullOrEmpty(currentFilterName);
			}
		}
		/// <summary>
		/// Worked out from the original commands on first read and cached afterwards.
		/// </summary>
		private bool? _hasItemMenu;
		public bool HasItemMenu
		{
			get
			{
				if (_hasItemMenu.HasValue && _hasItemMenu.HasValue)
					return _hasItemMenu.Value;
				var itemMenu = OriginalCommands?.Where(c => c.LinkType == CommandLinkType.ItemMenu);
				_hasItemMenu = itemMenu != null && itemMenu.Count() > 0;
				return _hasItemMenu.Value;
			}
		}

		/// <summary>
		/// Set only when getQuery runs in count mode.
		/// </summary>
		internal string newRecordsCountQuery { get; private set; }
		internal List<CommandItem> newRecordsCountConditions { get; private set; }

		internal bool DesignModeOnly { get; set; }

		public bool IgnoreFilterCount { get; internal set; }
		public bool ExactSearch { get; internal set; }
		public bool LikeSearch { get; internal set; }
		public int LikeSearchType { get; internal set; }
		public bool LinesCountVisible { get; internal set; } = true;
		public bool IncludeCountLines { get; internal set; } = true;

		/// <summary>
		/// Only integer, real, currency and boolean columns flagged Summarize are returned.
		/// </summary>
		internal IEnumerable<ListColumn> SummarizeColumns()
		{
			return Columns?.Where(c => c != null && c.Summarize && (c.Type == ColType.Integer || c.Type == ColType.Real || c.Type == ColType.Boolean || c.Type == ColType.Currency));
		}

		internal IEnumerable<PageColumn> CatalogSummarizeColumns()
		{
			return CatalogEditColumns?.Where(c => c?.Summarize == true);
		}

		/// <summary>
		/// Setting the list also records each column's FillPage index in catalogEditIndexes, -1 for
		/// a column not on the page. With no FillPage, the index list stays empty.
		/// </summary>
		internal List<PageColumn> CatalogEditColumns
		{
			get
			{
				return _catalogEditColumnsField;
			}
			set
			{
				_catalogEditColumnsField = value;
				catalogEditIndexes = new List<int>();
				if (FillPage != null && FillPage.Columns != null)
				{
					foreach (var col in _catalogEditColumnsField)
					{
						var index = FillPage.Columns.IndexOf(col);
						catalogEditIndexes.Add(index);
					}
				}
			}
		}

		private List<PageColumn> _catalogEditColumnsField = null;

		internal List<int> catalogEditIndexes { get; set; }

		/// <summary>
		/// Checks a record in memory against myConstraints. The ToCol field must exist, and a
		/// FromCol value must match the reference's value as a string. A parsed Expr is evaluated
		/// by a select on the active connection, while an Expr that does not parse is ignored.
		/// </summary>
		public bool ShouldShow(ListRecord rec)
		{
			if (myConstraints == null || myConstraints.Count() == 0)
			{
				return true;
			}
			foreach (var item in myConstraints)
			{
				Field fthis = rec.FindField(item.ToCol, true);
				if (fthis == null)
					return false;
				if (!string.IsNullOrEmpty(item.FromCol))
				{
					Field ffather = myReference?.FindField(item.FromCol, true);
					if (ffather != null && !ffather.ToString().Equals(fthis.ToString()))
						return false;
				}
				if (!string.IsNullOrEmpty(item.Expr))
				{
					string op, expr;
					bool cond;
					if (Record.ParseExpression(item.Expr, out op, out expr, out cond))
					{
						if (cond)
						{
							var fsql = new Field(new Column() { Name = fthis.ColumnName + "_condition", Type = fthis.Type });
							fsql.Value = Field.ValueFromString(expr, fthis.Type);
							// A condition binds the record value and the operand, parsed to the
							// field's type, as select ? op ?; a non-condition writes its
							// expression literally after the operator.
							var condsql = "select ? " + op + " ?";
							var okres = Connection.ActiveConnection.ExecuteQuery(condsql, new Field[] { fthis, fsql }, new ColType[] { ColType.Boolean }).Select(r => (bool)r[0]).FirstOrDefault();
							if (!okres)
								return false;
						}
						else
						{
							var condsql = "select ? " + op + " " + expr;
							var okres = Connection.ActiveConnection.ExecuteQuery(condsql, new Field[] { fthis }, new ColType[] { ColType.Boolean }).Select(r => (bool)r[0]).FirstOrDefault();
							if (!okres)
								return false;
						}
					}
				}
			}
			return true;
		}
	}

}
