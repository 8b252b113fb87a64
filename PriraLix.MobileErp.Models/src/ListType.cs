/*
 * Kinds of record list. Members take values from 0 upward in declaration order, so inserting a
 * member shifts the value of every member after it.
 */
namespace PriraLix.MobileErp.Models
{
    /// <summary>
    /// Kind of a record list (Lists.ListType).
    /// </summary>
    public enum ListType
    {
        Simple,
        Catalog,
        CatalogList,
        Chooser,
        Complex,
        Calculator,
        CustomSelect,
        DATE_TIMER,
        DB_SEARCH_BUTTON,
        Evaluation,
        ExperienceList,
        ExtraDataList,
        Gallery,
        Index,
        ListTable,
        LookUp,
        LookUpMultiSelection,
        NonSource,
        OneRecordEditableList,
        OneRecordFillInPlace,
        RecordHistory,
        Tables,
        TileList,

        /// <summary>
        /// An alias of Catalog: both names give the same value, 1.
        /// </summary>
        CATALOG = Catalog
    }
}
