using System;
using System.Linq;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows.Input;
using PriraLix.MobileErp.Models;
using PriraLix.MobileErp.Models.DataModel;
using System.Text.RegularExpressions;
#if EMBEDDED
using MobileErp;
#endif

namespace PriraLix.MobileErp
{
    public class ListRecord : Record, IDisposable
    {
        private RecordList parent;

        public const int MaxSwipeItems = 3;
        private string _pageName;
        internal Status temporarySortingStatus;

        internal double geoDistance;
        internal int geoOrder;
        private ICommand _itemMenuCmd;

        internal RecordList ParentList
        {
            get
            {
                return parent;
            }
        }

        public int SortOrder { get; set; }
        public bool IsVisible { get; set; } = true;

        #region Contstructors
        public ListRecord(RecordList list, Record catalogParentRecord = null, string pk = null)
        {
            parent = list;
            Table = list.Table;
            var colCount = list.ColumnCount;
            var fields = new ListField[colCount];
            var tableFields = new Field[colCount];
            for (int i = 0; i < colCount; i++)
            {
                var fl = new ListField(list.Columns[i], this);
                fields[i] = fl;
                tableFields[i] = fl;
            }
            ListFields = fields.ToList();
            Fields = tableFields.ToList();
            ParentRecord = list.ParentRecord;

            if (list.FillPage != null)
            {
                var fillRecord = !string.IsNullOrEmpty(pk) && list.ListDBSearch && list.isCatalog && list.DBSearchCatalogChangedItemsPageRecord.ContainsKey(pk) ? list.DBSearchCatalogChangedItemsPageRecord[pk] : null;
                PageRecord fillRecordRaw = null;

                if (fillRecord != null)
                {
                    fillRecordRaw = fillRecord.Item2;
                    list.DBSearchCatalogChangedItemsPageRecord[pk] = new Tuple<ListRecord, PageRecord>(this, fillRecordRaw);
                }

                CatalogFillRecord = fillRecordRaw ?? new PageRecord(list.FillPage, this);

                CatalogEditFields = new List<PageField>(parent.catalogEditIndexes.Count);
                foreach (var ind in parent.catalogEditIndexes)
                {
                    CatalogEditFields.Add(CatalogFillRecord.PageFields[ind]);
                }
                CatalogFillRecord.ParentRecord = catalogParentRecord ?? list.FillPage.findParent(this);
            }
        }
        #endregion

        #region Overrides
        public override string PageName
        {
            get
            {
                if (_pageName != null)
                    return _pageName;
                var cmd = ParentList?.OriginalCommands?.FirstOrDefault(c => c.LinkType == CommandLinkType.PageLinkInListItem && c.IsValidForRecord(this) && BaseTable.PageExists(c.TargetEntityName));
                if (cmd != null)
                    _pageName = cmd.TargetEntityName;
                if (string.IsNullOrEmpty(_pageName))
                    _pageName = BaseTable.GetPageName(TableName);
                return _pageName;
            }
        }

        public override Status RecordStatus
        {
            get
            {
                if (CatalogFillRecord == null)
                    return base.RecordStatus;
                if (WereChanges())
                {
                    if (CatalogFillRecord.IsNewRecord)
                        return Status.NewInCatalog;
                    else
                        return Status.UpdatedInCatalog;
                }
                else
                    return CatalogFillRecord.RecordStatus;
            }
        }


        public bool WereChanges()
        {
            return CatalogEditFields?.Any(pf => pf.PendingValue != null && 
                                                !pf.PendingValue.Equals(pf.Value) && 
                                                (pf.Value != null || 
                                                pf.PendingValue == null || 
                                                !pf.PendingValue.ToString().Equals(pf.Type.defaultValue().ToString()))) == true;
        }

        public int CatalogChanges()
        {
            if (CatalogEditFields != null)
                return CatalogEditFields.Count(pf => pf.PendingValue != null && 
                                                     !pf.PendingValue.Equals(pf.Value) && 
                                                     (pf.Value != null ||
                                                     pf.PendingValue == null || 
                                                     !pf.PendingValue.ToString().Equals(pf.Type.defaultValue().ToString())));

            return 0;
        }

        internal override Record ReferenceRecord
        {
            get
            {
                return parent==null ? null : parent.Reference;
            }
        }

        public override Field PK
        {
            get
            {
                return parent == null ? null : getFieldAtIndex(parent.pkIndex);
            }
        }

        public override Field FK
        {
            get
            {
                return parent == null ? null : getFieldAtIndex(parent.fkIndex);
            }
        }

        private Field getFieldAtIndex(int index)
        {
            return (index < 0 || Fields == null || Fields.Count <= index) ? null : Fields[index];
        }

        public RecordList Parent
        {
            get
            {
                return parent;
            }
        }

        public List<ListField> ListFields { get; set; }
        public override List<Field> Fields { get; set; }

       
        public ICommand ItemMenuCmd { get { return _itemMenuCmd ?? (_itemMenuCmd = new Xamarin.Forms.Command<Record>(async r => await itemMenuCommand())); } }


        public virtual bool HasItemMenu
        {
            get
            {
                if (parent == null || parent.ListType == ListType.CatalogList || IsDeleted)
                    return false;
                else
                    return parent.HasItemMenu;
            }
        }

        public string FirstLineText
        {
            get
            {
                return getFirstLineText();
            }
        }

        public override string MapDescription
        {
            get
            {
                return FirstLineText;
            }
        }
        public override string Description
        {
            get
            {
                var idField = ListFields == null ? null : ListFields.FirstOrDefault(f => f.IsId);
                return idField == null ? getFirstLineText() : idField.Title + " " + idField.DisplayText;
            }
        }

       
        private string getFirstLineText(string separator = ", ")
        {
            var item = ListFields?.Where(f => f.ToShow).OrderBy(f => f.Line);
            if (item == null || item.Count() == 0)
                return string.Empty;

            var isGalleryMode = (Parent == null ? false : Parent.IsGalleryMode);

            var field1 = item.ElementAt(0);

            var Line = isGalleryMode ? field1.Line : 1;
            var col = isGalleryMode ? field1.ColumnNumber : 1;
            string text = ((Translate.RTL && Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS) ? "\u200F" : string.Empty) + getOneFieldText(Line, col);

            field1 = item.Count() > 1 ? item.ElementAt(1) : null;

            int Line2 = isGalleryMode && field1 != null ? field1.Line : 1;
            Line = isGalleryMode && Line2 != Line ? Line2 : 1;
            col = isGalleryMode && field1 != null ? field1.ColumnNumber : 2;
            string text2 = getOneFieldText(Line, col);

            if (!string.IsNullOrEmpty(text2))
            {
                if (!string.IsNullOrEmpty(text))
                    text += separator;
                text += text2;
            }

            return text;
        }

        private string getOneFieldText(int line, int col)
        {
            var field = ListFields.Where(f => f.Line == line && f.ColumnNumber == col && f.ToShow).OrderBy(f => f.OrderInLine).FirstOrDefault();
            if (field != null)
            {
                var sb = string.Empty;
                foreach (var fField in field.FormatFieldText(string.Empty, false,false,false))
                {
                    sb += fField.Text;
                }
                return sb;
            }
            return string.Empty;
        }

        async Task itemMenuCommand()
        {
            if (IsProcessingStatus)
            {
                await App.INSTANCE.ShowErrorAndWait(BaseViewModel.ProcessingUserMessage, true);
                return;
            }

            var currentViewModel = App.INSTANCE.CurrentViewModel;
            if(currentViewModel!=null  && currentViewModel.DesignModeEnabled)
            {
                await currentViewModel.DesignShowMenuOfType(CommandLinkType.Menu);
                return;
            }

            var menuCommands = parent.OriginalCommands.Where(c => c.LinkType == CommandLinkType.Menu && c.IsValidForRecord(this) && !c.IsCategory).OrderBy(c => c.LinkOrder);

            await new PopupMenuModel(menuCommands, Description, this, PopupPosition.Center, true).Present();
        }
        #endregion

        #region Swipe Events
        public List<object> LeftSwipeItems
        {
            get
            {
                return getSwipeItems(true);
            }
        }

        public List<object> RightSwipeItems
        {
            get
            {
                return getSwipeItems(false);
            }
        }

        private List<object> getSwipeItems(bool left)
        {
            List<object> list = left ? leftSwipeItems : rightSwipeItems;
            if (list == null && swipeTypeAvaliable(left))
                list = takeType(left);

            return list;
        }

        public bool SwipeAvaliable
        {
            get
            {
                return Parent!=null && Parent.ListType != ListType.CatalogList && Parent.ListType != ListType.CustomSelect && Parent.OriginalCommands != null;
            }
        }

        private bool IsSwipeLeft(bool left, CommandLinkType t)
        {
            return left ? t.IsLeftSwipe() : t.IsRightSwipe();
        }

        private bool swipeTypeAvaliable(bool left)
        {
            return SwipeAvaliable && Parent.OriginalCommands.Any(c => IsSwipeLeft(left, c.LinkType) && c.IsValidForRecord(this));
        }


        internal void UpdateSwipeItems(bool left)
        {
            if (swipeTypeAvaliable(left))
            {
                var list = takeType(left);
                reorderSwipeItems(list);

                if (left)
                    leftSwipeItems = list;
                else
                    rightSwipeItems = list;
            }
        }

        internal void resetSwipes()
        {
            leftSwipeItems = null;
            rightSwipeItems = null;
        }

        private List<object> leftSwipeItems;
        private List<object> rightSwipeItems;

        //this allows two lists to merge into one when the same group is defined on both lists
        private void reorderSwipeItems(List<object> items)
        {
            int counter;
            for (int i = 0; i < items.Count; i += counter)
            {
                var previd = items[i] as CommandLink;

                counter = 1;
                if (i < items.Count - 1)
                {
                    var id = items[i + 1] as CommandLink;
                    if (previd.LinkOrder == id.LinkOrder)
                    {
                        counter++;
                        if (previd.LinkType == CommandLinkType.ItemSwipeLeftDown && id.LinkType == CommandLinkType.ItemSwipeLeftUp ||
                        previd.LinkType == CommandLinkType.ItemSwipeRightDown && id.LinkType == CommandLinkType.ItemSwipeRightUp ||
                            previd.LinkType == CommandLinkType.ItemSwipeLeftUp && id.LinkType == CommandLinkType.ItemSwipeLeftDown ||
                            previd.LinkType == CommandLinkType.ItemSwipeRightUp && id.LinkType == CommandLinkType.ItemSwipeRightDown)
                            continue;


                        if (CommandLinkTypeExtensions.IsLeftSwipe(previd.LinkType))
                        {
                            previd.LinkType = CommandLinkType.ItemSwipeLeftDown;
                            id.LinkType = CommandLinkType.ItemSwipeLeftUp;
                        }
                        else
                        {
                            previd.LinkType = CommandLinkType.ItemSwipeRightDown;
                            id.LinkType = CommandLinkType.ItemSwipeRightUp;
                        }
                    }
                }

                if(counter==1)
                {
                    if (CommandLinkTypeExtensions.IsLeftSwipe(previd.LinkType))
                        previd.LinkType = CommandLinkType.ItemSwipeLeft;
                    else
                        previd.LinkType = CommandLinkType.ItemSwipeRight;
                }
                

            }
        }


        private List<object> takeType(bool left)
        {
            var commands = Parent.OriginalCommands.Where(c => IsSwipeLeft(left, c.LinkType) && c.LinkOrder > 0 && SwipeIsvalid(c)).OrderBy(c => c.LinkOrder).ThenBy(c => c.LinkType);
            int count = 0;
            CommandLinkType prevLink = CommandLinkType.ListLink;
            List<object> list = new List<object>();
            foreach (var cmd in commands)
            {
                if (count > MaxSwipeItems)
                    break;

                if (cmd.LinkType.IsDown() && prevLink.IsUp())
                {
                    cmd.MenuItemCommandParameter = this;
                    list.Add(cmd);
                    prevLink = cmd.LinkType;
                    continue;
                }

                if (++count > MaxSwipeItems)
                    break;
                cmd.MenuItemCommandParameter = this;
                list.Add(cmd);
                prevLink = cmd.LinkType;
            }

            if (!left)  //cas we need the list to be set consecutively in the UI we must change the order.
                list = list.OrderBy(c => { if (!(c is CommandLink)) return 1; else return (c as CommandLink).LinkOrder; }).ThenByDescending(c => { if (!(c is CommandLink)) return CommandLinkType.ListLink; else return (c as CommandLink).LinkType; }).ToList();

            return list;
        }

        internal bool SwipeIsvalid(CommandLink c)
        {
            return c != null && c.IsValidForRecord(this) && !c.IsCategory;
        }
        #endregion

        public List<object> IconItems
        {
            get
            {
                var items = ListFields == null ? null : ListFields.Where(f=>f.ShowIcon).Cast<object>().ToList();

                //if this entry is new we add to the icon list
                if (MarkAsNew && items != null)
                    items.Add(new ListField(new ListColumn() { Title = Translate.getTranslation("new_text"), Type = ColType.image }, null) { Value = "doubleCheck" });
                
                return items;
            }
        }

        public ListField Picture
        {
            get
            {
                return ListFields?.FirstOrDefault(f => f.ShowPicture);
            }
        }

        public bool HasPicture { get { return Picture != null; } }

        public bool HasIcons
        {
            get
            {
                return IconItems?.Count > 0;
            }
        }

        #region search

        public bool ContainsSearchText(string[] terms)
        {
            return ContainsSearchText(terms, textForSearch);
        }

        public static bool ContainsSearchText(string[] terms, string searchText)
        {
            if (terms == null || searchText == null)
                return true;
            for (int i = 0; i < terms.Length; i++)
            {
                if (Translate.CurrentCulture.CompareInfo.IndexOf(searchText, terms[i], CompareOptions.None) < 0)
                {
                    return false;
                }
            }
            return true;
        }

        internal bool isConstructing { get; set; }

        public override void UpdateSearchText()
        {
            if (isConstructing)
                return;
            textForSearch = string.Join(" ", ListFields.Where(f => f.ToShow && f.Type != ColType.htmlText && f.IsForSearch).Select(f => f.DisplayText));

            textForSearch = textForSearch.ToLower();
        }

        public bool TextHasRtl
        {
            get
            {
                if (textForSearch == null)
                    UpdateSearchText();
                return !string.IsNullOrEmpty(textForSearch) && textForSearch.IsRTLString();
            }
        }


        internal IEnumerable<Field> _tableViewFields;

        internal IEnumerable<Field> TableViewFields()
        {
            if(_tableViewFields==null)
            {
                if (ListFields != null && CatalogEditFields != null)
                    _tableViewFields = SortedListFields().Cast<Field>()?.Concat(SortedCatalogFields());
                else if (ListFields == null)
                    _tableViewFields = SortedCatalogFields();
                else
                    _tableViewFields = SortedListFields();
            }

            return _tableViewFields;
        }

        internal List<ListField> SortedListFields(bool toShow = true)
        {
            return ListFields.Where(f => f.ToShow == toShow).OrderBy(f => f.Line).ThenBy(f => f.ColumnNumber).ThenBy(f => f.OrderInLine).ToList();
        }

        internal List<PageField> SortedCatalogFields(bool toShow = true)
        {
            return CatalogEditFields.Where(f => f.ToShow == toShow).OrderBy(f => f.ShowOrder).ToList();
        }

        protected override Field findFieldInRec(string fieldName, bool isExact = true)
        {
            if (Fields == null)
                return null;
            Field f = base.findFieldInRec(fieldName, isExact);

            if (f != null)
                return f;

            var col = Table?.Columns?.Find(c => c != null && !string.IsNullOrEmpty(c.Name) && (isExact ? c.Name.Equals(fieldName) : c.Name.Contains(fieldName)));
            if (col == null)
                return null;

            f = new Field(col);
            var res = Connection.ActiveConnection.ExecuteQuery($"select {col.Name} from {TableName} where {PK?.ColumnName} = ?", new Field[] { PK }, new ColType[] { col.Type });

            if (res != null && res.Count() > 0)
            {
                f.Value = res.First()[0];
            }
            return f;
        }

        public bool ContainsSearchText(Regex regex, bool eachFieldSeperatly = false)
        {
            if (regex == null || textForSearch == null)
                return true;

            if (eachFieldSeperatly)
            {
                var match = false;
                foreach (ListField f in ListFields.Where(f => f.ToShow))
                {
                    if (regex.IsMatch(f.DisplayText))
                        return true;
                }
                return match;
            }

            return regex.IsMatch(textForSearch);
        }

        private string textForSearch { get; set; }
        #endregion
        protected void initValue(string valueName, object value)
        {
            var field = FindField(valueName);
            if (field != null)
                field.Value = value;
        }

        public override void Dispose()
        {
            if (!DoNotDispose)
            {
                ParentRecord = null;
                CatalogFillRecord = null;
                CatalogEditFields = null;
                parent = null;
                Fields = null;
                ListFields = null;
                leftSwipeItems = null;
                rightSwipeItems = null;
            }
            base.Dispose();
        }

        public List<PageField> CatalogEditFields { get; private set; }
        public PageRecord CatalogFillRecord { get; set; }
        #region Update UI

        public static Xamarin.Forms.BindableProperty UpdateRecordUIProperty = Xamarin.Forms.BindableProperty.Create("UpdateRecordUI", typeof(bool), typeof(ListRecord), false, Xamarin.Forms.BindingMode.TwoWay);
        public bool IsBold { get; set; }
        internal bool MarkAsNew { get; set; }
        public bool UpdateRecordUI
        {
            get { return (bool)GetValue(UpdateRecordUIProperty); }
            set { SetValue(UpdateRecordUIProperty, value); }
        }

        public static Xamarin.Forms.BindableProperty MultiSelectedProperty = Xamarin.Forms.BindableProperty.Create("MultiSelected", typeof(bool), typeof(ListCell), false, Xamarin.Forms.BindingMode.TwoWay);
        public bool MultiSelected
        {
            get { return (bool)GetValue(MultiSelectedProperty); }
            internal set { SetValue(MultiSelectedProperty, value); }
        }

        internal void UpdateNewStatus(bool isNew, bool removeFromNew = true)
        {
            var markNewAddedRecords = NewRecordsList.MarkNewAddedRecords;
            var sortNewAddedRecordsFirst = NewRecordsList.SortNewAddedRecordsFirst;

            var updatedStatus = (isNew && sortNewAddedRecordsFirst) ?
                                                                  Status.NewInSession :
                                                                                      temporarySortingStatus == Status.NewInSession ? 
                                                                                                                                    Status.Normal : 
                                                                                                                                                  temporarySortingStatus;
            var needToUpdateRecord = false;

            //check is removed from new list
            if (!isNew && (sortNewAddedRecordsFirst ? temporarySortingStatus == Status.NewInSession : markNewAddedRecords) && removeFromNew) 
                NewRecordsList.RemoveRecordFromNewList(TableName, PK?.ToString());

            //update temporary sort
            if(temporarySortingStatus!=updatedStatus)
            {
                temporarySortingStatus = updatedStatus;
                needToUpdateRecord = true;
            }

            //update UI
            if (IsBold != isNew && (!isNew || markNewAddedRecords))
            {
                IsBold = isNew;
                MarkAsNew = isNew;
                needToUpdateRecord = true;
            }

            if (needToUpdateRecord)
                UpdateRecordUI = true;
        }

      
        #endregion


    }

    internal class ListSortItems
    {
        internal static void CreateTable()
        {
           Database.ExecuteNonQuery("create table if not exists \"" + "ListSortFields" + "\"(" + 
                                      " \"ConnectionName\" varchar ," + 
                                      " \"LIstName\" varchar," + 
                                      " \"ColumnName\" varchar," + 
                                      " \"SortOrder\" int," + 
                                      " \"IsDescending\" boolint)");

            Database.ExecuteNonQuery("create unique index if not exists \"" + "ListSortFields" + "_Idx\" on \"" + "ListSortFields" + "\" (\"ConnectionName\", \"LIstName\", \"ColumnName\")");
        }

        internal static void CreateTable(ISQLite con)
        {
            if (con == null)
                return;
            con.ExecuteNonQuery("create table if not exists \"" + "ListSortFields" + "\"(" + 
                                        " \"ConnectionName\" varchar ," + 
                                        " \"LIstName\" varchar," + 
                                        " \"ColumnName\" varchar," + 
                                        " \"SortOrder\" int," + 
                                        " \"IsDescending\" boolint)");

            con.ExecuteNonQuery("create unique index if not exists \"" + "ListSortFields" + "_Idx\" on \"" + "ListSortFields" + "\" (\"ConnectionName\", \"LIstName\", \"ColumnName\")");
        }

        internal static void SetSort(string connection, string listName, List<Tuple<string, int, bool>> columns)
        {
            if (string.IsNullOrEmpty(connection) || string.IsNullOrEmpty(listName) || columns == null)
                return;

            RemoveSort(connection, listName);

            foreach (var col in columns)
            {
                Database.ExecuteNonQuery("insert or replace into ListSortFields (ConnectionName, LIstName, ColumnName, SortOrder, IsDescending) values(?,?,?,?,?)", new object[] { connection, listName, col.Item1, col.Item2, col.Item3 });
            }
        }

        internal static List<Tuple<string, int, bool>> GetSortColumns(string connection, string listName)
        {
            if (string.IsNullOrEmpty(connection) || string.IsNullOrEmpty(listName))
                return null;

            List<Tuple<string, int, bool>> result = new List<Tuple<string, int, bool>>();

            var res = Database.ExecuteQuery("select ColumnName, SortOrder, IsDescending from ListSortFields where ConnectionName = ? and LIstName = ?", new object[] { connection, listName, typeof(string), typeof(int), typeof(bool) });

            foreach (var item in res)
            {
                if (item.Count == 3)
                {
                    var tu = new Tuple<string, int, bool>(item[0] as string, item[1] is int ? (int)item[1] : 0, item[2] is bool ? (bool)item[2] : false);
                    result.Add(tu);
                }
            }

            return result;
        }

        internal static void RemoveSort(string connection, string listName)
        {
            if (string.IsNullOrEmpty(connection) || string.IsNullOrEmpty(listName))
                return;
            Database.ExecuteNonQuery("delete from ListSortFields where ConnectionName = ? and LIstName = ?", new object[] { connection, listName });
        }

        internal static void RemoveSort(string connection)
        {
            if (string.IsNullOrEmpty(connection))
                return;
            Database.ExecuteNonQuery("delete from ListSortFields where ConnectionName = ?", new object[] { connection });
        }

        internal static void RemoveAll()
        {
            Database.ExecuteNonQuery("delete from ListSortFields");
        }
    }
}
