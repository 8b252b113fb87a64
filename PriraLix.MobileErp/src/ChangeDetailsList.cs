/*
 * Builds the list of single column changes inside one grouped ChangeRecord. It keeps only columns
 * whose page field is marked ToShow and labels each row with that field's title instead of its
 * column name.
 */
using System.Linq;

namespace PriraLix.MobileErp
{
    internal class ChangeDetailsList : RecordList
    {
        public ChangeDetailsList(ChangeRecord r) : base("ChangeDetails")
        {
            FillList(r);
        }

        public void FillList(ChangeRecord r)
        {
            OriginalCommands = null;
            OriginalItems = null;
            var liList = new System.Collections.Generic.List<ListRecord>();
            foreach (var c in r.Items)
            {
                // A change is left out when its column has no matching page field or when the
                // record has no page fields.
                var f = r.Rec.PageFields?.Where(pf => pf.ColumnName.Equals(c.ColumnName))?.FirstOrDefault();
                if (f != null)
                {
                    if (f.ToShow) { 
                        var liRecord = new ChangeDetailsRecord(this, c);
                        liRecord.FindField("ColumnName").Value = f.Title;
                        liList.Add(liRecord);
                    }
                }
            }
            Sort(liList, false);
        }
    }

    internal class ChangeDetailsRecord : ChangeRecord
    {
        public ChangeDetailsRecord(RecordList list, Models.Change c) : base(list, c)
        {
        }

        /// <summary>
        /// Fills each detail row with the old and new values of one change, and shows a null
        /// original value as an empty string.
        /// </summary>
        protected override void Init(Models.Change c)
        {
            FindField("ColumnName").Value = c.ColumnName;
            FindField("FromValue").Value = c.OrigValue ?? string.Empty;
            FindField("ToValue").Value = c.Value;
            FindField("Timestamp").Value = c.Timestamp;
            FindField("Id").Value = c.RowId;
        }

        public override bool HasItemMenu => false;
    }
}
