/*
 * Builds the list of local data changes shown to the user: errors, pending and processing changes,
 * and optionally up to 200 done ones. CreateItemsFromChanges groups the changes into ChangeRecord
 * items and gives each one a page and a PageRecord keyed by the change's primary and father keys.
 * It then links each record to its chain of father records through setFatherRecord and refreshes
 * it to get its title. Records whose father failed to refresh are collected in the static
 * refreshFailedRecords, which FillList clears first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PriraLix.MobileErp.Models;
using Xamarin.Forms;

namespace PriraLix.MobileErp
{
    public class ChangeList : RecordList
    {
        private const int maxHistoryItems = 200;

        public ChangeList():base("ChangeList")
        {
            FillList(false);
        }

        /// <summary>
        /// Static and shared. FillList clears it before building, and setFatherRecord adds to it,
        /// at any level of the father chain, each record whose father row failed to refresh.
        /// </summary>
        internal static List<Record> refreshFailedRecords { get; set; } = new List<Record>();

        public void FillList(bool includeHistory)
        {
            try { 
                OriginalItems = null;

                refreshFailedRecords.Clear();

                IEnumerable<Change> population;

                population = ChangeRecord.AllChanges();

                // History adds the 200 newest done changes, and Union drops any of them that equal
                // a change already in the set.
                if (includeHistory)
                    population = population.Union(Connection.ActiveConnection.GetPendingChanges(Status.Done).OrderByDescending(c => c.Timestamp).Take(maxHistoryItems));

                var list = CreateItemsFromChanges(this, population);

                Sort(list, false);
            }
            catch (Exception ex)
            {
                // Any failure while building leaves an empty list and shows the message instead of
                // throwing.
                Logger.AddErrorToLog(ex);
                App.INSTANCE.ShowError(ex.Message);
                Items = new List<ListRecord>();
            }
        }

        internal static List<ListRecord> CreateItemsFromChanges(RecordList recList, IEnumerable<Change> changes)
        {
            var liList = new List<ListRecord>();
            if (changes != null)
            { 
                // Hidden changes are dropped, and the rest are grouped by status, table, primary
                // key, father key and message, newest first. Several column edits to one row with
                // the same outcome thus become one item, and the first change of each group, the
                // newest, supplies the item's fields.
                foreach (var grp in changes.Where(c => !c.HideInLog).OrderByDescending(c => c.Timestamp).GroupBy(c => new { Status = c.Status, TableName = c.TableName, PrimaryKey = c.PrimaryKey , FatherKey = c.FatherKey , Message = c.Message}))
                {
                    var c = grp.First();
                    var cr = new ChangeRecord(recList, c);
                    var itemsList = new List<Change>();
                    foreach (var item in grp)
                    {
                        itemsList.Add(item);
                    }
                    cr.Items = itemsList;
                    var pageName = string.Empty;
                    if (!string.IsNullOrEmpty(c.PageName))
                        pageName = c.PageName;
                    else
                        pageName = BaseTable.GetPageName(c.TableName);
                    // A change gets no item when no page name can be found, either on the change
                    // itself or from its table.
                    if (!string.IsNullOrEmpty(pageName))
                    {
                        var rp = new Page(pageName);
                        rp.PageType = PageType.LocalSettings;
                        // A page whose only visible column is an image becomes a TextPage when the
                        // Commands table gives a formattable-text or display-as-text command for
                        // it. Any other command type, including none found (0), keeps the plain
                        // Page.
                        if (rp.Columns.Count(col => col.ToShow) == 1)
                        {
                            if (rp.Columns.First(col => col.ToShow).Type == ColType.Image)
                            {
                                var cmnd = Connection.ActiveConnection.ExecuteQuery("select CommandType from Commands where TargetEntityName = ?", pageName, typeof(int)).Select(r => (int)r[0]).FirstOrDefault();
                                switch (cmnd)
                                {
                                    case (int)PriraLix.MobileErp.Models.CommandType.FormattableText:
                                        rp = new TextPage(pageName);
                                        break;
                                    case (int)PriraLix.MobileErp.Models.CommandType.ActionWithoutInputDisplayAsText:
                                        rp = new TextPage(pageName, null, null, false, true);
                                        break;

                                }
                            }
                        }
                        cr.RecordPage = rp;
                        var rec = new PageRecord(rp);
                        if (rec.PK != null && !string.IsNullOrEmpty(c.PrimaryKey))
                            rec.PK.Value = c.PrimaryKey;
                        if (rec.FK != null && !string.IsNullOrEmpty(c.FatherKey))
                            rec.FK.Value = c.FatherKey;
                        cr.RecordPage.Rec = cr.Rec = rec;
                        liList.Add(cr);
                    }
                }
            }
            // Items are grouped by table and father key, so each father chain is loaded once per
            // group and shared by every child in it. Items without a father key get no parent.
            foreach (var lg in liList.GroupBy(c => new { TableName = ((ChangeRecord)c).Rec.TableName, FatherKey = ((ChangeRecord)c).Rec.FK?.Value }))
            {
                var rec = ((ChangeRecord)lg.First()).Rec;
                if (rec.FK != null && rec.FK.Value != null)
                {
                    var fatherTable = BaseTable.GetFatherName(rec.TableName);
                    var fatPageName = BaseTable.GetPageName(fatherTable);
                    if (string.IsNullOrEmpty(fatherTable) || string.IsNullOrEmpty(fatPageName))
                    {
                        Logger.AddMessageToLog("ChangeList: FillList: Father page name not found for " + fatherTable + ", father table name " + rec.TableName + ".");
                        if (rec != null)
                        {
                            foreach (var child in lg)
                                ((ChangeRecord)child).Rec.Page?.SetIsReadOnly(true, Translate.getTranslation("father_table_not_found"));
                        }
                    }
                    else
                    { 
                        setFatherRecord(rec, fatherTable, fatPageName);
                        foreach (var child in lg)
                            ((ChangeRecord)child).Rec.ParentRecord = rec.ParentRecord;
                    }
                }
            }
            // Each item's record is refreshed last, after the parent links are set, and the page's
            // RecordTitle becomes the item title.
            foreach(ListRecord item in liList)
            {
                var chItem = item as ChangeRecord;
                if (chItem != null)
                {
                    chItem.RecordPage.RefreshRecord();
                    chItem.Title = chItem.RecordPage.RecordTitle;
                }
            }
            return liList;
        }

        /// <summary>
        /// Loads the father row whose primary key equals rec's father key and sets it as
        /// rec.ParentRecord even when the refresh fails. It then recurses while the father has its
        /// own father key and a father table and page can be found, building the chain upward.
        /// </summary>
        internal static void setFatherRecord(Record rec, string fatherTable, string fatPageName)
        {
            var father = new PageRecord(new Page(fatPageName) { PageType = PageType.LocalSettings });
            father.PK.Value = rec.FK.Value;
            if (!father.Refresh())
                refreshFailedRecords.Add(rec);
            rec.ParentRecord = father;
            if (father.FK != null && father.FK.Value != null)
            {
                fatherTable = BaseTable.GetFatherName(father.TableName);
                fatPageName = BaseTable.GetPageName(fatherTable);
                if (string.IsNullOrEmpty(fatherTable) || string.IsNullOrEmpty(fatPageName))
                {
                    return;
                }
                setFatherRecord(father, fatherTable, fatPageName);
            }
        }

        public override System.Type GetViewModelType()
        {
            return typeof(ChangeListViewModel);
        }
    }
}
