/*
 * Lists the app's window instances, kept as rows of an Instances table in master.db3, which is
 * opened with a stored password, and lets the user open, add, rename and reorder them. Init fills
 * Items from the Instances property. The toolbar's Edit item sets IsEditMode, and OK writes Items
 * back with fresh order numbers while Cancel reloads them. Database access in this class goes
 * through openDbConnection, which fetches or creates the password and creates the table with a
 * default row when it is missing.
 */
using PriraLix.MobileErp.Models;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Essentials;
using System.Windows.Input;
using System.Linq;
using System.Collections.ObjectModel;
using Newtonsoft.Json.Linq;
using System;

namespace PriraLix.MobileErp
{
    public class InstancesListViewModel : CommandListViewModel
    {
        public override void Init(object args)
        {
            base.Init(args);
			var items = Instances;
			if(items != null)
				Items = new ObservableCollection<CommandLink>(items);
			Title = Translate.getTranslation("app_windows_list");
			InitToolbarItems();
		}

		bool _isEditMode;
		public bool IsEditMode
		{
			get => _isEditMode;
			set => SetProperty(ref _isEditMode, value);
		}

		/// <summary>
		/// Set only when openDbConnection generates a new password; otherwise the password is
		/// fetched on each open.
		/// </summary>
		static string masterDbPassword;

		/// <summary>
		/// Adds two primary context-menu items: one prompts for a new instance, the other switches
		/// the list into edit mode.
		/// </summary>
		protected override void InitToolbarItems()
        {
			base.InitToolbarItems();
			var learnMorePage = new CommandLink()
			{
                Name = "new",
                Icon = "field_plus",
                MenuItemTitle = Translate.getTranslation("new_text"),
                MenuItemCommand = new Xamarin.Forms.Command(async () => await addInstance()),
                CmdType = CommandType.contextmenu,
                IsPrimary = true,
			};
			ToolbarItems.Add(learnMorePage);

			learnMorePage = new CommandLink()
            {
                Name = "Edit",
                MenuItemTitle = "edit_text_button".translateDictKey(),
                MenuItemCommand = new Xamarin.Forms.Command(() =>
                {
                    IsEditMode = true;
                }),
                MenuItemIcon = "edit",
                Icon = "edit",
                LinkType = CommandLinkType.commandicon,
				CmdType = CommandType.contextmenu,
				IsPrimary = true,
				LinkOrder = 0
			};
            
			ToolbarItems.Add(learnMorePage);
		}

		ICommand _cancelCommand;
		public ICommand CancelCommand
		{ 
			get => _cancelCommand ?? (_cancelCommand =  new Xamarin.Forms.Command(
				() => {
					stopEdit(false);
				})); 
		}

		ICommand _okCommand;
		public ICommand OkCommand
		{ 
			get => _okCommand ?? (_okCommand =  new Xamarin.Forms.Command(
				() => {
					stopEdit(true);
				})); 
		}

		/// <summary>
		/// OK saves Items through the Instances setter, which expects every item to be an
		/// InstanceCommand and renumbers their order; Cancel discards edits by reloading the list
		/// from the database.
		/// </summary>
		void stopEdit(bool isOk)
        {
			IsEditMode = false;
			if (isOk)
				Instances = Items.Cast<InstanceCommand>().ToList();
			else
			{
				var i = Instances;
				Items = new ObservableCollection<CommandLink>(i);

			}
		}

		async Task addInstance()
		{
			string name = string.Empty;
			// Picks the first title from the translated template, trying numbers 1 to 99, that no
			// item already uses, e.g. with 1 and 2 taken the loop stops at 3; if all are taken the
			// 99th is offered anyway. An empty or cancelled reply adds nothing.
			for (int i = 1; i < 100; i++)
			{
				name = string.Format("new_app_window_default".translateDictKey(), i);
				if (!Items.Any(item => item.MenuItemTitle.Equals(name)))
					break;
			}

			var resp = await new PopupEntryDialogModel(Translate.getTranslation("new_window_title"), name, true).Present();

			name = resp as string;
			if (!string.IsNullOrEmpty(name))
			{
				await Add(new InstanceCommand() { Title = name, OpenAtStartup = true });
			}
		}

		protected override void updateTitle(CommandLink cmd, string newTitle)
		{
			// Finds the item by Id, sets both its display and stored title, then reorders the
			// list.
			var instance = Items
				.Where(c =>
					c is InstanceCommand
					&& (c as InstanceCommand).Id == (cmd as InstanceCommand)?.Id)
				.FirstOrDefault() as InstanceCommand;
			if (instance != null)
				instance.MenuItemTitle = instance.Title = newTitle;
			reorderItems();
		}

		public async System.Threading.Tasks.Task Add(InstanceCommand cmd)
		{
			// An instance without an Id gets a new 32-hex-digit Guid as its Name.
			if (String.IsNullOrEmpty(cmd.Id))
				cmd.Name = Guid.NewGuid().ToString("N");
			var fileManagement = DependencyService.Get<IFileManagement>();
			// New items go after the highest existing order, e.g. orders 0, 1 and 4 give 5; an
			// empty list starts at 2.
			var order = Items?.Count > 0 ? Items.Select(i => i.LinkOrder).Max() + 1 : 2;
            cmd.LinkOrder = order;
            Items.Add(cmd);

			// The row is stored and the window opened only when the file manager reports the new
			// instance was opened.
			if (await fileManagement.OpenNewInstance(cmd.Id))
			{
				addInstanceToDb(cmd);
				await OpenInstanceWindow(cmd, true);
			}
		}

        /// <summary>
        /// The insert or replace is keyed on the Id primary key, so saving an existing instance
        /// overwrites its row. Without a passed connection it opens and closes its own, returning
        /// silently if it cannot open one.
        /// </summary>
        static void addInstanceToDb(InstanceCommand instance, ISQLite dbconn = null)
        {
			var dbready = false;
			if(dbconn == null)
            {
				dbconn = DependencyService.Get<ISQLite>();
				if (!openDbConnection(dbconn))
					return;
				dbready = true;
			}
			dbconn.ExecuteNonQuery("insert or replace into Instances(Id,Title,[Order],OpenAtStartup) values(?,?,?,?)", 
            	instance.Id, instance.Title, instance.LinkOrder, instance.OpenAtStartup
            	);
			if(dbready)
				dbconn.CloseConnection();
        }

        internal async override Task TapCommand(CommandLink cmd)
        {
            if (cmd is InstanceCommand inst)
			{
				// In edit mode a tap renames the item, with a message shown first for the default
				// instance; otherwise it opens that instance's window.
				if (IsEditMode)
				{
					if (inst.IsDefault)
					{
                        await App.INSTANCE.ShowErrorAndWait("default_instance_delete".translateDictKey());
					}
					await ChangeTitle(cmd);
				}
				else
					await OpenInstanceWindow(inst);
			}
        }

        public async static Task OpenInstanceWindow(InstanceCommand inst, bool isNew = false)
        {
			var activation = new AppInstanceArgs()
			{
				Command = isNew ? "newInstance" : "openInstance",
				Id = inst.Id,
				Title = inst.Title
			};
			await DependencyService.Get<IFileManagement>().OpenFile(activation.ActivationUrl);
		}

		public static List<InstanceCommand> Instances
        {
            get
            {
                var db = DependencyService.Get<ISQLite>();
				if (!openDbConnection(db))
					return new List<InstanceCommand>();
                var ret = db.ExecuteQuery("select Id,Title,[Order],OpenAtStartup from Instances order by [Order]"
                    , typeof(string), typeof(string), typeof(int), typeof(bool))
                    .Select(r => new InstanceCommand() 
                    {
                        Name = (string)r[0],
                        Title = (string)r[1],
                        LinkOrder = (int)r[2],
                        OpenAtStartup = (bool)r[3]
                    }).ToList();
                db.CloseConnection();
                return ret;
            }
            set
            {
                var dbconn = DependencyService.Get<ISQLite>();
                if(!openDbConnection(dbconn, true))
                    return;
                int ord = 1; 
                dbconn.RunInTransaction(() =>
                {
                    // Rows with an empty Id survive the delete and items with an empty Id are
                    // skipped, so those keep their stored order; the rest are renumbered from 1 in
                    // list order inside one transaction.
                    dbconn.ExecuteNonQuery("delete from Instances where Id <> '';");
                    if (value != null)
                        foreach (var i in value.Where(c => !string.IsNullOrEmpty(c.Id)))
                        {
							i.LinkOrder = ord++;
							addInstanceToDb(i, dbconn);
                        }
                });
				dbconn.CloseConnection();
            }
        }

        internal override async Task DeleteCommand(CommandLink cmd)
        {
			// The default instance is never removed; the user gets an error instead.
			if(cmd is InstanceCommand inst && inst.IsDefault)
			{
				await App.INSTANCE.ShowErrorAndWait("default_instance_delete".translateDictKey());
				return;
			}
			await base.DeleteCommand(cmd);
		}

		static void createDB(ISQLite dbconn)
        {
            dbconn.ExecuteNonQuery("create table if not exists Instances (Id varchar primary key not null, Title varchar, [Order] integer, OpenAtStartup boolint)");
			addInstanceToDb(new InstanceCommand() { Name = string.Empty, Title = "default_label".translateDictKey(), LinkOrder = 0, OpenAtStartup = true }, dbconn);
		}

		static bool openDbConnection(ISQLite dbconn, bool force_open = false)
        {
			// Without force_open this returns false, leaving the connection untouched, when
			// Database has no connections, which is why the Instances getter can return an empty
			// list; the setter forces the open.
			if (Database.Connections.Count <= 0 && !force_open)
				return false;
			var id = App.AppInstanceId;
			var pwd = masterDbPassword ?? DependencyService.Get<ISystemMethods>().GetDBPassword("Master");
			// When no password is stored, a new Guid string becomes the password and is cached and
			// stored under Master before the database is opened.
			if (String.IsNullOrEmpty(pwd))
			{
				pwd = Guid.NewGuid().ToString("N");
				masterDbPassword = pwd;
				DependencyService.Get<ISystemMethods>().StoreDBPassword(pwd, "Master");
			}
			dbconn.OpenConnection("master.db3", pwd, true);
            // A missing file or a missing Instances table triggers creation of the table and its
            // default row.
            if (!dbconn.DBExists("master.db3") || dbconn.ExecuteQuery("select name from sqlite_master where type = 'table' and name = 'Instances'")?.Count() != 1)
                createDB(dbconn);
            return true;
        }
    }
}
