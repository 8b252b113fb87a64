/*
 * Wraps one Change as a list item; in grouped lists this is the first change of a group, with the
 * whole group held in Items. The change's status, timestamp, message and row id become named
 * fields, and the status flags come from the wrapped change. Static helpers work on the Change
 * table of the active connection: they collect errors and pending and processing changes, delete
 * one change with its attached file, delete client-only changes and set a change's status.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PriraLix.MobileErp.Models;
using Xamarin.Forms;

namespace PriraLix.MobileErp
{
    public class ChangeRecord : ListRecord
    {
        Change myChange { get; set; }

        public override bool HasError => myChange.Status == Status.Error;
        public override Status RecordStatus => myChange.Status == Status.Pending ?
                                                    (myChange.PrimaryKey.StartsWith("\u2000New\u2001") ? 
                                                        Status.PendingNew : Status.PendingChange) 
                                                    : myChange.Status;

        public override bool HasPendingChange => myChange.Status == Status.Pending;
        public override bool HasItemMenu => true;

        /// <summary>
        /// A change also counts as deleted when its column is the page's deletion-marker column.
        /// </summary>
        public override bool IsDeleted => (Rec != null && Rec.IsDeleted) || (Rec != null && Rec.DeletionMarker != null && Rec.DeletionMarker.ColumnName != null && Rec.DeletionMarker.ColumnName.Equals(myChange.ColumnName));

        public List<PriraLix.MobileErp.Models.Change> Items { get; set; }

        public Page RecordPage { get; set; }
        public PageRecord Rec { get; set; }

        public ChangeRecord(RecordList list, Change c): base(list)
        {
            myChange = c;
            Init(c);
        }

        protected virtual void Init(Change c)
        {
            if (c == null)
                return;
            // The status is shown as an icon name: clock for pending, exclamation sign for error,
            // and ok mark for any other status.
            initValue("Status", c.Status == Status.Pending ? "clock" : (c.Status == Status.Error ? "exclamation_sign" : "ok_mark")); 
            initValue("Timestamp", c.Timestamp);
            initValue("Message", c.Message);
            initValue("PrimaryKey", c.RowId);
        }

        internal string Timestamp => FindField("Timestamp")?.Value?.ToString();

        public string Title { get { return FindField("Title")?.Value?.ToString(); } set { var fld = FindField("Title"); if(fld!=null)fld.Value = value; } }

        public void DeleteChange()
        {
            DeleteChange(myChange);
        }

        /// <summary>
        /// With reset true, the default, the connection's pending-change and error state is reset
        /// after the delete. With false, the reset is skipped and left to the caller.
        /// </summary>
        public static void DeleteChange(Change c, bool reset = true)
        {
            Connection.ActiveConnection.ExecuteNonQuery("delete from Change where RowId = ?", c.RowId);
            if (c.HasFile && !string.IsNullOrEmpty(c.Value))
            {
                DependencyService.Get<IFileManagement>().DeleteFile(c.Value);
            }
            if (reset)
            {
                Connection.ActiveConnection.ResetPendingChanges();
                Connection.ActiveConnection.ResetErrors();
            }
         }

        /// <summary>
        /// Returns null when there is no valid active connection. Otherwise it returns the errors,
        /// then the pending and processing changes merged in by Union, which drops duplicates.
        /// </summary>
        public static IEnumerable<Change> AllChanges()
        {
            if (!Connection.IsActiveAndValid)
                return null;
            var list = Connection.ActiveConnection.AllErrorsIncludeClient;
            var pending = Connection.ActiveConnection.AllPendingChangesIncludeClient;
            var processing = Connection.ActiveConnection.AllProcessingChangesIncludeClient;
            if (pending != null)
                list = list.Union(pending).ToList();
            if (processing != null)
                list = list.Union(processing).ToList();
            return list;
        }

        public static void DeleteAllClientOnly()
        {
            Connection.ActiveConnection.ExecuteNonQuery("delete from Change where IsClientOnly = 1 and Status != 2");
        }

        public static void UpdateChangeStatus(Change change, Status status)
        {
            Connection.ActiveConnection.ExecuteNonQuery("update Change set Status = ? where RowId = ?", (int)status, change.RowId);
        }
    }
}
