/*
 * Copies ERP task records for the active connection into a device calendar, which it gets through
 * the Xamarin.Forms DependencyService. SyncTasks needs calendar permission and a configured task
 * sync. It calls Init with the account name, title and a colour to get a calendar id. Then, inside
 * a transaction, it reads the device events and builds the ERP events. Events whose AppId appears
 * on both sides are updated in place when they differ and dropped from both lists; the device
 * events left over are deleted and the ERP events left over are inserted. CalendarEvent keeps its
 * DateTime values and its date and time strings in step through its setters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Plugin.Permissions.Abstractions;
using PriraLix.MobileErp.Models;
using PriraLix.MobileErp;
using Plugin.Permissions;
using Xamarin.Forms;
using System.Threading.Tasks;
using System.Globalization;
using Color = System.Drawing.Color;
using System.ComponentModel;
using System.Reflection;

namespace PriraLix.MobileErp
{
    public class Calendar
    {
        /// <summary>
        /// Used when the hamburger tint is empty or "ffffff"; CalendarID otherwise puts "ff" before
        /// the tint, so this value has the same eight-character form.
        /// </summary>
        private const string defaultColor = "ff4291f6";
        /// <summary>
        /// Sync needs an active, valid connection with a non-empty name, plus either at least one
        /// "Tasks" sync table or a page name for "Tasks"; a null sync-table list counts as zero.
        /// </summary>
        public static bool MaySync()
        {
            if (!Connection.IsActiveAndValid || string.IsNullOrEmpty(Connection.ActiveConnection.Name))
            {
                return false;
            }
            if ((BaseTable.GetSyncTables("Tasks")?.Count ?? 0) > 0)
            {
                return true;
            }
            if (!string.IsNullOrEmpty(BaseTable.GetPageName("Tasks")))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Returns false when permission is missing, sync is not allowed, or CalendarID yields no
        /// calendar or id; otherwise it returns whatever the platform delete reports for the
        /// account's calendar.
        /// </summary>
        public static async Task<bool> CalendarDelete()
        {
            string title = await CalendarTitle();
            if (title == null)
            {
                return false;
            }
            string calid;
            ICalendar cal = CalendarID(title, out calid);
            if (cal == null || string.IsNullOrEmpty(calid))
            {
                return false;
            }
            return cal.CalendarDelete(calid);
        }

        /// <summary>
        /// Returns null only when CalendarTitle does (no permission or sync not allowed); in every
        /// other case, including skipped or failed syncs, it returns the title. When sdtables is
        /// given, the sync runs only if one of those tables is a Tasks sync table.
        /// </summary>
        public static async Task<string> SyncTasks(List<Models.Table> sdtables = null)
        {
            string calid;
            string title = await CalendarTitle();
            if (title == null)
            {
                return null;
            }
            if (sdtables != null)
            {
                List<BaseTable> syncTables = BaseTable.GetSyncTables("Tasks");
                // With no configured sync tables, the Tasks table itself is the one whose name is
                // matched against sdtables.
                if (syncTables.Count == 0)
                {
                    syncTables.Add(BaseTable.GetTable("Tasks"));
                }
                List<string> names = syncTables.Select((tt) => tt.Name).ToList();
                if (!sdtables.Any((t) => names.Contains(t?.Name)))
                {
                    return title;
                }
            }
            ICalendar cal = CalendarID(title, out calid);
            if (cal == null || string.IsNullOrEmpty(calid))
            {
                return title;
            }
            // Errors inside the transaction are logged and swallowed, so the caller still receives
            // the title after a failed sync.
            Connection.ActiveConnection.RunInTransaction(() =>
            {
                try
                {
                    List<CalendarEvent> devicelist = cal.GetEvents(calid);
                    // A null device list stops the sync with nothing changed, while an empty list
                    // goes on and inserts every ERP event.
                    if (devicelist == null)
                    {
                        return;
                    }
                    List<CalendarEvent> erplist = getTasks();
                    bool needUpdate = erplist != null && erplist.Count > 0;
                    bool needRemove = devicelist != null && devicelist.Count > 0;
                    // findMatch takes matched events out of both lists. For example, ERP events A
                    // and B and device events A and C leave A updated only if it differs, C
                    // deleted and B inserted.
                    if (needUpdate && needRemove)
                    {
                        findMatch(cal, calid, erplist, devicelist);
                    }
                    if (needRemove)
                    {
                        foreach (CalendarEvent ev in devicelist)
                        {
                            cal.EventDelete(calid, ev.Id);
                        }
                    }
                    if (needUpdate)
                    {
                        foreach (CalendarEvent ev in erplist)
                        {
                            cal.EventInsert(calid, ev);
                        }
                    }
                }
                catch (System.Exception e)
                {
                    Logger.AddErrorToLog(e);
                }
            });
            return title;
        }
        /// <summary>
        /// An explicit name wins; otherwise the active connection's name is used, and null comes
        /// back when there is no connection or its name is empty.
        /// </summary>
        public static string AccountName(string connectionName = null)
        {
            if (connectionName != null)
            {
                return connectionName;
            }
            if (Connection.ActiveConnection == null || string.IsNullOrEmpty(Connection.ActiveConnection.Name))
            {
                return null;
            }
            return Connection.ActiveConnection.Name;
        }
        /// <summary>
        /// Only checks the current calendar permission status and does not ask for it; a null
        /// result is what callers treat as "do nothing".
        /// </summary>
        private static async Task<string> CalendarTitle()
        {
            PermissionStatus status = await CrossPermissions.Current.CheckPermissionStatusAsync(Plugin.Permissions.Abstractions.Permission.Calendar);
            if (status != PermissionStatus.Granted)
            {
                return null;
            }
            if (!MaySync())
            {
                return null;
            }
            return AccountName();
        }
        /// <summary>
        /// The out id is set to null up front so every return path assigns it. A missing platform
        /// service, an empty id from Init, or any exception (which is logged) all return null.
        /// </summary>
        private static ICalendar CalendarID(string title, out string calid)
        {
            calid = null;
            try
            {
                ICalendar cal = DependencyService.Get<ICalendar>();
                if (cal == null)
                {
                    return null;
                }
                string colorStr = Connection.HamburgerTintColor;
                // For example, a tint of "1a2b3c" becomes "ff1a2b3c", while "" or "FFFFFF"
                // (compared case-insensitively) falls back to defaultColor.
                if (string.IsNullOrEmpty(colorStr) || colorStr.ToLower().Equals("ffffff"))
                {
                    colorStr = defaultColor;
                }
                else
                {
                    colorStr = "ff" + colorStr;
                }
                calid = cal.Init(AccountName(), title, colorStr);
                if (string.IsNullOrEmpty(calid))
                {
                    return null;
                }
                return cal;
            }
            catch (System.Exception ex)
            {
                Logger.AddErrorToLog(ex);
            }
            return null;
        }
        /// <summary>
        /// Pairs ERP and device events by AppId. Events with an empty AppId, and any later event
        /// repeating an AppId, take no part in pairing, so they stay in their lists for the caller
        /// to delete or insert. List.Remove compares with the IEquatable Equals below, so it
        /// removes the first element equal in content to the paired event.
        /// </summary>
        private static void findMatch(ICalendar cal, string calid, List<CalendarEvent> erplist, List<CalendarEvent> devicelist)
        {
            Dictionary<string, CalendarEvent> erpDict = new Dictionary<string, CalendarEvent>();
            foreach (CalendarEvent calev in erplist)
            {
                if (string.IsNullOrEmpty(calev.AppId))
                {
                    continue;
                }
                else if (erpDict.ContainsKey(calev.AppId))
                {
                    continue;
                }
                erpDict[calev.AppId] = calev;
            }
            Dictionary<string, CalendarEvent> deviceDict = new Dictionary<string, CalendarEvent>();
            foreach (CalendarEvent calev in devicelist)
            {
                if (string.IsNullOrEmpty(calev.AppId))
                {
                    continue;
                }
                else if (deviceDict.ContainsKey(calev.AppId))
                {
                    continue;
                }
                deviceDict[calev.AppId] = calev;
            }
            // Only the lists are changed inside this loop, not the dictionaries being enumerated.
            foreach (string ind in erpDict.Keys)
            {
                if (!deviceDict.ContainsKey(ind))
                {
                    continue;
                }
                CalendarEvent erpce = erpDict[ind];
                CalendarEvent deviceec = deviceDict[ind];
                // The device event is updated through its own device Id, with the ERP event's
                // content.
                if (!erpce.Equals(deviceec))
                {
                    cal.EventUpdate(calid, deviceec.Id, erpce);
                }
                erplist.Remove(erpce);
                devicelist.Remove(deviceec);
            }
        }

        /// <summary>
        /// Builds ERP events from each Tasks sync command that fetches entities, or from a default
        /// command when none is configured; other command types are skipped.
        /// </summary>
        private static List<CalendarEvent> getTasks()
        {
            List<string> cmds = BaseTable.GetSyncTables("Tasks")
                .Select(t => t.SyncCommand).ToList();
            if (cmds.Count == 0)
            {
                cmds.Add("defaultTaskCmd");
            }
            // OrderBy is stable, so only "SyncCalendar" moves: ["SyncCalendar","A","B"] becomes
            // ["A","B","SyncCalendar"].
            cmds = cmds.OrderBy(c => c.Equals("SyncCalendar") ? 2 : 1).ToList();

            List<CalendarEvent> evlist = new List<CalendarEvent>();
            // linksDict and hashCommands are shared across all commands, so link building and
            // duplicate detection span the whole run.
            Dictionary<string, string> linksDict = new Dictionary<string, string>();
            HashSet<string> hashCommands = new HashSet<string> { };

            foreach (var command in cmds)
            {
                SyncCommand sc;
                if (command.Equals("defaultTaskCmd"))
                {
                    sc = new SyncCommand(false);
                }
                else
                {
                    sc = new SyncCommand(command);
                }
                if (sc.CmdType != CommandType.GetEntities)
                {
                    continue;
                }

                List<CalendarEvent> events = sc.GetEntities<CalendarEvent>();
                // When a command maps a column named "SyncCalendar", each entity keeps its own
                // SyncCalendar value; otherwise every event from that command is marked for sync.
                bool isNotCalendar = sc.Items.Any(i => i.FromCol.Equals("SyncCalendar"));
                foreach (CalendarEvent tsk in events)
                {
                    tsk.PageName = sc.TargetEntityName;
                    tsk.ConnectionName = Connection.ActiveConnection.Name;
                    // AppId is the key findMatch pairs on between syncs; connection "main", page
                    // "TASKS" and key "42" give "main@TASKS@42".
                    tsk.AppId = tsk.ConnectionName + "@" + tsk.PageName + "@" + tsk.PrimaryKey;
                    // A missing start takes the end, and a missing end then takes the start; when
                    // both are missing both stay MinValue and the filter below drops the event.
                    if (tsk.FromDate == System.DateTime.MinValue)
                    {
                        tsk.FromDate = tsk.ToDate;
                    }
                    if (tsk.ToDate == System.DateTime.MinValue)
                    {
                        tsk.ToDate = tsk.FromDate;
                    }
                    string newUrl;
                    string startLinkFrom;
                    // BuildDescription also returns the rewritten URL and the startLinkFrom key
                    // used for duplicate detection below.
                    tsk.Description = sc.BuildDescription(tsk.PrimaryKey, tsk.Url, linksDict, out newUrl, out startLinkFrom);
                    tsk.Url = newUrl;
                    if (!isNotCalendar)
                    {
                        tsk.SyncCalendar = true;
                    }
                    string flag = tsk.AutoFlag != null ? tsk.AutoFlag.Trim() : string.Empty;
                    // The first event seen for a startLinkFrom value keeps its flag; a later one
                    // with the same value and AutoFlag "Y" (after trimming) is not synced.
                    if (hashCommands.Contains(startLinkFrom) && flag.Equals("Y"))
                    {
                        tsk.SyncCalendar = false;
                    }
                    hashCommands.Add(startLinkFrom);
                }
                // Keeps only events marked for sync that have at least one date after MinValue.
                evlist.AddRange(events.Where(tsk => tsk.SyncCalendar && ((tsk.FromDate > System.DateTime.MinValue) || (tsk.ToDate > System.DateTime.MinValue))));
            }
            return evlist;
        }

        /// <summary>
        /// Stores start and end both as DateTime and as separate date and time strings, and each
        /// setter refreshes the other form.
        /// </summary>
        public class CalendarEvent : IEquatable<CalendarEvent>
        {
            private string _date;
            private string _startTime;
            private string _tillDate;
            private string _endTime;
            private System.DateTime _fromDate;
            private System.DateTime _toDate;

            public string Id { get; set; }
            public string AppId { get; set; }
            public string Subject { get; set; }
            public string Location { get; set; }
            public string Description { get; set; }
            public string Url { get; set; }

            public string PrimaryKey { get; set; }

            public string ConnectionName { get; set; }
            public string PageName { get; set; }
            public string CustomerNo { get; set; }
            public string CustomerName { get; set; }
            public string ContactName { get; set; }
            public string CellPhone { get; set; }
            public string TaskNo { get; set; }
            public string AutoFlag { get; set; }
            /// <summary>
            /// After refreshing the start strings, the end is recomputed from the string fields, so
            /// with TillDate and EndTime empty the end follows the new start.
            /// </summary>
            public System.DateTime FromDate
            {
                get
                {
                    return _fromDate;
                }
                set
                {
                    _fromDate = value;
                    setByDate(_fromDate, out _date, out _startTime);
                    setToDate();
                }
            }
            /// <summary>
            /// Only the end strings are refreshed; the start is left alone.
            /// </summary>
            public System.DateTime ToDate
            {
                get
                {
                    return _toDate;
                }
                set
                {
                    _toDate = value;
                    setByDate(_toDate, out _tillDate, out _endTime);
                }
            }

            /// <summary>
            /// Date and StartTime each reparse the start from both strings, so setting Date first
            /// parses it at midnight until StartTime is set.
            /// </summary>
            public string Date
            {
                get { return _date; }
                set
                {
                    _date = value;
                    setDate(_date, _startTime, out _fromDate);
                    setToDate();
                }
            }
            public string StartTime
            {
                get { return _startTime; }
                set
                {
                    _startTime = value;
                    setDate(_date, _startTime, out _fromDate);
                    setToDate();
                }
            }
            public string TillDate
            {
                get { return _tillDate; }
                set
                {
                    _tillDate = value;
                    setToDate();
                }
            }
            public string EndTime
            {
                get { return _endTime; }
                set
                {
                    _endTime = value;
                    setToDate();
                }
            }

            public bool SyncCalendar { get; set; }
            /// <summary>
            /// An empty TillDate falls back to Date, and an empty or "00:00:00" EndTime falls back
            /// to StartTime; for example, StartTime "09:30:00" with EndTime "00:00:00" ends at
            /// 09:30:00.
            /// </summary>
            private void setToDate()
            {
                setDate((string.IsNullOrEmpty(_tillDate) ? _date : _tillDate),
                    (string.IsNullOrEmpty(_endTime) || _endTime.Equals("00:00:00") ? _startTime : _endTime), out _toDate);
            }
            /// <summary>
            /// An empty date yields MinValue and an empty time means midnight; ParseExact uses the
            /// invariant culture and throws FormatException when the text does not match the
            /// DateAndTime format.
            /// </summary>
            private void setDate(string date, string time, out System.DateTime dateTime)
            {
                if (string.IsNullOrEmpty(date))
                {
                    dateTime = System.DateTime.MinValue;
                    return;
                }
                if (string.IsNullOrEmpty(time))
                {
                    time = "00:00:00";
                }
                string dateStr = date + " " + time;
                dateTime = System.DateTime.ParseExact(dateStr,
                    ColType.DateAndTime.DateFormat(false), CultureInfo.InvariantCulture);
            }
            /// <summary>
            /// Takes the first ten characters as the date and eight from index 11 as the time, so a
            /// non-empty formatted string must have at least nineteen characters; an empty one
            /// clears both parts.
            /// </summary>
            private void setByDate(System.DateTime dateTime, out string date, out string time)
            {
                string str = ColType.DateAndTime.ToString(dateTime, 0);
                if (string.IsNullOrEmpty(str))
                {
                    date = time = string.Empty;
                    return;
                }
                date = str.Substring(0, 10);
                time = str.Substring(11, 8);
            }
            /// <summary>
            /// Builds a custom-scheme link from the page's URL id, TaskNo and the connection's
            /// IdToRunFromURL, e.g. page id "P", task "7" and id "X" give "...priform#P:7:X".
            /// </summary>
            private string hyperLink()
            {
                string pageID = BaseTable.PageUrlId(PageName);
                string idToRun = TaskNo;
                string priUrl = $"priform#{pageID}:{idToRun}:" + Connection.ActiveConnection.IdToRunFromURL;
                return "priority://" + priUrl;
            }

            #region IEquatable<CalendarEvent>
            /// <summary>
            /// Compares only the synced content: Subject, Location, Description, PrimaryKey, both
            /// dates and AppId. Id, Url and the customer fields are ignored, so a device copy with
            /// its own Id can still equal its ERP source.
            /// </summary>
            public bool Equals(CalendarEvent other)
            {
                if (other == null)
                {
                    return false;
                }
                if (!string.Equals(Subject, other.Subject))
                {
                    return false;
                }
                if (!string.Equals(Location, other.Location))
                {
                    return false;
                }
                if (!string.Equals(Description, other.Description))
                {
                    return false;
                }
                if (!string.Equals(PrimaryKey, other.PrimaryKey))
                {
                    return false;
                }
                if (!(FromDate == other.FromDate))
                {
                    return false;
                }
                if (!(ToDate == other.ToDate))
                {
                    return false;
                }
                if (!string.Equals(AppId, other.AppId))
                {
                    return false;
                }
                return true;
            }
            #endregion
        }
    }
}
