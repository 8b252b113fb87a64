/*
 * Holds one category row in a record list. The constructor stores the parent category, category,
 * URL and key as read-only properties and also, through initValue, as field values under the same
 * names.
 */
namespace PriraLix.MobileErp
{
    public class CategoryRecord : ListRecord
    {
        public string Url { get; private set; }
        public string Category { get; private set; }
        public string ParentCategory { get; private set; }
        public string PrimaryKey { get; private set; }

        public CategoryRecord(RecordList list, string parentCategory, string category, string url, string key) : base(list)
        {
            this.ParentCategory = parentCategory;
            this.Category = category;
            this.Url = url;
            this.PrimaryKey = key;
            initValue("ParentCategory", parentCategory);
            initValue("Category", category);
            initValue("Url", url);
            initValue("PrimaryKey", key);
        }
    }
}
