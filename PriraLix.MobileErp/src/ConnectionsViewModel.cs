/*
 * Lists stored connections, filters them by search text and connects to the one tapped. It also
 * provides static routines that other code uses to reload connections from the server and to
 * delete connections together with their local databases. Init builds the list from
 * Database.Connections and OnDisappearing drops it, so the list exists only while the page is
 * shown. Search text changes go through a 250 ms debounce before the visible list is rebuilt from
 * the full list. Reloading is guarded by one static flag, asks for confirmation, fetches server
 * data, and on success replaces every local connection with the server's set.
 */
namespace PriraLix.MobileErp
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Linq;
	using System.Threading.Tasks;
	using System.Windows.Input;
	using PriraLix.MobileErp.Models;
	using Xamarin.Forms;

	using static LoginViewModel;

	public class ConnectionsViewModel : BaseViewModel
	{
		/// <summary>
		/// Shared by all instances; set when reloadConnections starts and cleared on every return,
		/// so a second reload request made while one is running returns false at once.
		/// </summary>
		static bool reloadInProgress = false;

		string _searchText = null;
		ObservableCollection<Connection> _myItems;
		ICommand _itemTappedCommand;

		ObservableCollection<Connection> allItems { get; set; }
		public ObservableCollection<Connection> Items
		{
			get => _myItems;
			set => SetProperty(ref _myItems, value);
		}

		public ConnectionsViewModel()
			: base()
		 {
		}

		public bool TryToConnectOnStart { get; set; }

		public override void Init(object args = null)
		{
			base.Init(args);
			Title = string.Empty;
			Title = Translate.getTranslation("connections_title");
			allItems = Items = new ObservableCollection<Connection>();
			ToolbarItems.Clear();
			InitToolbarItems();
			// The back button shows only when navigation can go back, navigation is not being
			// reset, and at least one connection row exists in the database.
			HasBackButton =
				App.INSTANCE.IsBackAvailable(true) &&
				!App.INSTANCE.ResetNavigation &&
				countConnections() > 0;
			// The favorites menu is offered when there is no active connection or when the user
			// cannot go back from this page.
			HasFavoriteMenu = !Connection.HasActiveConnection || !HasBackButton;

			initItems();
			ShowToolbar = true;
		}

		void initItems()
		{
			var connections = Database.Connections;
			if (connections == null)
			{
				Logger.AddMessageToLog("Connections list is null in connections view model", true);
				return;
			}

			// Both lists start as the same collection; search later replaces only Items and keeps
			// allItems as the source for filtering.
			allItems = Items = new ObservableCollection<Connection>(connections);
			foreach (var c in Items)
			{
				// Every listed connection is marked expandable and its display text is rebuilt
				// with no search highlight.
				c.IsExpandable = true;
				c.UpdateFormattedText(null, null);
			}
		}

		public override void OnAppearing()
		{
			base.OnAppearing();
			// Auto-connect happens only when requested, an active connection exists and
			// App.notificationConnect is false; the work starts off the UI thread and navigation
			// is sent back to the main thread.
			if (TryToConnectOnStart && Connection.ActiveConnection != null && !App.notificationConnect)
			{
				Task.Run(async () =>
				{
					// A connection with a stored password waits 200 ms before connecting.
					if (Connection.ActiveConnection.HasPassword)
						await Task.Delay(200);
					Device.BeginInvokeOnMainThread(async () =>
					{
						await navigateToConnectionPage(Connection.ActiveConnection);
						var ss = DisplaySettings.DeviceScreenState;
					});
				});
			}
		}

		public override void OnDisappearing()
		{
			base.OnDisappearing();
			// Releases both lists; Init must run again before the page is reused, because Init
			// rebuilds them.
			allItems = Items = null;
		}

		protected override void InitToolbarItems()
		{
			var reloadConnectionCmd = new CommandLink
			{
				Name = "ReloadConnections",
				Icon = "reload",
				MenuItemTitle = Translate.getTranslation("reload_icon_title"),
				MenuItemCommand = new Xamarin.Forms.Command(async () => 
				{
					await reloadConnections(Items);
				}),
				CmdType = CommandType.ConnectionSetting,
				IsPrimary = true
			};
			// The reload button is added only when the RestrictAdvanced start parameter reads as
			// 0; the search icon is added in every case.
			if (App.getParamFromStartCommand<int>("RestrictAdvanced", false) == 0)
				ToolbarItems.Add(reloadConnectionCmd);
			addSearchIconToToolbar();
		}

		internal ICommand SearchDisplayCmd => new Xamarin.Forms.Command((r) => displaySearchView(true));

		internal ICommand SearchHideCmd => new Xamarin.Forms.Command((r) => displaySearchView(false));

		protected override void displaySearchView(bool isVisible)
		{
			// Clearing the text when search opens or closes removes any filter, because the
			// SearchText setter rebuilds the full list for empty text.
			SearchText = string.Empty;
			IsSearchVisible = isVisible;
			ShowToolbar = !IsSearchVisible;
		}


		/// <summary>
		/// Entry point for other code: when no list is given it reloads against all stored
		/// connections, so the delete confirmation is asked unless Database.Connections is null.
		/// </summary>
		internal static async Task<bool> ReloadConnections(IList<Connection> items = null)
		{
			if (items == null)
				items = Database.Connections;
			return await reloadConnections(items);
		}

		static async Task<bool> reloadConnections(IList<Connection> items)
		{
			if (reloadInProgress)
				return false;
			reloadInProgress = true;

			bool error = await WebServiceClient.ErrorIfNotConnected(true);

			// Stops when the device is not connected, or when a list was given and the user
			// declines the delete confirmation; a null list skips the prompt.
			if (error || (items != null && !await connectionRemoveMessage()))
			{
				reloadInProgress = false;
				Logger.AddMessageToLog("reloadConnections canceled");
				return false;
			}

			PortalConnections serverData;
			try
			{
				PopupMenu.ShowLoading(TranslateExtensions.translateDictKey("validating_msg"), false);
				DependencyService.Get<IFileManagement>().RemoveStoredFiles(true);
				// Stored files are removed before fetching; the request carries the current time
				// in yyyyMMddHHmmss form, passed through Database.Encrypt.
				serverData = await getPortalConnections(string.Empty, string.Empty, Database.Encrypt(DateTime.Now.ToString("yyyyMMddHHmmss")), true);
			}
			catch (Exception e)
			{
				Logger.AddErrorToLog(e);
				reloadInProgress = false;
				return false;
			}
			finally
			{
				// The loading popup is hidden whether the fetch succeeded or threw.
				PopupMenu.HideLoading();
			}

			// When checkConnections accepts the data, the given connections are deleted with bulk
			// table deletes and the server's connections are defined in their place; this is the
			// only path that returns true.
			if (checkConnections(serverData))
			{
				await DeleteAllDB(items, false);
				await defineConnections(serverData);
				reloadInProgress = false;
				return true;
			}
			else if (serverData != null && (serverData.Connections == null || serverData.Connections.Count == 0))
			{
				// A reply with a null or empty connection list resets the app: all stored
				// connections and files are removed, sync is released and the login page is shown.
				App.INSTANCE.ShowError("0 connections received", true);
				Logger.AddMessageToLog("Delete all DBs and reset app", false);
				await DeleteAllDB(Database.Connections, false);
				Sync.syncRelease(null);
				DependencyService.Get<IFileManagement>().RemoveStoredFiles(true);
				await App.INSTANCE.NavigateTo<LoginViewModel>();
			}
			else
			{
				// A null reply, or one that checkConnections rejects while it does carry
				// connections, only reports the failure and leaves local data unchanged.
				await App.INSTANCE.ShowErrorAndWait(Translate.getTranslation("reload_connection_failed"));
				Logger.AddMessageToLog("Connection VM: failed to reload connections");
			}
			reloadInProgress = false;
			return false;
		}



		public override string SearchText
		{
			get => _searchText;
			set
			{
				var old = _searchText;
				SetProperty(ref _searchText, value);
				// Skips the rebuild when the text goes from never set to empty, as on the first
				// search toggle; any other change filters the list, synchronously when the new
				// text is empty.
				if (old == null && string.IsNullOrEmpty(value))
					return;
				search(string.IsNullOrEmpty(value));
			}
		}
		void search(bool notAsyncSearch = false)
		{
			if (notAsyncSearch)
			{
				rebuildItems(notAsyncSearch);
				return;
			}
			// Debounce: the text is captured, and after 250 ms the list is rebuilt only if the
			// text is still the same, so typing 'abc' quickly rebuilds once, for 'abc'.
			Task.Run(async () =>
			{
				var tempSearchText = SearchText;
				await Task.Delay(250);
				if (tempSearchText.Equals(SearchText))
				{
					rebuildItems();
				}
			});
		}


		void rebuildItems(bool asyncSearch = false)
		{
			var terms = GetSearchTerms();
			{
				// Empty text restores the full list and clears the highlight on every item.
				if (string.IsNullOrEmpty(SearchText))
				{
					Items = allItems;
					foreach (var c in Items)
						c.UpdateFormattedText(SearchText, terms);
					return;
				}
				// Matching compares the lower-cased connection name with the search terms; matches
				// get highlighted text and form a new visible collection, while allItems stays
				// unchanged.
				var newItems = allItems?.Where(c => ListRecord.ContainsSearchText(terms, c?.Name?.ToLower()))?.ToList();

				foreach (var c in newItems)
					c.UpdateFormattedText(SearchText, terms);
				Items = new ObservableCollection<Connection>(newItems);
			}
		}
		public override ICommand ItemTappedCmd
		{
			get
			{
				// Created once and cached, so bindings always get the same command instance.
				return _itemTappedCommand ?? (_itemTappedCommand = new Command<Connection>(async (c) =>
				{
					await navigateToConnectionPage(c);
				}));
			}
		}
		async Task navigateToConnectionPage(Connection c)
		{
			if (c != null)
				await c.Connect();
		}


		static async Task<bool> connectionRemoveMessage()
		{
			return await App.INSTANCE.ShowWarningAndWait(Translate.getTranslation("data_delete_confirm_label"), buttonsMode: OkCancelMode.OkCancel);
		}

		public static async Task<bool> RemoveConnectionsCmd(IList<Connection> items, bool showLoading = false)
		{
			if (await connectionRemoveMessage())
			{
				if (showLoading)
					PopupMenu.ShowLoading(TranslateExtensions.translateDictKey("validating_msg"), false);
				await DeleteAllDB(items, false);
				return true;
			}
			Logger.AddMessageToLog("RemoveConnectionsCmd canceled");
			return false;
		}


		public static async Task<bool> DeleteAllDB(string customerCode, string userName, string companyCode)
		{
			Logger.AddMessageToLog("Blockmsg " + customerCode + " " + userName);
			var items = Database.GetConnectionsByCode(customerCode, userName, companyCode);
			if (items == null || items.Count == 0)
				return false;
			return await DeleteAllDB(items, true);
		}
		/// <summary>
		/// Returns true when any given connection was active, and in that case App.Cleanup runs
		/// before anything is deleted. With removeOneByOne false, no rows are deleted per
		/// connection; instead the Connection, Phones and ConnectionPages tables are emptied
		/// afterward.
		/// </summary>
		public static async Task<bool> DeleteAllDB(IList<Connection> items, bool removeOneByOne = true)
		{
			bool deleting_current = false;
			if (items.Any(c => c.IsActive))
				deleting_current = true;

			if (deleting_current)
				App.Cleanup();

			// Walks backward because deleteConnection may remove each item from the list when
			// removeOneByOne is set; the i < items.Count check stops the loop if the list becomes
			// shorter than the index.
			for (int i = items.Count - 1; i >= 0 && i < items.Count; i--)
			{
				await deleteConnection(items,items.ElementAt(i), false, removeOneByOne);
			}

			if (!removeOneByOne)
			{
				Database.ExecuteNonQuery("delete from Connection");
				Database.ExecuteNonQuery("delete from Phones");
				Database.ExecuteNonQuery("delete from ConnectionPages");
			}
			return deleting_current;
		}
		async static Task deleteConnection(IList<Connection> items, Connection c, bool showWarning = true, bool removeOneByOne = true)
		{
			// Proceeds without asking when no warning is requested or nothing is pending;
			// otherwise the user must confirm losing the pending changes.
			bool ok = !showWarning || !c.ChangesPending();
			if (!ok)
				ok = await App.INSTANCE.ShowWarningAndWait(TranslateExtensions.translateDictKey("pending_changes_warning"), buttonsMode: OkCancelMode.OkCancel);
			if (ok)
			{
				c.CloseConnection();
				c.DeleteDB();
				// The device account named after the connection is removed only if contact or
				// calendar sync was turned on for it.
				if (Preference.GetState(Calendar.AccountName(c.Name) + "SyncContacts") || Preference.GetState(Calendar.AccountName(c.Name) + "SyncCalendar"))
				{
					Contact.DeleteAccount(c.Name);
				}

				if (removeOneByOne)
				{
					// A failed row delete is logged, and the connection is still removed from the
					// list.
					try {
						Database.ExecuteNonQuery("delete from Connection where Id = ?", c.Id);
						Database.ExecuteNonQuery("delete from ConnectionCompanies where ConnectionId = ?", c.Id);
						Database.ExecuteNonQuery("delete from Phones where ConnectionName = ?", c.Name);
						Database.ExecuteNonQuery("delete from ConnectionPages where ConnectionName = ?", c.Name);
						Logger.AddMessageToLog("Database " + c.Id + " is deleted");
					} catch (Exception e)
					{
						Logger.AddErrorToLog(e);
					}
					items.Remove(c);
				}
			}
		}
		public static string GetIconText(string IconName)
		{
			return SystemIcons.GetIcon(IconName);
		}

		int countConnections()
		{
			// FirstOrDefault yields 0 if the query returns no row.
			return Database.ExecuteQuery(
					"select count(*) from Connection",
					typeof(int)
				).Select(res => (int)res[0]).FirstOrDefault();
		}
	}
}
