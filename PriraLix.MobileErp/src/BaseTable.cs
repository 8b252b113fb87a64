/*
 * Reads schema and screen metadata from the active database connection and caches it in static
 * collections. The cached data covers table columns, the parent/child table tree, page-to-table
 * mappings, zoomable lookup commands, phone and device-command columns, command items and
 * start-command parameters. Each cache is filled on first access by a SQL query. Many queries are
 * built differently depending on whether optional tables or columns exist, and that check itself
 * goes through GetTable and TableExists. resetSchema, which the static constructor also runs,
 * empties every cache so the next access queries again; BaseTable instances stand for single
 * tables, load their columns when constructed, and are memoized by GetTable.
 */
using PriraLix.MobileErp.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace PriraLix.MobileErp
{
    /// <summary>
    /// One instance per table name, kept in the schema cache; the static members hold the caches
    /// that all instances share.
    /// </summary>
    public class BaseTable
    {
        /// <summary>
        /// Memo of table instances keyed by name, filled only by GetTable; a null name is stored
        /// under the empty-string key.
        /// </summary>
        private static Dictionary<string, BaseTable> schema = null;
        /// <summary>
        /// Maps table name to FatherName from the "Table" table; initIfEmpty loads it only while it
        /// has no keys.
        /// </summary>
        private static Dictionary<string, string> tableTree = null;
        /// <summary>
        /// Maps table name to its IsCreatedSeparately flag; it is loaded together with tableTree
        /// and can be set to true by SetCreatedSeparately.
        /// </summary>
        private static Dictionary<string, bool> separatelyCreatedTables = null;

        /// <summary>
        /// Keyed by BaseTableName with value (PageName, IsText). GetPageName writes rows ordered by
        /// pageorder descending, and later rows overwrite earlier ones, so a page whose name is a
        /// prefix of the table name (pageorder 1) replaces one that is not (pageorder 2). Example:
        /// for table "OrdersLines", page "Other" is written first and "Orders" last, so "Orders" is
        /// kept.
        /// </summary>
        private static Dictionary<string, Tuple<string, bool>> pages = null;
        /// <summary>
        /// Maps IdInUrl to PageName, only for pages with a non-empty url id.
        /// </summary>
        private static Dictionary<string, string> pageUrlIds = null;

        /// <summary>
        /// Maps PageName to its pageInfo; unlike pages it is keyed by page name, not table name.
        /// </summary>
        private static Dictionary<string, pageInfo> pageData = null;

        /// <summary>
        /// Maps a list command name to (son command name, list has a return-value item). Rows are
        /// ordered IsTap desc and CmdOrder desc, and the last write wins, so a row with IsTap 1 and
        /// the lowest CmdOrder is kept when one exists.
        /// </summary>
        private static Dictionary<string, Tuple<string, bool>> zoomableLookups = null;
        /// <summary>
        /// Keyed by the list command name (fromCom.CommandName); it only holds commands that are
        /// already in zoomableLookups.
        /// </summary>
        private static Dictionary<string, zoomColInfo> zoomableColumns = null;
        /// <summary>
        /// Null until PhoneNumColumns is first read; after loading it is a list, possibly empty, so
        /// it is not rebuilt.
        /// </summary>
        private static List<PhoneNumPageCol> phoneCols = null;

        /// <summary>
        /// Maps base table name to its dial and navigate column names.
        /// </summary>
        private static Dictionary<string, DeviceCmdCol> deviceCmdCols = null;

        /// <summary>
        /// Distinct table names taken from phoneCols; it is rebuilt together with phoneCols.
        /// </summary>
        private static HashSet<string> phoneColTables = null;        
        /// <summary>
        /// Maps CommandName to its items, kept in query order.
        /// </summary>
        private static Dictionary<string, List<CommandItem>> commandItems = null;

        /// <summary>
        /// Maps list name to base table name; null means either not loaded yet or loaded with no
        /// rows.
        /// </summary>
        private static Dictionary<string, string> listTables = null;

        /// <summary>
        /// Null when the database has no TableColumn table; otherwise holds the rows for this table
        /// sorted by column name.
        /// </summary>
        public List<Column> Columns { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// Taken from tableTree; empty string for root tables and unknown names.
        /// </summary>
        public string FatherName { get; set; }


        /// <summary>
        /// SyncCommand and SyncTableName are set by GetPageName when a page on this table has a
        /// sync entity command.
        /// </summary>
        public string SyncCommand { get; set; }
        public string SyncTableName { get; set; }

        /// <summary>
        /// Null means not looked up yet. After getDateFormat runs it holds the format or an empty
        /// string, and the empty string stops the lookup from repeating.
        /// </summary>
        private static string dateFormat = null;
        internal static string DateFormat
        {
            get
            {
                if (dateFormat == null)
                    getDateFormat();

                return dateFormat;
            }
            set
            {
                dateFormat = value;
            }
        }

        /// <summary>
        /// Per-page record built by GetPageName. Only RefreshQuery can change after construction:
        /// it starts null and is set through SetPageRefreshQuery.
        /// </summary>
        private class pageInfo
        {
            public string TableName { get; } = string.Empty;
            public bool HasConditions { get; }

            public string RefreshQuery { get; set; } = string.Empty;
            public string UrlId { get; } = string.Empty;

            public bool HasPageTrigger { get; }

            public bool HasPageAction { get; }

            public pageInfo(string tableName, bool hasConditions, string refreshQuery, string urlId, bool hasPageTrigger, bool hasPageAction)
            {
                this.TableName = tableName;
                this.HasConditions = hasConditions;
                this.RefreshQuery = refreshQuery;
                this.UrlId = urlId;
                HasPageTrigger = hasPageTrigger;
                HasPageAction = hasPageAction;
            }
        }

        /// <summary>
        /// One row of the zoomable-column query in IsZoomable, read back by getFetchCommandData.
        /// </summary>
        private class zoomColInfo
        {
            public string searchTable { get; }
            public string nextCmd { get; }
            public string inputCmd { get; }
            public string inputPageName { get; }
            public string fetchCommandName { get; }
            public string zoomColName { get; }

            public zoomColInfo(string searchTable, string nextCmd, string inputCmd, string inputPage, string fetchCommand, string zoomCol)
            {
                this.searchTable = searchTable;
                this.nextCmd = nextCmd;
                this.inputCmd = inputCmd;
                this.inputPageName = inputPage;
                this.fetchCommandName = fetchCommand;
                this.zoomColName = zoomCol;
            }
        }

        /// <summary>
        /// Built on first read by createPhoneCols.
        /// </summary>
        internal static List<PhoneNumPageCol> PhoneNumColumns
        {
            get
            {
                if (phoneCols == null)
                    createPhoneCols();
                return phoneCols;
            }
        }
        /// <summary>
        /// Built on first read by createDeviceCmdCols; resetSchema sets it back to null to force a
        /// reload.
        /// </summary>
        internal static Dictionary<string, DeviceCmdCol> DeviceCmdCols
        {
            get
            {
                if (deviceCmdCols == null)
                    createDeviceCmdCols();
                return deviceCmdCols;
            }
        }
        /// <summary>
        /// Built on first read and rebuilt after resetCommandItems or resetSchema set it to null.
        /// </summary>
        internal static Dictionary<string, List<CommandItem>> CommandItemsDict
        {
            get
            {
                if (commandItems == null)
                    createCommandItemsDict();
                return commandItems;
            }
        }

        /// <summary>
        /// Builds an eight-column select in which each optional CommandItems column is replaced by
        /// a literal 0 when the table lacks it. The row shape and the reader below therefore stay
        /// the same on schemas without Summarize, SameCatalogLine, CommandItemOrder or
        /// HideInTableMode. Items are grouped by CommandName; within a command they keep the order
        /// CommandItemOrder, then ToCol.
        /// </summary>
        private static void createCommandItemsDict()
        {
            if (commandItems == null)
                commandItems = new Dictionary<string, List<CommandItem>>();
            else
                commandItems.Clear();

            // Going through GetTable loads the CommandItems columns from TableColumn, which is how
            // the optional columns are detected.
            BaseTable tableCommandItems = BaseTable.GetTable("CommandItems");
            bool hasSummarizeC = tableCommandItems?.Columns?.Any(c => "Summarize".Equals(c.Name)) ?? false,
                hasSameCatalogLine = tableCommandItems?.Columns?.Any(c => "SameCatalogLine".Equals(c.Name)) ?? false,
                hasOrder = tableCommandItems?.Columns?.Any(c => "CommandItemOrder".Equals(c.Name)) ?? false,
                hasHideInTableColumn = tableCommandItems?.Columns?.Any(c => "HideInTableMode".Equals(c.Name)) ?? false;
            var query = "select FromCol,ToCol, Expr, " + (hasSummarizeC ? "CommandItems.Summarize" : "0") + " as Summarize," +
                (hasSameCatalogLine ? "CommandItems.SameCatalogLine" : "0") + " as SameCatalogLine, CommandName, "
                + (hasOrder ? "CommandItems.CommandItemOrder" : "0") + " as CommandItemOrder," + (hasHideInTableColumn ? "CommandItems.HideInTableMode" : "0") + " as HideInTableMode" + " from CommandItems Order by CommandName, CommandItemOrder, ToCol " + " Asc";


            // Reads the whole result into a list before grouping; the type list matches the eight
            // selected columns by position.
            foreach (var item in Connection.ActiveConnection.ExecuteQuery(query, typeof(string), typeof(string), typeof(string), typeof(bool), typeof(bool), typeof(string), typeof(int), typeof(bool)).Select(r => new CommandItem
            {
                FromCol = (string)r[0],
                ToCol = (string)r[1],
                Expr = (string)r[2],
                Summarize = (bool)r[3],
                SameCatalogLine = (bool)r[4],
                Name = (string)r[5],
                Order = (int)r[6],
                HideInTableMode = (bool)r[7]
            }).ToList())
            {
                // Appends to the list of an existing command, so the SQL order is kept within each
                // command.
                List<CommandItem> list;
                if (commandItems.TryGetValue(item.Name, out list))
                    list.Add(item);
                else
                    commandItems[item.Name] = new List<CommandItem> { item };
            }
        }

        /// <summary>
        /// Loads page metadata if needed, then returns the page name for a url id, or an empty
        /// string when the id is unknown.
        /// </summary>
        public static string GetPageFromUrlId(string id)
        {
            if (pages.Keys.Count == 0)
                GetPageName(string.Empty);

            string res = string.Empty;
            // TryGetValue leaves res null on a miss, which is why an empty string is returned
            // explicitly below.
            if (pageUrlIds.TryGetValue(id, out res))
                return res;

            return string.Empty;
        }

        /// <summary>
        /// GetPageName queries only while pages is empty, so calling it every time costs nothing
        /// after the first load.
        /// </summary>
        public static List<string> GetAllPageIds()
        {
            GetPageName(string.Empty);
            return pageUrlIds.Keys.ToList();
        }

        /// <summary>
        /// The lookup is by page name in pageData, not by table name as in pages.
        /// </summary>
        public static bool PageExists(string pagename)
        {
            if (pages.Keys.Count == 0)
                GetPageName(pagename);

            return pageData.ContainsKey(pagename);
        }

        /// <summary>
        /// Returns null both for unknown pages and for known pages whose refresh query has never
        /// been set.
        /// </summary>
        public static string GetPageRefreshQuery(string pagename)
        {
            if (pages.Keys.Count == 0)
                GetPageName(pagename);

            pageInfo pinf;
            if (pageData.TryGetValue(pagename, out pinf))
                return pinf.RefreshQuery;
            return null;
        }

        /// <summary>
        /// Returns the page's BaseTableName, or null when the page is unknown.
        /// </summary>
        public static string GetPageTableName(string pagename)
        {
            if (pages.Keys.Count == 0)
                GetPageName(pagename);

            pageInfo pinf;
            if (pageData.TryGetValue(pagename, out pinf))
                return pinf.TableName;
            return null;
        }

        /// <summary>
        /// Does nothing for unknown pages; the stored query lasts until resetSchema replaces
        /// pageData.
        /// </summary>
        public static void SetPageRefreshQuery(string pagename, string query)
        {
            if (pages.Keys.Count == 0)
                GetPageName(pagename);

            pageInfo pinf;
            if (pageData.TryGetValue(pagename, out pinf))
                pinf.RefreshQuery = query;
        }

        /// <summary>
        /// Tests pageData for emptiness instead of pages; GetPageName fills both in the same loop.
        /// </summary>
        public static bool PageHasConditions(string name)
        {
            if (pageData.Keys.Count == 0)
                GetPageName(name);


            pageInfo pinf;
            return pageData.TryGetValue(name, out pinf) && pinf.HasConditions;
        }
        /// <summary>
        /// True only for known pages whose trigger count from GetPageName was above zero.
        /// </summary>
        public static bool PageHasTrigger(string name)
        {
            if (pageData.Keys.Count == 0)
                GetPageName(name);


            pageInfo pinf;
            return pageData.TryGetValue(name, out pinf) && pinf.HasPageTrigger;
        }

        /// <summary>
        /// True only for known pages whose action count from GetPageName was above zero.
        /// </summary>
        public static bool PageHasAction(string name)
        {
            if (pageData.Keys.Count == 0)
                GetPageName(name);


            pageInfo pinf;
            return pageData.TryGetValue(name, out pinf) && pinf.HasPageAction;
        }

        /// <summary>
        /// Returns the page's IdInUrl, which can be null when the Pages table has no IdInUrl
        /// column; returns an empty string for unknown pages.
        /// </summary>
        public static string PageUrlId(string name)
        {
            if (pageData.Keys.Count == 0)
                GetPageName(name);


            pageInfo pinf;
            if (pageData.TryGetValue(name, out pinf))
                return pinf.UrlId;

            return string.Empty;
        }


        /// <summary>
        /// Running resetSchema here creates the dictionaries before any static method uses them.
        /// </summary>
        static BaseTable()
        {
            resetSchema();
        }

        /// <summary>
        /// Loads the columns right away, which needs an active connection; use GetTable to get the
        /// cached instance instead.
        /// </summary>
        public BaseTable(string name)
        {
            this.Name = name;
            Init();
        }

        /// <summary>
        /// Leaves Columns, Name and FatherName unset.
        /// </summary>
        public BaseTable()
        {
        }

        /// <summary>
        /// Replaces the dictionaries with new empty ones and sets the lazily built caches to null
        /// so their getters rebuild them. It also resets the Templates table names and the
        /// start-command data. Instances handed out earlier by GetTable are no longer in schema
        /// after this.
        /// </summary>
        public static void resetSchema()
        {
            schema = new Dictionary<string, BaseTable>();
            tableTree = new Dictionary<string, string>();
            separatelyCreatedTables = new Dictionary<string, bool>();
            pages = new Dictionary<string, Tuple<string, bool>>();
            zoomableLookups = new Dictionary<string, Tuple<string, bool>>();
            zoomableColumns = new Dictionary<string, zoomColInfo>();
            phoneCols = null;
            phoneColTables = null;
            dateFormat = null;
            deviceCmdCols = null;
            commandItems = null;
            pageUrlIds = new Dictionary<string, string>();
            pageData = new Dictionary<string, pageInfo>();
            listTables = null;
            Templates.ResetTableNames();
            startCommandData = null;
        }

        /// <summary>
        /// Forces CommandItemsDict to query again on its next read without touching the other
        /// caches.
        /// </summary>
        public static void resetCommandItems()
        {
            commandItems = null;
        }

        /// <summary>
        /// Checks the rows of the "Table" table, not sqlite_master, loading them first if needed.
        /// </summary>
        public static bool TableExists(string tname)
        {
            initIfEmpty();
            return tableTree.ContainsKey(tname);
        }

        /// <summary>
        /// Never returns null: an unknown name still gets a new instance, whose Columns are
        /// whatever TableColumn rows match.
        /// </summary>
        public static BaseTable GetTable(string tname)
        {
            if (tname == null)
                tname = string.Empty;
            BaseTable bt;

            if (schema.TryGetValue(tname, out bt))
                return bt;
            else
                bt = new BaseTable(tname);

            // Tables with no columns are cached too, so asking again for the same name does not
            // repeat the query.
            schema[tname] = bt;

            return bt;
        }

        /// <summary>
        /// Follows FatherName up the tree recursively. Example: "Lines" with father "Orders", whose
        /// father is empty, returns "Orders".
        /// </summary>
        public static string GetRootTableName(string tname)
        {
            var tbl = GetTable(tname);
            if (string.IsNullOrEmpty(tbl?.FatherName))
                return tname;

            return GetRootTableName(tbl?.FatherName);
        }

        /// <summary>
        /// Uses Languages.DateFormat for the short locale when that column exists. A non-empty
        /// result becomes the current culture's ShortDatePattern. Otherwise Translate.Locale is
        /// assigned its own value, so its setter runs again.
        /// </summary>
        internal static void getDateFormat()
        {
            if (GetTable("Languages")?.Columns?.Any(c => "DateFormat".Equals(c.Name)) == true)
            {
                // Takes the first row only; a missing connection, no row or a null value all end
                // as an empty string.
                dateFormat = Connection.ActiveConnection?.ExecuteQuery("select DateFormat from Languages where Language = ?", Translate.LocaleShort, typeof(string))?.Select(res => (string)res[0])?.FirstOrDefault() ?? string.Empty;
                if (!string.IsNullOrEmpty(dateFormat))
                {
                    Translate.CurrentCulture.DateTimeFormat.ShortDatePattern = dateFormat;
                }
                else
                {
                    Translate.Locale = Translate.Locale;
                }
            }
            else
            {
                dateFormat = string.Empty;
                Translate.Locale = Translate.Locale;
            }
        }

        /// <summary>
        /// Two passes fill the table-to-columns map: the first finds dial columns ('%ident', 'tel',
        /// 'sms') and the second finds 'map' columns. colorder is a rank built as page weight (1
        /// when the page name is a prefix of the table name, else 2) times 100000, plus
        /// device-command weight times 1000, plus ShowOrder. Example: prefix page, 'telident',
        /// ShowOrder 5 gives 100000 + 2000 + 5 = 102005.
        /// </summary>
        private static void createDeviceCmdCols()
        {
            var query1 = @"select Pages.BaseTableName, PageItems.ColumnName,
                                                ((case when Pages.BaseTableName like Pages.PageName || '%' then 1 else 2 end) * 100000 + 
                                                (case when PageItems.DeviceCmd = 'smsident' then 1 when PageItems.DeviceCmd = 'telident' then 2 when PageItems.DeviceCmd = 'sms' then 3 else 4 end) * 1000 +
                                                 PageItems.ShowOrder) as colorder
                                                from Pages inner join PageItems PageItems on (Pages.PageName = PageItems.PageName and PageItems.ToShow = 1
                                                            and (PageItems.DeviceCmd like '%ident' or PageItems.DeviceCmd= 'tel' or PageItems.DeviceCmd = 'sms'))     
                                                group by  Pages.BaseTableName
                                                having min(colorder)     
                                                order by  Pages.BaseTableName, colorder;         
                                              ";

            // Only the first two columns are read; colorder serves the grouping and ordering.
            var data = Connection.ActiveConnection.ExecuteQuery(query1, typeof(string), typeof(string));
            // A new dictionary each time, so entries from an earlier load do not remain.
            deviceCmdCols = new Dictionary<string, DeviceCmdCol>();
            foreach (var row in data)
                deviceCmdCols[(string)row[0]] = new DeviceCmdCol { DialColName = (string)row[1] };

            // Same ranking without the device-command term, since only 'map' items are selected.
            var query2 = @"select Pages.BaseTableName, PageItems.ColumnName,
                                                ((case when Pages.BaseTableName like Pages.PageName || '%' then 1 else 2 end) * 100000 + 
                                                 PageItems.ShowOrder) as colorder
                                                from Pages inner join PageItems PageItems on (Pages.PageName = PageItems.PageName and PageItems.ToShow = 1
                                                            and PageItems.DeviceCmd = 'map')     
                                                group by  Pages.BaseTableName
                                                having min(colorder)     
                                                order by  Pages.BaseTableName, colorder;         
                                              ";

            foreach (var row in Connection.ActiveConnection.ExecuteQuery(query2, typeof(string), typeof(string)))
            {
                DeviceCmdCol row1;
                string k = (string)row[0];
                string navcol = (string)row[1];

                // Adds the navigate column to an existing entry, or creates an entry that has only
                // NavigateColName when the table has no dial column.
                if (deviceCmdCols.TryGetValue(k, out row1))
                    row1.NavigateColName = navcol;
                else
                    deviceCmdCols[k] = new DeviceCmdCol { NavigateColName = navcol };
            }
        }

        /// <summary>
        /// Builds one entry per page item whose DeviceCmd ends in 'ident'. Page and command titles
        /// come from Translations for the short locale, falling back to the untranslated titles
        /// through coalesce. The inner join on TableColumn.IsPK = 1 gives one row per primary-key
        /// column, so a table with a composite key produces several entries.
        /// </summary>
        private static void createPhoneCols()
        {
            var query = @"select PageItems.PageName, PageItems.ColumnName, coalesce(TranslationsP.Title, Pages.PageTitle) as PageTitle, 
                                                    coalesce(Commands.CommandName, '') as CommandName, coalesce(TranslationsC.Title, Commands.CommandTitle, '') as CommandTitle, Pages.BaseTableName, TableColumn.Name
                                                from PageItems inner join Pages on (Pages.PageName = PageItems.PageName) 
                                                left outer join Commands on (Commands.CommandName = PageItems.NextCmd)
                                                inner join TableColumn on (TableColumn.TableName = Pages.BaseTableName and TableColumn.IsPK = 1)
                                                left outer join Translations TranslationsP on 
                                                    (TranslationsP.EntityName = Pages.PageName and TranslationsP.ColumnName = '' 
                                                    and TranslationsP.Language = ? and TranslationsP.NewPageFlag = 0)
                                                left outer join Translations TranslationsC on 
                                                    (TranslationsC.EntityName = Commands.CommandName and TranslationsC.ColumnName = '' 
                                                    and TranslationsC.Language = ? and TranslationsC.NewPageFlag = 0)
                                                where PageItems.DeviceCmd like '%ident'";

            // The two locale arguments bind to the TranslationsP and TranslationsC language
            // placeholders, in that order.
            var data = Connection.ActiveConnection.ExecuteQuery(query, Translate.LocaleShort, Translate.LocaleShort, typeof(string), typeof(string), typeof(string), typeof(string), typeof(string), typeof(string), typeof(string));

            // An empty list is stored rather than null, so PhoneNumColumns does not rebuild it on
            // every read.
            phoneCols = data == null || data.Count() == 0 ? new List<PhoneNumPageCol>() : data.Select(res => new PhoneNumPageCol
            {
                PageName = res[0] as string,
                PhoneNumColName = res[1] as string,
                PageTitle = res[2] as string,
                NextCmdName = res[3] as string,
                NextCmdTitle = res[4] as string,
                TableName = res[5] as string,
                PkName = res[6] as string
            }).ToList();

            // Rebuilt from scratch each time, in step with phoneCols.
            phoneColTables = new HashSet<string>();

            foreach (var tname in phoneCols.Select(pc => pc.TableName).Distinct())
                phoneColTables.Add(tname);
        }

        /// <summary>
        /// Returns false at once without an active, valid connection, before touching any cache.
        /// The lookup and column caches are loaded together, only while zoomableLookups is empty.
        /// The result is true only when the command is a list command and its list has a
        /// return-value item.
        /// </summary>
        public static bool IsZoomable(string cmdName)
        {
            if (!Connection.IsActiveAndValid)
                return false;

            if (zoomableLookups?.Keys?.Count == 0)
            {
                // The bound value 4 is compared to EntityCommands.LinkType to compute IsTap (1 on
                // a match, 2 otherwise).
                var data = Connection.ActiveConnection.ExecuteQuery(@"select distinct Commands.CommandName as ListCommandName, SonCommands.CommandName as SonCommandName,
                        (case when EntityCommands.LinkType = ? then 1 else 2 end) as IsTap, ""EntityCommands"".""Order"" as CmdOrder, max(case when ListItems.IsReturnValue = 1 then 1 else 0 end)
                        from Commands
                        inner join Lists on (Commands.TargetEntityName = Lists.ListName)
                        inner join EntityCommands on (EntityCommands.EntityName = Lists.ListName)
                        inner join Commands SonCommands on (SonCommands.CommandName = EntityCommands.CommandName)
                        inner join Pages on (Pages.PageName = SonCommands.TargetEntityName and Pages.BaseTableName = Lists.BaseTableName)
                        left outer join ListItems on (ListItems.ListName = Lists.ListName and ListItems.IsReturnValue = 1)
                        group by ListCommandName, SonCommandName, IsTap, CmdOrder
                        order by IsTap desc, CmdOrder desc", 4, typeof(string), typeof(string), typeof(long), typeof(long), typeof(long));
                // Several rows per list command can arrive; because of the ordering, the last one
                // written stays.
                if (data != null)
                    foreach (var val in data)
                        zoomableLookups[(string)val[0]] = new Tuple<string, bool>((string)val[1], (long)val[4] == 1);

                // Reached only while the lookup cache is being filled, so zoomableColumns is
                // loaded at most once per reset.
                if (zoomableColumns?.Keys.Count == 0)
                {
                    //SearchTable is Actions' SearchTable = ListTable
                    var query = @"select fromCom.CommandName, Actions.SearchTable, Actions.NextCmd,  Actions.InputCmdName , Pages.PageName, actCom.CommandName, CommandItems.ToCol
                                from Actions, Pages, Commands, Commands actCom, CommandItems, Lists, Commands fromCom, EntityCommands listCom
                                where Actions.InputCmdName <> '' and Actions.InputCmdName = Commands.CommandName
                                and Commands.TargetEntityName = Pages.PageName 
                                and actCom.TargetEntityName = Actions.ActionName
                                and Actions.SearchTable = Lists.BaseTableName
                                and fromCom.CommandName <> ''
                                and fromCom.TargetEntityName = Lists.ListName
                                and actCom.CommandName = CommandItems.CommandName
                                and listCom.EntityName = Lists.ListName
                                and listCom.CommandName = actCom.CommandName
                                and CommandItems.FromCol = 'ZoomReference' ";

                    // Keeps only rows whose first column is a command already in zoomableLookups.
                    var zoomData = Connection.ActiveConnection.ExecuteQuery(query, typeof(string), typeof(string), typeof(string), typeof(string), typeof(string), typeof(string), typeof(string))?.Where(res => zoomableLookups.Keys.Contains(res[0]))?.ToArray();
                    if (zoomData != null)
                        foreach (var val in zoomData)
                            if (val != null && val.Count == 7)
                            {
                                var k = val[0]?.ToString();
                                if (string.IsNullOrEmpty(k))
                                {
                                    Logger.AddMessageToLog("IsZoomable: zoomable column " + k + " has is empty");
                                    continue;
                                }
                                // Duplicate keys are logged and then overwritten, so the last row
                                // for a command wins.
                                if (zoomableColumns.ContainsKey(k))
                                {
                                    Logger.AddMessageToLog("IsZoomable: zoomable column " + k + " already exist in dictionary");
                                }
                                zoomableColumns[k] = new zoomColInfo(val[1]?.ToString(), val[2]?.ToString(), val[3]?.ToString(), val[4]?.ToString(), val[5]?.ToString(), val[6]?.ToString());
                            }
                }
            }

            // Both checks are needed: a known command whose list has no return-value item is not
            // zoomable.
            return (zoomableLookups?.ContainsKey(cmdName) ?? false) && zoomableLookups[cmdName].Item2;

        }

        /// <summary>
        /// With isCommand true, parameter is a list command name and is looked up directly. With
        /// false, it is a search table, and the first zoomColInfo with that searchTable is taken,
        /// in dictionary enumeration order. The out values are empty strings whenever the result is
        /// false.
        /// </summary>
        public static bool getFetchCommandData(string parameter, bool isCommand, out string inputPage, out string zoomColName, out string fetchCommandName)
        {
            if (zoomableLookups?.Keys.Count == 0)
                IsZoomable(parameter);

            // Initialized before the lookup so every out parameter is set even on the false path.
            inputPage = zoomColName = fetchCommandName = string.Empty;

            var el = isCommand ? zoomableColumns.ContainsKey(parameter) ? zoomableColumns[parameter] : null : zoomableColumns.Values.FirstOrDefault(zc => zc.searchTable.Equals(parameter));

            if (el == null)
                return false;

            inputPage = el.inputPageName;
            zoomColName = el.zoomColName;
            fetchCommandName = el.fetchCommandName;

            return true;
        }

        /// <summary>
        /// Returns the son command name for a list command, or null when it is not a list command.
        /// </summary>
        public static string GetZoomCmd(string cmdName)
        {
            IsZoomable(cmdName);

            if (zoomableLookups.ContainsKey(cmdName))
                return zoomableLookups?[cmdName].Item1;
            return null;
        }

        /// <summary>
        /// Returns an empty string both for root tables and for names missing from the "Table"
        /// table.
        /// </summary>
        public static string GetFatherName(string name)
        {
            initIfEmpty();

            string fatherName = null;
            if (tableTree?.TryGetValue(name, out fatherName) ?? false)
                return fatherName ?? string.Empty;

            return string.Empty;
        }

        /// <summary>
        /// False for names never loaded or set.
        /// </summary>
        public static bool IsCreatedSeparately(string name)
        {
            return separatelyCreatedTables.ContainsKey(name) && separatelyCreatedTables[name];
        }

        /// <summary>
        /// Only ever sets the flag to true; nothing here clears it.
        /// </summary>
        public static void SetCreatedSeparately(string name)
        {
            if (separatelyCreatedTables == null)
                separatelyCreatedTables = new Dictionary<string, bool>();
            separatelyCreatedTables[name] = true;
        }

        /// <summary>
        /// Loads the tree only while it is empty. When the "Table" table is missing it logs and
        /// leaves the tree empty, so the next call tries again.
        /// </summary>
        private static void initIfEmpty()
        {
            if (tableTree == null)
                tableTree = new Dictionary<string, string>();
            if (separatelyCreatedTables == null)
                separatelyCreatedTables = new Dictionary<string, bool>();

            if (tableTree.Keys.Count == 0)
            {
                var result = Connection.ActiveConnection?.ExecuteQuery("select name from sqlite_master where type = 'table' and name = \"Table\"");
                // sqlite_master returns exactly one row when the "Table" table exists.
                if (result != null && result.Count() == 1)
                {
                    var res = Connection.ActiveConnection?.ExecuteQuery("select Name,FatherName,IsCreatedSeparately from \"Table\"", typeof(string), typeof(string), typeof(bool));
                    if (res == null)
                        return;
                    foreach (var tres in res)
                    {
                        tableTree[(string)tres[0]] = (string)tres[1];
                        separatelyCreatedTables[(string)tres[0]] = (bool)tres[2];
                    }
                }
                else
                    Logger.AddMessageToLog("No \"Table\" table was found", false, true, false);
            }
        }

        /// <summary>
        /// Keyed by table name; true when the chosen page for that table had at least one matching
        /// text command.
        /// </summary>
        public static bool IsTextTable(string tableName)
        {
            if (pages.Keys.Count == 0)
                GetPageName(tableName);


            Tuple<string, bool> p;
            if (pages.TryGetValue(tableName, out p))
                return p.Item2;
            else
                return false;
        }

        /// <summary>
        /// Loads all page metadata in one grouped query the first time, while pages is empty, then
        /// returns the page name for a base table name or an empty string. Optional parts are added
        /// only when present: IdInUrl, PageConditions, PageTriggers (counting Ord when that column
        /// exists, else Line) and PageActions. The trigger and action values add a row count to the
        /// smallest PageItemsTriggers Line under a 'PageTrigger' or 'PageAction' page item, and
        /// anything above zero marks the page as having one.
        /// </summary>
        public static string GetPageName(string name)
        {
            Tuple<string, bool> p;
            if (pages?.Keys.Count == 0)
            {

                var boolIdinUrl = GetTable("Pages")?.Columns?.Any(c => "IdInUrl".Equals(c?.Name)) ?? false;
                var isConditionsTableExist = TableExists("PageConditions");
                var isPageTriggersTableExist = TableExists("PageTriggers");
                var boolOrdInTrig = isPageTriggersTableExist ? GetTable("PageTriggers")?.Columns?.Any(c => "Ord".Equals(c?.Name)) == true : false;
                var isPageActionsTableExist = TableExists("PageActions");

                // Pages with an empty BaseTableName are excluded; the order by places prefix pages
                // last within each table.
                var query = @"select Pages.PageName, Pages.BaseTableName, " + (boolIdinUrl ? "Pages.IdInUrl" : "null") + @", (case when BaseTableName like Pages.PageName || '%' then 1 else 2 end) as pageorder, 
                                                " + (isConditionsTableExist ? "count(distinct PageConditions.FatherKey) " : "0") + @", case when count(TextCommand.CommandName) > 0 then 1 else 0 end as IsText , 
                                                            coalesce(min(SyncEntCommand.CommandName),''), 
                                                            coalesce(min(SyncCommand.TargetTableName),''), 
                            " + (isPageTriggersTableExist ? (boolOrdInTrig ? "count(PageTriggers.Ord) + " : "count(PageTriggers.Line) + ") : "0 + ") + @" 
                                                            coalesce((select min(Line) from PageItemsTriggers inner join PageItems on 
                                                                (PageItemsTriggers.FatherKey = PageItems.PrimaryKey 
                                                                and PageItems.FatherKey = Pages.PageName and PageItems.ColumnName = 'PageTrigger')), 0),
                        " + /*PageTrigger*/
                          (isPageActionsTableExist ? "count(PageActions.Line) + " : "0 + ") + @" 
                                                            coalesce((select min(Line) from PageItemsTriggers inner join PageItems on 
                                                                (PageItemsTriggers.FatherKey = PageItems.PrimaryKey 
                                                                and PageItems.FatherKey = Pages.PageName and PageItems.ColumnName = 'PageAction')), 0)
                        " + /*PageAction*/
                          "from Pages " +
                          (isConditionsTableExist ? "left outer join PageConditions on (PageConditions.FatherKey = Pages.PageName) " : " ") +
                          "left outer join Commands TextCommand on (Pages.PageName = TextCommand.TargetEntityName and TextCommand.CommandType in (?,?)) " +
                          "left outer join Commands SyncCommand on (Pages.PageName = SyncCommand.TargetEntityName and SyncCommand.CommandType = ?) " +
                          "left outer join EntityCommands SyncEntCommand on (Pages.PageName = SyncEntCommand.EntityName and SyncEntCommand.CommandName = SyncCommand.CommandName) " +
                          (isPageTriggersTableExist ? "left outer join PageTriggers on (PageTriggers.FatherKey = Pages.PageName) " : " ") + /*PageTrigger*/
                          (isPageActionsTableExist ? "left outer join PageActions on (PageActions.FatherKey = Pages.PageName) " : " ") + /*PageAction*/
                          " where Pages.BaseTableName <> '' group by Pages.PageName, Pages.BaseTableName, Pages.LocationFlag, " + (boolIdinUrl ? "Pages.IdInUrl" : "null") + @", pageorder order by Pages.BaseTableName, pageorder desc";

                // The three command types bind in placeholder order: the first two fill
                // TextCommand's "in (?,?)" and the third fills SyncCommand.CommandType.
                var result = Connection.IsActiveAndValid ? Connection.ActiveConnection.ExecuteQuery(query, (int)ColType.ColSqlCommand, (int)ColType.ColHref, (int)ColType.ColTextCommand, typeof(string), typeof(string), typeof(string), typeof(string), typeof(long), typeof(bool), typeof(string), typeof(string), typeof(int), typeof(int)) : null;
                if (result != null)
                    foreach (var res in result)
                        if (res == null)
                        {
                            Logger.AddMessageToLog("GetPageName:");
                        }
                        else
                        {
                            // Keyed by table, so the last page for a table overwrites earlier
                            // ones, as set by the query order.
                            pages[(string)res[1]] = new Tuple<string, bool>((string)res[0], (bool)res[5]);
                            string urlId = (string)res[2];
                            // HasConditions comes from the count of distinct PageConditions keys;
                            // RefreshQuery starts null.
                            pageData[res[0] as string] = new pageInfo((string)res[1], ((long)res[4]) > 0, null, urlId, ((int)res[8]) > 0, ((int)res[9]) > 0);
                            if (!string.IsNullOrEmpty(urlId))
                                pageUrlIds[urlId] = (string)res[0];

                            // GetTable may build the table instance here, which runs its column
                            // query during this loop.
                            if (!string.IsNullOrEmpty((string)res[6]))
                            {
                                var tbl = GetTable((string)res[1]);
                                tbl.SyncCommand = (string)res[6];
                                tbl.SyncTableName = (string)res[7];
                            }
                        }
            }

            // A null or empty name still triggers the load above but then returns an empty string.
            if (!string.IsNullOrEmpty(name) && pages != null && pages.TryGetValue(name, out p))
                return p.Item1;

            return string.Empty;
        }

        /// <summary>
        /// Searches only tables already in schema; loading pages first makes sure GetPageName has
        /// set SyncTableName on them.
        /// </summary>
        public static List<BaseTable> GetSyncTables(string baseTableName)
        {
            if (pages.Keys.Count == 0)
                GetPageName(string.Empty);
            return schema.Values.Where(t => t.SyncTableName?.Equals(baseTableName) ?? false).ToList();
        }
        /// <summary>
        /// Columns stay null when TableColumn is missing; otherwise the rows are read in Name
        /// order.
        /// </summary>
        private void Init()
        {
            var result = Connection.ActiveConnection?.ExecuteQuery("select name from sqlite_master where type = 'table' and name = \"TableColumn\"");
            if (result != null && result.Count() == 1)
            {
                // Type is read as an int and cast to ColType; the types list matches the thirteen
                // selected columns by position.
                this.Columns = Connection.ActiveConnection?.ExecuteQuery("select Name, Type, IsPK, IsFK, IsUrl, IsFileDesc, IsDeletionMarker, IsId, IncludeAlways,IsLatitude,IsLongitude,Decimal, HideInTableMode from TableColumn where TableName = ? order by Name", Name, typeof(string), typeof(int), typeof(bool), typeof(bool), typeof(bool), typeof(bool), typeof(bool), typeof(bool), typeof(bool), typeof(bool), typeof(bool), typeof(int), typeof(bool)).Select(res => new Column
                {
                    TableName = this.Name,
                    Name = (string)res[0],
                    Type = (ColType)res[1],
                    IsPK = (bool)res[2],
                    IsFK = (bool)res[3],
                    IsUrl = (bool)res[4],
                    IsFileDesc = (bool)res[5],
                    IsDeletionMarker = (bool)res[6],
                    IsId = (bool)res[7],
                    IncludeAlways = (bool)res[8],
                    IsLatitude = (bool)res[9],
                    IsLongitude = (bool)res[10],
                    Decimal = (int)res[11],
                    HideInTableMode = (bool)res[12]
                }).ToList();

                // Looking up the father loads the table tree on first use.
                this.FatherName = GetFatherName(this.Name);

            }
            else
                this.Columns = null;
        }

        /// <summary>
        /// Lists only top-level tables (empty FatherName) for the ListTable list type. Returns null
        /// with no valid connection. An empty result is also stored as null, so the next call
        /// queries again.
        /// </summary>
        internal static Dictionary<string, string> GetListTables()
        {
            if (listTables != null)
                return listTables;

            if (!Connection.IsActiveAndValid || schema == null)
                return null;
            listTables = new Dictionary<string, string>();

            var data = Connection.ActiveConnection.ExecuteQuery(@"select ListName, BaseTableName from Lists inner join ""Table"" on (Lists.BaseTableName = ""Table"".Name and  ListType = ? and ""Table"".FatherName = '')", (int)ListType.ListTable, typeof(string), typeof(string));
            if (data == null)
                return null;
            foreach (var value in data)
            {
                if (value != null && value.Count >= 2)
                {
                    var curListName = value[0] as string;
                    var curTableName = value[1] as string;
                    if (!string.IsNullOrEmpty(curListName) && !string.IsNullOrEmpty(curTableName))
                        listTables[curListName] = curTableName;
                }
            }
            // Turning an empty map back into null makes callers see "none" and lets a later call
            // retry.
            if (listTables == null || listTables.Count == 0)
                listTables = null;
            return listTables;
        }

        /// <summary>
        /// Exact column-name match against the StartCommands table.
        /// </summary>
        public static bool StartCommandHasColumnName(string name)
        {
            return TableHasColumnName(startCommandsTableName, name);
        }

        /// <summary>
        /// True on an exact match, or when some column name is contained in the requested name.
        /// Example: request "XYZColor" with column "Color" gives true.
        /// </summary>
        private static bool startCommandHasPrivateColumnName(string columnName)
        {
            if (TableHasColumnName(startCommandsTableName, columnName))
                return true;

            return GetTable(startCommandsTableName)?.Columns?.Any(col => columnName.Contains(col.Name)) ?? false;
        }

        /// <summary>
        /// Returns the first column whose name contains the requested text (request "Color" matches
        /// column "XColor"), or null when there is none.
        /// </summary>
        private static string getStartCommandPrivateColumnName(string columnName)
        {
            var tab = GetTable(startCommandsTableName);
            if (tab == null)
                return null;

            return tab.Columns?.FirstOrDefault(col => col.Name.Contains(columnName))?.Name;
        }

        /// <summary>
        /// False for null or empty arguments, and for tables with no columns loaded.
        /// </summary>
        public static bool TableHasColumnName(string tableName, string columnName)
        {
            if (string.IsNullOrEmpty(tableName) || string.IsNullOrEmpty(columnName))
                return false;

            return GetTable(tableName)?.Columns?.Any(col => columnName.Equals(col.Name)) ?? false;

        }

        /// <summary>
        /// Maps StartCommands column names to values from its first row; null until first use and
        /// reset by resetSchema.
        /// </summary>
        private static Dictionary<string, object> startCommandData = null;
        private const string startCommandsTableName = "StartCommands";
        /// <summary>
        /// Builds the select list from the StartCommands column names in TableColumn and types each
        /// value with defaultType. Only the first row is kept; with no rows the dictionary stays
        /// empty and is not reloaded.
        /// </summary>
        private static void initStartCommandData()
        {
            startCommandData = new Dictionary<string, object>();
            var stCmd = Connection.ActiveConnection?.ExecuteQuery("select Name, Type from TableColumn where TableName = 'StartCommands'", typeof(string), typeof(int))?.ToList();
            if (stCmd == null)
                return;

            var attrs = stCmd.Select(p => p[0] as string).ToList();
            var attrs_string = string.Join(", ", attrs);
            var stCmdTypes = stCmd.Select(p => defaultType((ColType)(int)p[1])).ToArray();
            var res = Connection.ActiveConnection?.ExecuteQuery("select " + attrs_string + " from StartCommands", stCmdTypes)?.FirstOrDefault()?.ToList();
            if (res != null)
                for (int i = 0; i < attrs.Count; i++)
                    startCommandData[attrs[i]] = res[i];
        }

        /// <summary>
        /// Boolean becomes bool, Integer becomes long, any date kind becomes DateTime, Float and
        /// Money become double, and every other type becomes string.
        /// </summary>
        public static Type defaultType(ColType type)
        {
            return type == ColType.ColBoolean ? typeof(bool) : type == ColType.ColInteger ? typeof(long) : type == ColType.ColPartialDate || type == ColType.ColDate || type == ColType.ColDateTime ? typeof(DateTime) : type == ColType.ColFloat || type == ColType.ColMoney ? typeof(double) : typeof(string);
        }

        /// <summary>
        /// Returns default(T) without a valid connection, or when ignoreByAppSettings is set and
        /// app settings exist. An exact column match is tried first, then the substring match on
        /// column names. Convert.ChangeType throws when the stored value cannot convert to T,
        /// including null for value types.
        /// </summary>
        internal static T GetParamFromStartCommand<T>(string name, bool ignoreByAppSettings = false)
        {
            T res = default(T);


            var cn = Connection.IsActiveAndValid ? Connection.ActiveConnection : null;
            if (cn != null)
            {
                if (ignoreByAppSettings && AppSettings.HasAppSettings)
                    return res;
                if (startCommandData == null)
                    initStartCommandData();

                object val;
                if (StartCommandHasColumnName(name) && startCommandData.TryGetValue(name, out val))
                    return (T)Convert.ChangeType(val, typeof(T));


                if (startCommandHasPrivateColumnName(name))
                {
                    string cn_mangled = getStartCommandPrivateColumnName(name);
                    if (cn_mangled != null && startCommandData.TryGetValue(cn_mangled, out val))
                        return (T)Convert.ChangeType(val, typeof(T));
                }
            }
            return res;
        }

        /// <summary>
        /// Lists names whose flag is true; it reads the dictionary as it is and does not load the
        /// table tree.
        /// </summary>
        public static List<string> SeparatelyCreatedTableNames { get { return separatelyCreatedTables.Where(c => c.Value).Select(c => c.Key).ToList(); } }

    }
}
