/*
 * A page that shows text stored as several rows of a child table, joined into single memo fields.
 * The constructor adds a read-only HtmlMemo column named by origTextName. fillRec queries every
 * row for the parent key and places the joined text in either TextField or OrigTextField,
 * depending on trigger mode and whether the record is new. getHtmlText merges both fields into one
 * HTML document. Present refuses to show a page whose only visible column is the added one.
 */
using PriraLix.MobileErp.Models;
using PriraLix.MobileErp.Models.DataModel;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace PriraLix.MobileErp
{
    public class TextPage : Page
    {
        const long maxTextLines = 10000000; // 10MM
        /// <summary>
        /// Name of the added column. TextField excludes it, so the two properties never return the
        /// same field.
        /// </summary>
        const string origTextName = "_OrigText_";
        private bool isTrigger;
        public string OrigTriggerText;
        /// <summary>
        /// Resolves to the first shown HtmlMemo or MemoBuffer field other than the added column, or
        /// null when there is none.
        /// </summary>
        public PageField TextField => Rec?.PageFields?.FirstOrDefault(f => f.ToShow && (f.Type == ColType.HtmlMemo || f.Type == ColType.MemoBuffer) && !f.ColumnName.Equals(origTextName));
        public PageField OrigTextField => Rec?.PageFields?.FirstOrDefault(f => f.ColumnName.Equals(origTextName));

        public bool IsTrigger => isTrigger;

        public TextPage(string name) : this(name, null, null, false, false)
        {
        }

        public TextPage(string name, IEnumerable<CommandItem> constraints, Record reference, bool isValidForReadonly, bool isTrigger, ConcurrentDictionary<string, TableField> localvars = null)
            : base(name, isValidForReadonly, localvars)
        {
            this.isTrigger = isTrigger;
            Columns.Add(new PageColumn() { Name = origTextName, Type = ColType.HtmlMemo, IsReadonly = true, ToShow = true, TableName = TableName, ShowOrder = 99 });
            // FinishPageBuilding is started but not awaited, so the constructor can return before
            // the record is filled.
            FinishPageBuilding(false, constraints, reference).ContinueWith(x => {; });
        }
        public override bool RefreshRecord()
        {
            return fillRec();
        }
        protected override async Task<bool> fillPageRecord(bool sameRec, IEnumerable<CommandItem> constraints, Record reference, PageRecord recordToFill = null)
        {
            // When reference comes from this same table, its parent record is passed instead.
            // fillRec runs only if the base fill succeeded.
            return (await base.fillPageRecord(false, constraints, reference != null && reference.TableName == TableName ? reference.ParentRecord : reference, recordToFill)) && fillRec();
        }

        internal string getHtmlText()
        {
            string orgText = OrigTextField.ToString();
            // TextField is converted to HTML, while the added column's text is appended as is.
            string s = HtmlToText.ConvertToHtml(TextField.ToString(), true, 20) + orgText;
            // The wrapper is added only when no "<html>" is present. Right-to-left text gets a
            // direction style, and Hebrew conversion runs only when there is no "<style>" block.
            if (!s.Contains("<html>"))
            {
                string rtl = "";
                if (s.IsRTLString())
                {
                    rtl = "style='direction:rtl'";
                    if (!s.Contains("<style>"))
                    {
                        s = HebConvert.ConvertHebrew(s);
                    }
                }
                // Trigger pages use a smaller initial viewport scale: 0.7 versus 0.95.
                double scale = isTrigger ? 0.7 : 0.95;
                s = "<html><head><meta name='viewport' content='width=device-width, initial-scale=" + scale + "'></head><body " + rtl + ">" + s + "</body></html>";
            }
            s = WebView.SanitizeText(s);
            return s;
        }

        private bool fillRec()
        {
            // Requires a record with a parent, a foreign key and a primary key; otherwise it
            // returns false without querying.
            if (Rec == null || Rec.ParentRecord == null || Rec.FK == null || Rec.PK == null) { return false; }
            Rec.FK.PendingValue = Rec.ParentRecord.PK.FieldValue;
            // The first Char field sets the secondary sort order. With none, the query orders by
            // the literal "1".
            PageField nameField = Rec.PageFields?.Where(f => f.Type == ColType.Char)?.FirstOrDefault();
            if (TextField == null || OrigTextField == null) { return false; }
            StringBuilder sbActive = new StringBuilder(), sbOrg = new StringBuilder();

            // Rows whose key matches the LIKE pattern sort after all other rows. The arguments are
            // the foreign key value followed by the result types of the three selected columns.
            IEnumerable<List<object>> ex = Connection.ActiveConnection.ExecuteQuery("select " + Rec.PK.ColumnName + ", " + TextField.ColumnName + ", _DeletionMarker_ from " + TableName + " where " + Rec.FK.ColumnName + " = ? order by (case when " + Rec.PK.ColumnName + " like ? then 2 else 1 end) , \"" + (nameField?.ColumnName ?? "1") + "\";", new object[]{Rec.FK.DBValue, "\u2000New\u2001%", typeof(string), typeof(string), typeof(bool)});
            foreach (List<object> txt in ex)
            {
                string pk = txt[0] as string;
                // PK is overwritten with each row's key, so it ends as the last row's key. The
                // only exception is a new record whose PK is already set.
                if (Rec.PK.Value == null || !Rec.IsNewRecord)
                    Rec.PK.Value = pk;
                // Trigger pages join non-deleted rows with newlines. New records join all rows
                // with spaces. Existing non-trigger records also join all rows with spaces, but
                // into sbActive.
                if (isTrigger)
                {
                    if ((bool)txt[2] != true)
                    {
                        sbOrg.Append(((string)txt[1]));
                        sbOrg.Append("\n");
                    }
                }
                else if (Rec.IsNewRecord)
                {
                    sbOrg.Append(((string)txt[1]));
                    sbOrg.Append(" ");
                }
                else
                {
                    sbActive.Append(((string)txt[1]));
                    sbActive.Append(" ");
                }
            }

            // sbActive goes to the added column and sbOrg goes to TextField. For an existing
            // non-trigger record, the text therefore shows in the read-only column and TextField
            // is empty.
            OrigTextField.Value = sbActive.ToString();
            TextField.Value = sbOrg.ToString();
            if (IsTrigger)
            {
                OrigTriggerText = sbOrg.ToString();
            }
            // Existing non-trigger records drop the key taken from the rows. Existing trigger
            // records instead keep it as pending and commit the foreign key.
            if (!isTrigger && !Rec.IsNewRecord)
            {
                Rec.PK.Value = null;
            }
            if (isTrigger && !Rec.IsNewRecord)
            {
                Rec.PK.PendingValue = Rec.PK.Value;
                Rec.FK.Value = Rec.FK.PendingValue;
            }
            return true;
        }
        public async override Task<object> Present()
        {
            // Shows a translated error naming the record and returns null when no column other
            // than the added one is shown.
            if (!Columns.Any(c => !c.Name.Equals(origTextName) && c.ToShow))
            {
                await App.INSTANCE.ShowErrorAndWait(string.Format(Translate.getTranslation("no_visible_items_in_page"), Rec?.Description), true);
                return null;
            }
            return await base.Present();
        }

        public override Type GetViewModelType()
        {
            return typeof(TextPageViewModel);
        }

    }
}
