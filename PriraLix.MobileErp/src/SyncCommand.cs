/*
 * A command whose items map columns of its base table to properties, used for syncing contacts and
 * calendar tasks. The isContacts constructor fills the items from a fixed field list. GetEntities
 * turns those items into a select over the base table and fills new T instances by position,
 * putting the primary key into a PrimaryKey property. SubstituteValues replaces item sources with
 * values from a contact picked on the device. BuildDescription loads one target record and returns
 * a text summary of its summarized fields, plus a link url and a task id through out parameters.
 */
using PriraLix.MobileErp.Models;
using PriraLix.MobileErp.Models.DataModel;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace PriraLix.MobileErp
{
    public class SyncCommand : Command
    {
        /// <summary>
        /// A leading "+" marks a field whose item gets Summarize set to true; "-" gives false. The
        /// sign is stripped before use, so "+TaskNo" becomes an item mapping TaskNo to TaskNo with
        /// Summarize true.
        /// </summary>
        private static readonly string[] calendarFields = { "-Subject", "+TaskNo", "-Date", "-TillDate", "+CustomerNo", "+CustomerName", "+ContactName", "+CellPhone", "-StartTime", "-EndTime", "-Location", "-SyncCalendar", "-AutoFlag" };
        /// <summary>
        /// Contact names are used unchanged, except that Organization is mapped to the CustomerName
        /// column.
        /// </summary>
        private static readonly string[] contactFields = { "LastName", "FirstName", "ContactName", "PhoneNum", "CellPhone", "OfficePhone", "AssistantPhone", "HomePhone", "Email", "Organization", "JobTitle", "Address", "City", "Country" };
        /// <summary>
        /// Created on the first BuildDescription call and reused by later calls.
        /// </summary>
        private Page targetPage;

        public SyncCommand(string name) : base(name, false, null, null)
        {
        }

        /// <summary>
        /// If the base constructor leaves Title empty, it returns early, so CmdType and Items are
        /// left as the base set them.
        /// </summary>
        public SyncCommand(bool isContacts) : base((isContacts ? "NewContact" : "NewTask"), false, null, null)
        {
            if (string.IsNullOrEmpty(this.Title))
                return;
            CmdType = CommandType.Sync;
            if (isContacts)
            {
                foreach (string fld in contactFields)
                {
                    this.Items.Add(new CommandItem()
                    {
                        ToCol = fld.Equals("Organization") ? "CustomerName" : fld,
                        FromCol = fld,
                        Name = Name
                    });
                }
            }
            else
            {
                foreach (string fld in calendarFields)
                {
                    string s = fld.Substring(1);
                    bool sum = fld[0].Equals('+');

                    // Skips a calendar field when an item already maps that column to itself, so
                    // items already present are not added twice.
                    if (Items.Exists(i => (i.ToCol?.Equals(s) ?? false) && (i.FromCol?.Equals(s) ?? false)))
                    {
                        continue;
                    }
                    this.Items.Add(new CommandItem()
                    {
                        ToCol = s,
                        FromCol = s,
                        Name = Name,
                        Summarize = sum,
                    });
                }
            }
        }
        public List<T> GetEntities<T>(string pkValue = null) where T : new()
        {
            List<T> list = new List<T>();
            bool hasAutoFlag = Items.Where(i => i.ToCol.Equals("AutoFlag")).FirstOrDefault() != null;
            if(!hasAutoFlag)
            {
                // When the table has an AutoFlag column but no item maps it, an AutoFlag item is
                // added here. That item is added to Items itself, so later calls will find it.
                var autoFlagColumn = BaseTable.GetTable(BaseTableName)?.Columns?.Where(c => "AutoFlag".Equals(c.Name)).FirstOrDefault();
                if(autoFlagColumn != null)
                {
                    Items.Add(new CommandItem() { FromCol = "AutoFlag", ToCol = "AutoFlag", Name = Name, Expr = "", Summarize = true });
                    hasAutoFlag = true;
                }
            }
            List<Column> tableCols = BaseTable.GetTable(BaseTableName).Columns;
            Column pkColumn = tableCols.FirstOrDefault(cc => cc.IsPK);
            if (pkColumn == null)
            { return list; }
            // Keeps the writable public instance properties of T whose name is some item's FromCol
            // and whose item's ToCol is a real table column. They are sorted by name.
            List<PropertyInfo> props = typeof(T).GetRuntimeProperties().Where(p => p.CanRead && p.CanWrite && p.SetMethod != null && !p.SetMethod.IsStatic && p.SetMethod.IsPublic && Items.Any(i => i.FromCol.Equals(p.Name) && tableCols.Any(c => c.Name.Equals(i.ToCol)))).OrderBy(p => p.Name).ToList();

            // Sorted by FromCol, the same name order as props. This lets the fill loop below match
            // the i-th selected column to props[i].
            var mappedItems = Items.Where(i => !string.IsNullOrEmpty(i.FromCol) && !string.IsNullOrEmpty(i.ToCol) && props.Any(p => p.Name.Equals(i.FromCol))).OrderBy(i => i.FromCol);

            // The primary key column is always selected last. For example, mapped items Date and
            // Subject on table Tasks with key K give "select Date,Subject, K from Tasks ".
            string exec = "select " + string.Join(",", mappedItems.Select(i => i.ToCol)) + ", " + pkColumn.Name + " from " + BaseTableName + " ";
            List<object> args = new List<object>();
            if (!string.IsNullOrEmpty(pkValue))
            {
                exec += "where " + pkColumn.Name + " = ?";
                args.Add(pkValue);
            }
            // Ordering by AutoFlag is added only when AutoFlag is actually among the selected
            // columns.
            if (hasAutoFlag)
                if (mappedItems.Where(q => q.FromCol.Equals("AutoFlag")).FirstOrDefault() != null)
                    exec += " order by AutoFlag";

            // The argument array ends up as the optional key value followed by one C# type per
            // selected column, with string for the trailing key column. This is the same layout
            // TextPage uses for its query.
            IEnumerable<Type> cols = mappedItems.Select(i =>
              Models.ColTypeExtensions.CSharpType(tableCols.FirstOrDefault(c => c.Name.Equals(i.ToCol)).Type)).Concat(new[] { typeof(string) });
            args.AddRange(cols);
            // T must expose a PrimaryKey property. Without one, an empty list is returned before
            // any query runs.
            PropertyInfo pp = typeof(T).GetRuntimeProperty("PrimaryKey");
            if (pp == null)
                return list;
            var rows = Connection.ActiveConnection.ExecuteQuery(exec, args.ToArray());
            foreach (List<object> odata in rows)
            {
                T te = new T();
                // Every column except the last fills props in order. A null becomes an empty
                // string, and a non-string value is turned into text when the property is a
                // string.
                for (int i = 0; i < odata.Count - 1; i++)
                {
                    object v = odata[i];
                    if (v == null) { v = string.Empty; }
                    if (props[i].PropertyType.Equals(typeof(string)) && !(v is string))
                        v = v.ToString();
                    props[i].SetValue(te, v);
                }
                pp.SetValue(te, odata[odata.Count - 1]);
                list.Add(te);
            }

            return list;
        }

        /// <summary>
        /// Returns true only when items is non-null, the table is Contacts, the platform is
        /// Android, and the user picks a contact. Otherwise it returns false and changes nothing.
        /// </summary>
        public static async Task<bool> SubstituteValues(List<CommandItem> items, string tableName)
        {
            if (items != null)
                if (tableName?.Equals("Contacts") ?? false)
                {
                    if(Device.RuntimePlatform != Device.Android)
                    {
                        return false;
                    }
                    Contact c = await DependencyService.Get<IContacts>(DependencyFetchTarget.GlobalInstance).PickContact();
                    if (c == null)
                    {
                        return false;
                    }
                    IEnumerable<PropertyInfo> props = typeof(Contact).GetRuntimeProperties();
                    // For each writable Contact property named by some item's FromCol, the first
                    // item naming it is rewritten from the picked contact.
                    props?.Where(p => p != null && p.CanRead && p.CanWrite && p.SetMethod != null && !p.SetMethod.IsStatic && p.SetMethod.IsPublic && items.Any(i => i.FromCol.Equals(p.Name))).OrderBy(p => p.Name).ToList().ForEach(p =>
                    {
                        if (p != null)
                        {
                            CommandItem item = items.FirstOrDefault(i => i != null && (i.FromCol?.Equals(p.Name) ?? false));
                            if (item != null)
                            {
                                // The item loses its source column and instead carries the
                                // contact's value as text in Expr, or an empty string when the
                                // value is null.
                                item.FromCol = string.Empty;
                                var val2 = p.GetValue(c);
                                if (val2 != null)
                                {
                                    item.Expr = val2.ToString();
                                }
                                else
                                {
                                    item.Expr = String.Empty;
                                }
                            }
                        }
                    });
                    return true;
                }
            return false;
        }

        /// <summary>
        /// The url and taskid out parameters start empty. The record with key pk is loaded into a
        /// PageRecord of the target entity, and each summarized field with a value becomes one
        /// "Title: value" line.
        /// </summary>
        internal string BuildDescription(string pk, string urlid, Dictionary<string, string> titles, out string url, out string taskid)
        {
            url = string.Empty;
            taskid = string.Empty;
            if (targetPage == null)
            {
                targetPage = new Page(TargetEntityName, false, null);
            }

            if (targetPage == null)
            { return string.Empty; }
            StringBuilder s = new StringBuilder();
            PageRecord pr = new PageRecord(targetPage);
            pr.PK.AssignValue(pk);
            pr.Refresh();
            Field idField = pr.Fields?.FirstOrDefault(f => f.IsId);
            // The key itself is used as the id when the record has no id field or its display text
            // is empty.
            string id = pk;
            if ((idField != null) && !string.IsNullOrEmpty(idField.DisplayText))
            {
                id = idField.DisplayText;
            }
            taskid = BaseTable.PageUrlId(TargetEntityName) + ":" + id;
            url = "priority:" + ((Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS) ? "//" : "") + "priform#" + BaseTable.PageUrlId(TargetEntityName) + ":" + id + ":" + Connection.ActiveConnection.IdToRunFromURL;
            foreach (CommandItem cmditem in Items.Where(i => i.Summarize))
            {
                // Summarize items without a matching field are skipped.
                Field f = pr.Fields?.FirstOrDefault(fld => fld.ColumnName.Equals(cmditem.ToCol));
                if (f == null)
                    continue;
                string fv = f.DisplayText;
                // A field is written only when its value is non-empty and differs from its type's
                // default value. Summarized items whose column has no matching field were already
                // skipped above.
                if (f.FieldValue != null && !string.IsNullOrEmpty(f.FieldValue.ToString()) && !f.FieldValue.ToString().Equals(f.Type.defaultValue().ToString()))
                {
                    // On platforms other than iOS, the id field and CustomerNo are wrapped in HTML
                    // anchors. On iOS the plain text is kept.
                    if (f.IsId && Xamarin.Forms.Device.RuntimePlatform != Xamarin.Forms.Device.iOS)
                    {
                        fv = "<a href=\"" + url + "\">" + fv + "</a>";
                    }
                    if (f.ColumnName.Equals("CustomerNo") && Xamarin.Forms.Device.RuntimePlatform != Xamarin.Forms.Device.iOS)
                    {
                        string _url = "priority:priform#CUSTOMERS:" + fv + ":" + Connection.ActiveConnection.IdToRunFromURL;
                        fv = "<a href=\"" + _url + "\">" + fv + "</a>";
                    }
                    s.Append(f.Title + ": " + fv + "\n");
                }
            }
            // A urlid of the form "FORM:ID" replaces taskid. If a title is found for FORM, it also
            // replaces url and adds one more line.
            if (!string.IsNullOrEmpty(urlid) && urlid.Contains(":"))
            {
                taskid = urlid;
                string mid = urlid.Split(':')[1];
                string form = urlid.Split(':')[0];
                string formTitle = null;
                // When titles is null, no lookup happens, formTitle stays null, and the extra line
                // is skipped. Titles found through FindFormTitle are stored back in the dictionary
                // for later calls.
                if (titles != null)
                    if (titles.ContainsKey(form))
                    {
                        formTitle = titles[form];
                    }
                    else
                    {
                        formTitle = FindFormTitle(form);
                        if (!string.IsNullOrEmpty(formTitle))
                        {
                            titles[form] = formTitle;
                        }
                    }
                if (!string.IsNullOrEmpty(formTitle))
                {
                    url = "priority:" + ((Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS) ? "//" : "") + "priform#" + urlid + ":" + Connection.ActiveConnection.IdToRunFromURL;
                    string _midt = (((Xamarin.Forms.Device.RuntimePlatform != Xamarin.Forms.Device.iOS)) ? "<a href=\"" + url + "\">" + mid + "</a>" : mid);
                    s.Append(formTitle + ": " + _midt + "\n");
                }
            }
            return s.ToString();
        }
        /// <summary>
        /// Builds the page that the url id maps to and returns its title with braced text removed.
        /// For example, "Orders {X}" becomes "Orders". The greedy pattern removes everything from
        /// the first "{" to the last "}". Returns null when there is no page name or the title is
        /// empty.
        /// </summary>
        private string FindFormTitle(string form)
        {
            string others = BaseTable.GetPageFromUrlId(form);
            Page tp = null;
            if (!string.IsNullOrEmpty(others))
            {
                tp = new Page(others, CommandType.Form, null, null, PageType.CardView, false, null);
                if (tp != null && !string.IsNullOrEmpty(tp.Title))
                {
                    return new Regex(@"\{.*\}").Replace(tp.Title, string.Empty).Trim();
                }
            }
            return null;

        }
    }


}
