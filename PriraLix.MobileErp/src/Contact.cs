/*
 * Gathers contacts from configured sync commands, keeps a copy of each in the local table
 * EnsureSyncContacts, and passes them to the platform IContacts service resolved through
 * DependencyService, together with Calendar.AccountName(). AddAllContacts does a full rebuild from
 * every sync command, while SyncContacts only fetches contacts whose keys appear in rows of the
 * tables passed to it. The backup table is written before each handoff, and ContinueSyncIfStoped
 * later resends its rows marked ToSync. Deleting the account or its contacts clears that table
 * first. Every database step goes through Connection.ActiveConnection and is skipped when that
 * connection is not active and valid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PriraLix.MobileErp.Models;
using Xamarin.Forms;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;
using Plugin.Permissions;

namespace PriraLix.MobileErp
{
    public class Contact
    {
        /// <summary>
        /// Name under which the sync tables, the table schema and the page name for contacts are
        /// looked up in BaseTable.
        /// </summary>
        public const string ContactsTableName = "Contacts";

        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string ContactName { get; set; }
        public string PhoneNum { get; set; }
        public string CellPhone { get; set; }
        public string OfficePhone { get; set; }
        public string AssistantPhone { get; set; }
        public string HomePhone { get; set; }
        public string Email { get; set; }
        public string Organization { get; set; }
        public string JobTitle { get; set; }
        public string Address { get; set; }
        public string City { get; set; }
        public string Country { get; set; }
        public string Id { get; set; }
        public string PrimaryKey { get; set; }
        public string PageName { get; set; }
        public string ConnectionName { get; set; }
        public string CommandName { get; set; }
        public string CommandTitle { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Assigned inside this class only, when GetContactsFromTable rebuilds a contact from a
        /// backup row.
        /// </summary>
        public string Url { get; private set; }
        public bool ToSync { get; set; }

        /// <summary>
        /// Set by AddAllContacts to the number of contacts left after the ToSync filter, and reset
        /// to 0 by clearBackupTable; SyncContacts leaves it unchanged.
        /// </summary>
        public static int AllContactsCount { get; private set; }

        
        /// <summary>
        /// The backup rows are written before the platform call, so ContinueSyncIfStoped can resend
        /// them later. The result is only that of the platform AddContacts call.
        /// </summary>
        public static bool AddAllContacts()
        {
            var contacts = getAllContacts();
            AllContactsCount = contacts.Count;
            copyContactsToBackupTable(contacts);
            return DependencyService.Get<IContacts>().AddContacts(Calendar.AccountName(), contacts);
        }

        /// <summary>
        /// Uses the SyncCommand of each sync table of Contacts; with none configured, the sentinel
        /// "defaultContactCmd" stands for the default SyncCommand(true). Contacts returned by
        /// several commands are all kept, so the same contact can appear twice.
        /// </summary>
        internal static List<Contact> getAllContacts()
        {
            var cmds = BaseTable.GetSyncTables(ContactsTableName).Select(t => t.SyncCommand).ToList();
            if (cmds.Count == 0)
                cmds.Add("defaultContactCmd");

            var retval = new List<Contact>();
            foreach (var cmdName in cmds)
            {
                SyncCommand cmd;
                if (cmdName.Equals("defaultContactCmd"))
                    cmd = new SyncCommand(true);
                else
                    cmd = new SyncCommand(cmdName);

                // Commands of any other type add nothing and are skipped without notice.
                if (cmd.CmdType == CommandType.ExportPhonesToContact)
                {
                    var list = cmd.GetEntities<Contact>();
                    addDetails(cmd, list);
                    // The filter runs after addDetails, because addDetails may compute ToSync
                    // itself.
                    retval.AddRange(list.Where(contact => contact.ToSync));
                }
            }
            return retval;
        }

        /// <summary>
        /// Stamps each contact with the page, the connection and the next command, then builds Id.
        /// For example, connection "Main", page "CUST" and PrimaryKey "42" give "Main@CUST@42".
        /// </summary>
        private static void addDetails(SyncCommand cmd, List<Contact> cc)
        {
            // Checked once for the whole list. When the Contacts table has a ToSync column, the
            // value loaded by GetEntities is kept as it is.
            var toSyncCol = BaseTable.GetTable(ContactsTableName).Columns.Any(col => col.Name.Equals("ToSync"));
            Command nextCmd = null;
            // A single Command is built and shared by all contacts. Without NextCmd, CommandName
            // and CommandTitle keep whatever GetEntities set.
            if (!string.IsNullOrEmpty(cmd.NextCmd))
                nextCmd = new Command(cmd.NextCmd, false, null, null);

            foreach (var contact in cc)
            {
                contact.PageName = cmd.TargetEntityName;
                contact.ConnectionName = Connection.ActiveConnection.Name;
                if (nextCmd != null)
                {
                    contact.CommandName = nextCmd.Name;
                    contact.CommandTitle = nextCmd.Title;
                }

                contact.Id = contact.ConnectionName + "@" + contact.PageName + "@" + contact.PrimaryKey;
                // Without a ToSync column, a contact syncs only when it has some name and at least
                // one phone. For example, FirstName "Ann" with only an Email gives false, and
                // adding CellPhone gives true.
                if (!toSyncCol)
                    contact.ToSync = (!string.IsNullOrEmpty(contact.ContactName) || !string.IsNullOrEmpty(contact.LastName) || !string.IsNullOrEmpty(contact.FirstName))
                        && (!string.IsNullOrEmpty(contact.HomePhone) || !string.IsNullOrEmpty(contact.CellPhone) || !string.IsNullOrEmpty(contact.PhoneNum)
                        || !string.IsNullOrEmpty(contact.OfficePhone) || !string.IsNullOrEmpty(contact.AssistantPhone));
            }
        }

        /// <summary>
        /// With rebuild set, this delegates to AddAllContacts and ignores sdtable. Otherwise it
        /// handles each contacts sync table that has a same-named entry in sdtable, fetching
        /// contacts by each row's primary key value. Each table is backed up and sent on its own. A
        /// null sdtable returns true without doing anything.
        /// </summary>
        public static bool SyncContacts(bool rebuild, List<Models.Table> sdtable)
        {
            var retval = true;
            if (rebuild)
                return AddAllContacts();

            if (sdtable != null)
            {
                var tables = BaseTable.GetSyncTables(ContactsTableName);
                if (tables.Count == 0)
                    tables.Add(BaseTable.GetTable(ContactsTableName));

                foreach (var t in tables)
                {
                    var cons = new List<Contact>();
                    SyncCommand cmd;
                    if (string.IsNullOrEmpty(t.SyncCommand))
                        cmd = new SyncCommand(true);
                    else
                        cmd = new SyncCommand(t.SyncCommand);

                    // Tables are matched by an exact, case-sensitive name. With no match, cons
                    // stays empty but AddContacts is still called for this table.
                    var table = sdtable.FirstOrDefault(tbl => tbl.Name.Equals(t.Name));
                    if (table != null)
                    {
                        var pkcol = table.Columns.FirstOrDefault(c => c.IsPK);
                        if (pkcol != null)
                        {
                            // The position of the PK column selects the key value out of each
                            // row's RawData.
                            int index = table.Columns.IndexOf(pkcol);
                            foreach (var r in table.Rows)
                            {
                                var rr = cmd.GetEntities<Contact>(r.RawData[index]);
                                addDetails(cmd, rr);
                                cons.AddRange(rr.Where(contact => contact.ToSync));
                            }
                        }
                    }
                    // cons holds only the current table's contacts.
                    copyContactsToBackupTable(cons);
                    // AddContacts is evaluated before retval, so every table is still sent after
                    // an earlier failure. For example, false followed by true gives false overall.
                    retval = DependencyService.Get<IContacts>().AddContacts(Calendar.AccountName(), cons) && retval;
                }
            }
            return retval;
        }

        /// <summary>
        /// Sync is allowed only if four checks pass in order: a valid, named active connection; a
        /// SyncContacts column in StartCommands; a StartCommands row where that column is 1; and
        /// either contacts sync tables or a page name for Contacts.
        /// </summary>
        public static bool MaySync()
        {
            //check if connection is valid
            if (!Connection.IsActiveAndValid || string.IsNullOrEmpty(Connection.ActiveConnection.Name))
                return false;

            //check if StartCommands has "SyncContacts" column and its value is 1
            var startCmdTable = BaseTable.GetTable("StartCommands");
            // A missing StartCommands table yields false through the null-conditional operator.
            var col = startCmdTable?.Columns.Any(c => c.Name.Equals("SyncContacts")) ?? false;
            if (!col)
                return false;
            var dRows = Connection.ActiveConnection.ExecuteQuery("select 1 from StartCommands where SyncContacts = 1", typeof(int));
            if (!dRows.Any())
                return false;

            //check if PageName or Local Sync Tables exist
            if (BaseTable.GetSyncTables(ContactsTableName)?.Count > 0)
                return true;
            else
                return !string.IsNullOrEmpty(BaseTable.GetPageName(ContactsTableName));
        }

        /// <summary>
        /// Chooses the calendar or contacts permission and checks its current status. It asks the
        /// user only when that status is not Granted, and succeeds only if the requested permission
        /// comes back Granted.
        /// </summary>
        public async static Task<bool> AskPermission(bool isCalendar)
        {
            var perm = isCalendar ? Permission.Calendar : Permission.Contacts;

            var cs = await CrossPermissions.Current.CheckPermissionStatusAsync(perm);
            if (cs != PermissionStatus.Granted)
            {
                var results = await CrossPermissions.Current.RequestPermissionsAsync(perm);
                if (results.FirstOrDefault().Value != PermissionStatus.Granted)
                    return false;
            }
            return true;
        }

        public static bool AddAccount(string name)
        {
            return DependencyService.Get<IContacts>().AddAccount(name);
        }

        /// <summary>
        /// The backup is cleared before the account goes, so ContinueSyncIfStoped finds nothing to
        /// resend.
        /// </summary>
        public static bool DeleteAccount(string name)
        {
            clearBackupTable();
            return DependencyService.Get<IContacts>().DeleteAccount(name);
        }

        public static bool DeleteContacts(string accountName)
        {
            clearBackupTable();
            return DependencyService.Get<IContacts>().DeleteContacts(accountName);
        }

        /// <summary>
        /// This check is repeated per contact in insertDeleteContactBackup. An empty or null list
        /// writes nothing.
        /// </summary>
        private static void copyContactsToBackupTable(List<Contact> contacts)
        {
            if (!Connection.IsActiveAndValid)
                return;

            insertDeleteContactsBackup(contacts, true);
        }

        /// <summary>
        /// Both overloads run the same statement, here against the active connection. "if not
        /// exists" makes repeated calls harmless, and PrimaryKey is the key that "insert or
        /// replace" overwrites on.
        /// </summary>
        internal static void CreateBackupTable()
        {
            if (!Connection.IsActiveAndValid)
                return;

            Connection.ActiveConnection.ExecuteNonQuery("create table if not exists \"EnsureSyncContacts\""
                + "(\"PrimaryKey\" varchar primary key not null,\"FirstName\" varchar ,"
                + "\"LastName\" varchar, \"ContactName\" varchar, \"PhoneNum\" varchar, \"CellPhone\" varchar, "
                + "\"OfficePhone\" varchar, \"AssistantPhone\" varchar, \"HomePhone\" varchar, \"Email\" varchar, "
                + "\"Organization\" varchar, \"JobTitle\" varchar, \"Address\" varchar, \"City\" varchar, \"Country\" varchar, "
                + "\"Id\" varchar, \"PageName\" varchar,  \"ConnectionName\" varchar, \"CommandName\" varchar, \"CommandTitle\" varchar, "
                + "\"Description\" varchar, \"Url\" varchar, \"ToSync\" bollint)");
        }
        /// <summary>
        /// Targets the given connection instead of the active one; a null connection is ignored.
        /// </summary>
        internal static void CreateBackupTable(Connection c)
        {
            if(c == null)
                return;

            c.ExecuteNonQuery("create table if not exists \"EnsureSyncContacts\""
                + "(\"PrimaryKey\" varchar primary key not null,\"FirstName\" varchar ,"
                + "\"LastName\" varchar, \"ContactName\" varchar, \"PhoneNum\" varchar, \"CellPhone\" varchar, "
                + "\"OfficePhone\" varchar, \"AssistantPhone\" varchar, \"HomePhone\" varchar, \"Email\" varchar, "
                + "\"Organization\" varchar, \"JobTitle\" varchar, \"Address\" varchar, \"City\" varchar, \"Country\" varchar, "
                + "\"Id\" varchar, \"PageName\" varchar,  \"ConnectionName\" varchar, \"CommandName\" varchar, \"CommandTitle\" varchar, "
                + "\"Description\" varchar, \"Url\" varchar, \"ToSync\" bollint)");
        }

        /// <summary>
        /// Resets AllContactsCount, then deletes all backup rows with app messages suppressed.
        /// Errors are logged and never rethrown, and the finally block turns messages back on.
        /// </summary>
        private static void clearBackupTable()
        {
            if (!Connection.IsActiveAndValid) return;

            AllContactsCount = 0;
            try
            {
                App.INSTANCE.EnableShowMessage(false);
                Connection.ActiveConnection.ExecuteNonQuery("delete from EnsureSyncContacts");
            }
            catch (Exception ex)
            {
                Logger.AddErrorToLog(ex);
            }
            finally
            {
                if(App.INSTANCE != null)
                    App.INSTANCE.EnableShowMessage(true);
            }
        }

        /// <summary>
        /// The column order must match the argument order in insertDeleteContactBackup. Inserting a
        /// PrimaryKey that is already stored replaces the whole row.
        /// </summary>
        const string insertContactsBackupQuery = "insert or replace into EnsureSyncContacts (" +
            "PrimaryKey," +
            "FirstName, " +
            "LastName, "+
            "ContactName, "+
            "PhoneNum, "+
            "CellPhone, "+
            "OfficePhone, "+
            "AssistantPhone, "+
            "HomePhone, "+
            "Email, "+
            "Organization, "+
            "JobTitle, "+
            "Address, "+
            "City, "+
            "Country " +
            ", Id, " +
            "PageName,  " +
            "ConnectionName, " +
            "CommandName, " +
            "CommandTitle, " +
            "Description, " +
            "Url, " +
            "ToSync) " +
            "values (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)";
        const string deleteContactsBackupQuery = "delete from EnsureSyncContacts where PrimaryKey = ?";

        /// <summary>
        /// The message goes out even when the list is null or empty, with a new object as sender.
        /// </summary>
        public static void DeleteContactsFromBackup(List<Contact> list)
        {
            insertDeleteContactsBackup(list, false);
            MessagingCenter.Send<object>(new object(), "SendContactsSyncEventName");
        }

        /// <summary>
        /// Unlike the list variant, this sends no MessagingCenter message.
        /// </summary>
        public static void DeleteContactFromBackup(Contact contact)
        {
            insertDeleteContactBackup(contact, false);
        }

        public static void InsertContactsToBackup(List<Contact> list)
        {
            insertDeleteContactsBackup(list, true);
        }

        private static void insertDeleteContactsBackup(List<Contact> list, bool insert)
        {
            if (list == null || list.Count == 0) return;

            foreach (var c in list)
                insertDeleteContactBackup(c, insert);
        }

        /// <summary>
        /// Writes one contact as a single statement. Nothing happens for a null contact or without
        /// a valid connection, and a delete only needs PrimaryKey.
        /// </summary>
        private static void insertDeleteContactBackup(Contact c, bool insert)
        {
            if (c == null || !Connection.IsActiveAndValid) return;

            if (insert)
            {
                Connection.ActiveConnection.ExecuteNonQuery(insertContactsBackupQuery, c.PrimaryKey, c.FirstName,
                                c.LastName,
                                c.ContactName,
                                c.PhoneNum,
                                c.CellPhone,
                                c.OfficePhone,
                                c.AssistantPhone,
                                c.HomePhone,
                                c.Email,
                                c.Organization,
                                c.JobTitle,
                                c.Address,
                                c.City,
                                c.Country,
                                c.Id,
                                c.PageName,
                                c.ConnectionName,
                                c.CommandName,
                                c.CommandTitle,
                                c.Description,
                                c.Url,
                                c.ToSync);
            }
            else
                Connection.ActiveConnection.ExecuteNonQuery(deleteContactsBackupQuery, c.PrimaryKey);
        }

        /// <summary>
        /// Resends the backup rows marked ToSync. Without a valid connection, GetContactsFromTable
        /// returns null and nothing is sent.
        /// </summary>
        internal static void ContinueSyncIfStoped()
        {
            var toSyncContacts = GetContactsFromTable()?.Where(c => c != null && c.ToSync)?.ToList();
            if(toSyncContacts != null && toSyncContacts.Count > 0)
                DependencyService.Get<IContacts>().AddContacts(Calendar.AccountName(), toSyncContacts);
        }

        /// <summary>
        /// Returns null without a valid connection. The select order differs from the insert order,
        /// with PrimaryKey at index 15, and the indexes in the mapping below follow this select
        /// order.
        /// </summary>
        public static List<Contact> GetContactsFromTable()
        {
            if (!Connection.IsActiveAndValid)
                return null;

            var dRows = Connection.ActiveConnection.ExecuteQuery("select " +
                "FirstName, " +
                "LastName, " +
                "ContactName, " +
                "PhoneNum, " +
                "CellPhone, " +
                "OfficePhone, " +
                "AssistantPhone, " +
                "HomePhone, " +
                "Email, " +
                "Organization, " +
                "JobTitle, " +
                "Address, " +
                "City, " +
                "Country, " +
                "Id, " +
                "PrimaryKey, " +
                "PageName, " +
                "ConnectionName, " +
                "CommandName, " +
                "CommandTitle, " +
                "Description, " +
                "Url, " +
                "ToSync" +
                " from EnsureSyncContacts",
                typeof(string), typeof(string), typeof(string), typeof(string), typeof(string), typeof(string),
                typeof(string), typeof(string), typeof(string), typeof(string), typeof(string), typeof(string),
                typeof(string), typeof(string), typeof(string), typeof(string), typeof(string), typeof(string), typeof(string),
                typeof(string), typeof(string), typeof(string), typeof(bool));

            var rrr = dRows.ToList();
            // Each row is mapped by position. ToSync falls back to false whenever column 22 does
            // not come back as a bool.
            return dRows?.Select(c => new Contact
            {
                FirstName = c[0] as string,
                LastName = c[1] as string,
                ContactName = c[2] as string,
                PhoneNum = c[3] as string,
                CellPhone = c[4] as string,
                OfficePhone = c[5] as string,
                AssistantPhone = c[6] as string,
                HomePhone = c[7] as string,
                Email = c[8] as string,
                Organization = c[9] as string,
                JobTitle = c[10] as string,
                Address = c[11] as string,
                City = c[12] as string,
                Country = c[13] as string,
                Id = c[14] as string,
                PrimaryKey = c[15] as string,
                PageName = c[16] as string,
                ConnectionName = c[17] as string,
                CommandName = c[18] as string,
                CommandTitle = c[19] as string,
                Description = c[20] as string,
                Url = c[21] as string,
                ToSync = c[22] is bool? (bool)c[22] : false
            })?.ToList();
        }
    }
}
