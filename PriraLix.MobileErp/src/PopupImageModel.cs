/*
 * Image popup models. The catalog variant copies the record's visible non-picture fields as detail
 * cells. It runs the picture field's lookup command to collect a list of image URLs to scroll
 * through, then clears lookup commands on the record page's columns.
 */
using System;
using System.Linq;

namespace PriraLix.MobileErp
{
    public class PopupImageModel : PopupBaseModel
    {
        public PopupImageModel(string title, string img)
        {
            HasReturnTask = false;
            // A null title stays null instead of being passed to translation.
            Title = (title == null)?null:Translate.getTranslation(title);
            ImageSource = img;
            Items = null;
        }

        public string ImageSource { get; set; }

        public override Type GetViewModelType() => typeof(PopupImageViewModel);
    }

    public class PopupCatalogImageModel : PopupImageModel
    {
        public System.Collections.Generic.List<PageField> CellItems { get; set; }
        internal System.Collections.Generic.List<string> ScrollImages { get; set; }

        public PopupCatalogImageModel(PageRecord r, string title, string img) : base(title, img)
        {
            // Keeps fields that are shown, are not metadata and are not pictures. Without a record
            // or fields, CellItems stays null.
            var cells = r?.PageFields?.Where(f => f != null && f.ToShow && f.Type != PriraLix.MobileErp.Models.ColType.MetaData && !f.IsPicture).ToList();
            if (cells != null)
            {
                CellItems = new System.Collections.Generic.List<PageField>(cells);
            }

            createScrollImages(r);
            removeLookupCommands(r);
        }

        /// <summary>
        /// Takes the lookup command of the first picture field and runs it as a RecordList. It
        /// reads the first URL column from every row. ScrollImages is set only when that column
        /// sits after the first column and at least one URL was read.
        /// </summary>
        void createScrollImages(PageRecord r)
        {
            var cmd = r?.PageFields?.Where(f => f != null && f.IsPicture)?.FirstOrDefault()?.LookupCmd;
            if(!string.IsNullOrEmpty(cmd))
            {
                var lst = new Command(cmd, false, r, null)?.CreateNewEntity(r, 0) as RecordList;
                if(lst != null && lst.Columns != null)
                {
                    var urlColumn = lst.Columns?.FirstOrDefault(c => c.IsUrl);
                    var urlIndex = urlColumn != null?lst.Columns.IndexOf(urlColumn) : -1;
                    if(urlIndex > 0)
                    {
                        var urls = lst != null ? lst.Items.Select(lr => lr.Fields[urlIndex].FieldValue.ToString()).ToList() : null;
                        if(urls != null && urls.Count > 0) 
                        {
                            ScrollImages = urls;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs after createScrollImages has read the picture field's lookup command. It changes
        /// the record's page columns in place. The inner loop clears the same columns once per
        /// cell, so the result is the same as one pass, and nothing is cleared when CellItems is
        /// null or empty.
        /// </summary>
        void removeLookupCommands(PageRecord r)
        {
            if (r == null || r.Page == null || r.Page.Columns == null || CellItems == null)
            {
                return;
            }
            foreach (var field in CellItems) 
            {
                foreach (var pageColumn in r.Page.Columns.Where(c => c != null && !string.IsNullOrEmpty(c.LookupCmd)))
                {
                    pageColumn.LookupCmd = string.Empty;
                }
            }

        }

        public override System.Type GetViewModelType() => typeof(PopupCatalogImageViewModel);
    }
}
