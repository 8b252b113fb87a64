using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using PriraLix.MobileErp.Models;
using PriraLix.MobileErp.Models.DataModel;

namespace PriraLix.MobileErp
{
    /// <summary>
    /// A server-defined command, read by name from the Commands table with its CommandItems. It
    /// runs the basic command registered under its name, or opens its target entity (menu, list,
    /// page or action) with its items as constraints. Info, Warning and Error commands show their
    /// own title as a message and go on to their next command.
    /// </summary>
    public class Command : Entity, ICommandMenuItem
    {
        /// <summary>
        /// Longest chain of next commands that is followed; a longer one is taken as a loop.
        /// </summary>
        internal const int MaxChainLevel = 10;

        /// <summary>
        /// False lets a Warning command go on without asking.
        /// </summary>
        readonly bool confirm = true;

        /// <summary>
        /// The command's own title: the text an Info, Warning or Error command shows.
        /// </summary>
        string message;

        string icon;
        string url;
        ICommand menuItemCommand;
        ICommand executeCommand;
        List<Tuple<string, string>> conditions;
        Command nextCommand;

        public Command()
        {
            Items = new List<CommandItem>();
        }

        /// <summary>
        /// Reads the definition of the command; an unknown name that is not a basic command gives
        /// an invalid command of type Unknown. The title is filled from rec.
        /// </summary>
        public Command(string name, bool confirm = true, Record rec = null, ConcurrentDictionary<string, TableField> localvars = null)
            : base(EntityType.Command, name, null, localvars)
        {
            this.confirm = confirm;
            Items = new List<CommandItem>();
            var def = string.IsNullOrEmpty(name) || !Connection.HasActiveConnection ? null : definition(name);
            IsValid = def != null || (name != null && BasicCommands.ContainsKey(name));
            if (!IsValid)
            {
                CmdType = CommandType.Unknown;
                return;
            }
            if (Connection.HasActiveConnection && BaseTable.CommandItemsDict.TryGetValue(name, out var items))
                Items = items.Select(i => i.Copy()).ToList();
            if (def == null)
                return;
            message = rec != null ? Record.SubstituteParams(rec, (string)def[0], false, null, LocalVars) : (string)def[0];
            TargetEntityName = (string)def[1];
            CmdType = (CommandType)(int)def[2];
            Icon = (string)def[3];
            NextCmd = (string)def[4];
            BaseTableName = (string)def[5];
            var title = message;
            if (CmdType.TakeTitleFromNextCmd() && !string.IsNullOrEmpty(NextCmd))
                title = definition(NextCmd)?[0] as string ?? title;
            Title = App.ShowCommandInDebugMode ? title + " (" + name + ")" : title;
        }

        /// <summary>
        /// Title, target, type, icon, next command and the target's base table of the command, or
        /// null when the command is not defined.
        /// </summary>
        static List<object> definition(string name)
        {
            var icon = BaseTable.TableHasColumnName("Commands", "IconName") ? "Commands.IconName" : "''";
            var next = BaseTable.TableHasColumnName("Commands", "NextCmd") ? "Commands.NextCmd" : "''";
            return Connection.ActiveConnection.ExecuteQuery(@"select coalesce(Translations.Title, Commands.CommandTitle), Commands.TargetEntityName, Commands.CommandType, "
                + icon + ", " + next + @", coalesce(Pages.BaseTableName, Lists.BaseTableName)
                from Commands left outer join Translations on (Translations.EntityName = Commands.CommandName and Translations.ColumnName = '' and Translations.Language = ?)
                left outer join Pages on (Pages.PageName = Commands.TargetEntityName)
                left outer join Lists on (Lists.ListName = Commands.TargetEntityName)
                where Commands.CommandName = ?", Translate.LocaleShort, name,
                typeof(string), typeof(string), typeof(int), typeof(string), typeof(string), typeof(string))?.FirstOrDefault();
        }

        #region definition
        public CommandType CmdType { get; set; }
        public List<CommandItem> Items { get; set; }
        public string NextCmd { get; set; }
        public string TargetEntityName { get; set; }

        /// <summary>
        /// Base table of the target page or list.
        /// </summary>
        public string BaseTableName { get; set; }

        /// <summary>
        /// The command exists: built in code, defined in the Commands table or a basic command.
        /// </summary>
        public bool IsValid { get; set; } = true;

        /// <summary>
        /// The record the command runs on when Execute is given none.
        /// </summary>
        public Record ReferenceRecord { get; set; }

        public override string Title
        {
            get => base.Title;
            set
            {
                base.Title = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(MenuItemTitle));
            }
        }

        public string Icon
        {
            get => icon;
            set
            {
                icon = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(MenuItemIcon));
            }
        }

        /// <summary>
        /// The page a tile that needs a web view shows.
        /// </summary>
        public string Url
        {
            get => url;
            set
            {
                url = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The item whose ToCol is name gives the value of that directive in its Expr; null when
        /// there is none.
        /// </summary>
        public string GetItemExpr(string name)
        {
            return Items?.FirstOrDefault(i => name.Equals(i?.ToCol, StringComparison.OrdinalIgnoreCase))?.Expr;
        }

        bool itemFlag(string name) => "1".Equals(GetItemExpr(name)?.Trim());

        /// <summary>
        /// A tile showing the page its target action returns (item "WebView" = 1).
        /// </summary>
        public bool NeedsWebView => itemFlag("WebView");

        /// <summary>
        /// Its catalog may be filled on a read-only reference (item "Editable" = 1).
        /// </summary>
        public bool IsSetAsEditableManually => itemFlag("Editable");

        /// <summary>
        /// Its action builds the document on the device instead of asking the server (item
        /// "OfflineDocument" = 1).
        /// </summary>
        public bool CheckIsOfflineDocument() => itemFlag("OfflineDocument");

        /// <summary>
        /// Its action builds the document on the device when there is no network (item
        /// "OfflinePdf" = 1).
        /// </summary>
        public bool CheckIsOflinePdf() => itemFlag("OfflinePdf");

        /// <summary>
        /// A reply of its action other than OK is a warning the user may accept.
        /// </summary>
        public bool CheckIsWarning() => CmdType == CommandType.Warning;

        /// <summary>
        /// The item's value as an integer: the reference field FromCol when the item has one, else
        /// Expr; 0 when it is not a number.
        /// </summary>
        public static int parseIntExpr(CommandItem item, Record rec)
        {
            string value = null;
            if (!string.IsNullOrEmpty(item?.FromCol))
                value = rec?.FindField(item.FromCol, true)?.DisplayText;
            value = value ?? item?.Expr;
            return int.TryParse(value?.Trim(), NumberStyles.Any, CultureInfo.InvariantCulture, out int result) ? result : 0;
        }
        #endregion

        #region menu item
        public bool IsPrimary { get; set; }
        public bool HidePrimary { get; set; }

        /// <summary>
        /// Runs the command unless another command is set. A list's database-search link runs
        /// the search of the list shown, which runs the command with the search text and shows
        /// the rows it brought.
        /// </summary>
        public ICommand MenuItemCommand
        {
            get => menuItemCommand ?? (executeCommand ?? (executeCommand = new Xamarin.Forms.Command(async p => await (this is CommandLink { LinkType: CommandLinkType.DBSearch } && App.INSTANCE.CurrentViewModel is RecordListViewModel list ? list.DBSearch() : Execute(p as Record)))));
            set => menuItemCommand = value;
        }

        public string MenuItemIcon { get => Icon; set => Icon = value; }
        public string MenuItemTitle { get => Title; set => Title = value; }
        public object MenuItemCommandParameter { get; set; }
        public bool AddSeparatorAfter { get; set; }
        public bool IsExpandable { get; set; }
        public bool ValidForDebugModeOnly { get; set; }
        public string ReasonForNotDisplaying { get; set; }
        #endregion

        #region validity
        /// <summary>
        /// Checks the command against rec and sets ReasonForNotDisplaying when it fails: a defined
        /// command, allowed on a read-only record, whose CommandCondItems all hold, and, for the
        /// types that pass on to their next command, a valid next command.
        /// </summary>
        internal bool validFor(Record rec, int level)
        {
            string reason = null;
            if (string.IsNullOrEmpty(Name))
                reason = "empty_command_name_message";
            else if (!IsValid)
                reason = "invalid_command_type_message";
            else if (rec != null && rec.IsReadonly && !validForReadonly)
                reason = "is_readonly_message";
            else if (Conditions.Any(c => !Record.ValidateCondition(rec, c.Item1, c.Item2, Name, Name, LocalVars)))
                reason = "invalid_conditions_for_record_message";
            else if (CmdType.ShouldCheckNextCommand() && !string.IsNullOrEmpty(NextCmd))
            {
                if (level >= MaxChainLevel)
                    reason = "recursion_loop_send_bug_report";
                else
                {
                    // The next command is read once; it shares this command's variables.
                    nextCommand ??= new Command(NextCmd, false, null, LocalVars);
                    nextCommand.LocalVars = LocalVars;
                    if (!nextCommand.validFor(rec, level + 1))
                    {
                        ReasonForNotDisplaying = nextCommand.ReasonForNotDisplaying;
                        return false;
                    }
                }
            }
            ReasonForNotDisplaying = reason == null ? null : Translate.getTranslation(reason);
            return reason == null;
        }

        /// <summary>
        /// A basic command says so itself; other commands are barred from a read-only record when
        /// they create or edit records.
        /// </summary>
        bool validForReadonly => Name != null && BasicCommands.TryGetValue(Name, out var basic) ? basic.AllowedInReadOnly
            : !(CmdType.IsNewCommand() || CmdType.IsLines() || CmdType == CommandType.Edit || CmdType == CommandType.EditPage);

        /// <summary>
        /// Column and expression of each CommandCondItems row of the command, read once.
        /// </summary>
        List<Tuple<string, string>> Conditions
        {
            get
            {
                if (conditions == null)
                    conditions = !Connection.HasActiveConnection || string.IsNullOrEmpty(Name) || !BaseTable.TableExists("CommandCondItems") ? new List<Tuple<string, string>>()
                        : Connection.ActiveConnection.ExecuteQuery("select ColumnName, Expr from CommandCondItems where CommandName = ?", Name, typeof(string), typeof(string))
                            .Select(r => new Tuple<string, string>((string)r[0], (string)r[1])).ToList();
                return conditions;
            }
        }
        #endregion

        #region execution
        public Task<object> Execute(Record rec = null)
        {
            return execute(rec ?? ReferenceRecord, 0);
        }

        async Task<object> execute(Record rec, int level)
        {
            // A command built in code runs the action it was given.
            if (menuItemCommand != null)
            {
                menuItemCommand.Execute(rec ?? MenuItemCommandParameter);
                return null;
            }
            if (!IsValid)
            {
                Logger.AddMessageToLog("Command " + Name + " does not exist");
                await App.INSTANCE.ShowErrorAndWait(Translate.getTranslation("command_not_exists") + " " + Name);
                return null;
            }
            if (level > MaxChainLevel)
            {
                await App.INSTANCE.ShowErrorAndWait(Translate.getTranslation("recursion_loop_send_bug_report"));
                return null;
            }
            App.INSTANCE.CurrentCommand = this;
            if (BasicCommands.TryGetValue(Name, out var basic))
            {
                await basic.Action(rec);
                return null;
            }
            switch (CmdType)
            {
                case CommandType.Error:
                    await App.INSTANCE.ShowErrorAndWait(message, false, "error_title");
                    return null;
                case CommandType.Info:
                    await App.INSTANCE.ShowErrorAndWait(message, false);
                    break;
                case CommandType.Warning:
                    if (confirm && !await App.INSTANCE.ShowWarningAndWait(message, "warning_title", false))
                        return null;
                    break;
                case CommandType.Home:
                    await ToolbarView.GoHome();
                    break;
                case CommandType.Back:
                    await App.INSTANCE.NavigateBack();
                    break;
            }
            var entity = createEntity(rec);
            // An online list ("activate" list trigger) asks the server for its rows first.
            if (entity is RecordList list)
                await list.listActivateQuery(false);
            if (entity != null)
                return await entity.Present();
            if (string.IsNullOrEmpty(NextCmd))
                return null;
            return await new Command(NextCmd, confirm, rec, LocalVars).execute(rec, level + 1);
        }

        /// <summary>
        /// The entity the command opens. A command with no target of its own that passes on to its
        /// next command gives the next command's entity, one level deeper; null past the longest
        /// chain.
        /// </summary>
        public Entity CreateNewEntity(Record rec, int level = 0)
        {
            if (level > MaxChainLevel)
                return null;
            var entity = createEntity(rec);
            if (entity == null && string.IsNullOrEmpty(TargetEntityName) && CmdType.ShouldCheckNextCommand() && !string.IsNullOrEmpty(NextCmd))
                entity = new Command(NextCmd, confirm, rec, LocalVars).CreateNewEntity(rec, level + 1);
            return entity;
        }

        /// <summary>
        /// Menu commands open a tiles menu, Categories commands a category tree; otherwise the
        /// table holding the target decides: a list, a page (signature or text page by command
        /// type) or an action (credit-card payment by command type).
        /// </summary>
        Entity createEntity(Record rec)
        {
            var target = TargetEntityName;
            if (string.IsNullOrEmpty(target))
                return null;
            Entity entity = null;
            if (CmdType == CommandType.Menu)
                entity = new TilesMenu(target, rec, LocalVars);
            else if (CmdType == CommandType.Categories)
                entity = new CategoriesRecordList(Items, target, rec, new List<string>(), false, CmdType, localvars: LocalVars);
            else if (exists("Lists", "ListName", target))
                entity = new RecordList(target, Items, rec, false, CmdType, false, null, LocalVars);
            else if (BaseTable.PageExists(target))
            {
                Page page = CmdType.IsSignature() ? new SignaturePage(target, CmdType, Items, rec, LocalVars)
                    : CmdType == CommandType.TextPage ? new TextPage(target, Items, rec, false, false, LocalVars)
                    : new Page(target, CmdType, Items, rec, PageType.Regular, false, LocalVars);
                if (!string.IsNullOrEmpty(NextCmd))
                    page.NextCmd = new Command(NextCmd, confirm, rec, LocalVars);
                entity = page;
            }
            else if (exists("Actions", "ActionName", target))
                entity = CmdType == CommandType.CCPayment ? new CCPayment(target, rec, LocalVars) : new Action(target, rec, true, LocalVars);

            if (entity != null)
            {
                entity.ParentCommandName = Name;
                entity.MyCmdType = CmdType;
                if (string.IsNullOrEmpty(entity.Title))
                    entity.Title = Title;
            }
            return entity;
        }

        static bool exists(string table, string keyColumn, string name)
        {
            return Connection.ActiveConnection.ExecuteQuery("select 1 from " + table + " where " + keyColumn + " = ?", name, typeof(int))?.Any() == true;
        }

        /// <summary>
        /// The action's next command is a signature command.
        /// </summary>
        public static bool nextCmdIsSignatureCommand(Entity e)
        {
            var next = (e as Action)?.NextCmd;
            return !string.IsNullOrEmpty(next) && new Command(next, false).CmdType.IsSignature();
        }
        #endregion

        #region start
        /// <summary>
        /// The main menu command named by StartCommands.CommandName of the connection's database;
        /// null when there is none (the database is not synchronised yet).
        /// </summary>
        public static string GetMainMenuCommandName(Connection c)
        {
            try
            {
                return c?.ExecuteQuery("select CommandName from StartCommands", typeof(string))?.FirstOrDefault()?[0] as string;
            }
            catch (Exception e)
            {
                Logger.AddErrorToLog(e);
                return null;
            }
        }

        /// <summary>
        /// With mainMenu the main menu command; otherwise the command of type Start, run first on
        /// connecting. Null when it is not defined.
        /// </summary>
        public static Command GetStartCommand(bool mainMenu)
        {
            if (!Connection.HasActiveConnection)
                return null;
            var name = mainMenu ? GetMainMenuCommandName(Connection.ActiveConnection)
                : Connection.ActiveConnection.ExecuteQuery("select CommandName from Commands where CommandType = ? order by CommandName", (int)CommandType.Start, typeof(string))?.FirstOrDefault()?[0] as string;
            if (string.IsNullOrEmpty(name))
                return null;
            var cmd = new Command(name, false);
            return cmd.IsValid ? cmd : null;
        }

        /// <summary>
        /// Runs the start command, or the main menu command when there is none; false when neither
        /// exists.
        /// </summary>
        public static async Task<bool> ExecuteStartCommand()
        {
            var cmd = GetStartCommand(false) ?? GetStartCommand(true);
            if (cmd == null)
                return false;
            await cmd.Execute(null);
            return true;
        }

        /// <summary>
        /// Opens, in the designer, the system record that defines the entity (SysPage, SysList or
        /// SysMenu keyed by the entity name).
        /// </summary>
        public static void NavigateToSysEntity(Entity e)
        {
            var sysPage = e is Page ? BaseViewModel.SysPageName : e is RecordList ? "SysList" : e is Menu ? BaseViewModel.SysMenuName : null;
            if (sysPage == null || string.IsNullOrEmpty(e.Name) || !BaseTable.PageExists(sysPage))
                return;
            var rec = new PageRecord(new Page(sysPage, CommandType.DeleteWithoutParent, null, null));
            rec.PK.PendingValue = e.Name;
            rec.Refresh(false);
            Device.BeginInvokeOnMainThread(async () => await new DesignPage(rec.PageName, CommandType.Edit, null, rec).Present());
        }

        /// <summary>
        /// Asks the server for one record that is missing locally: the internal action _AutoFetch
        /// runs on the table's page record with that key, and its reply is applied like a sync.
        /// </summary>
        public static async Task activateExternalAutoFetch(string tableName, object pk)
        {
            var pageName = BaseTable.GetPageName(tableName);
            if (string.IsNullOrEmpty(pageName) || pk == null)
                return;
            var rec = new PageRecord(new Page(pageName));
            rec.PK.Value = pk;
            var action = new Action(rec, "_AutoFetch");
            action.SetReportOnly(false);
            await action.ExecuteActionInTrigger(rec);
        }
        #endregion

        #region registry
        /// <summary>
        /// While set, RetrieveEntityCommands returns the hidden links (ToShow = 0) instead of the
        /// shown ones.
        /// </summary>
        public static bool RetrieveNotVisibleCommandsDesignMode { get; set; }

        static Dictionary<string, BaseCommandParameters> basicCommands;

        /// <summary>
        /// The basic commands by name. On first use every static method marked [BasicCommand] in a
        /// class marked [BasicCommand] is run to register its commands.
        /// </summary>
        public static Dictionary<string, BaseCommandParameters> BasicCommands
        {
            get
            {
                if (basicCommands == null)
                {
                    basicCommands = new Dictionary<string, BaseCommandParameters>();
                    var registrations = typeof(Command).GetTypeInfo().Assembly.DefinedTypes
                        .Where(t => t.IsDefined(typeof(BasicCommandAttribute)))
                        .SelectMany(t => t.DeclaredMethods)
                        .Where(m => m.IsStatic && m.IsDefined(typeof(BasicCommandAttribute)));
                    foreach (var method in registrations)
                        method.Invoke(null, null);
                }
                return basicCommands;
            }
        }
        #endregion

        /// <summary>
        /// Visible only when the bound Url is set.
        /// </summary>
        public class HasUrlConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return !string.IsNullOrEmpty(value as string);
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                throw new NotSupportedException();
            }
        }
    }
}
