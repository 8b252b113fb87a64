/*
 * Lists the parts filed under one category by extending the base record list's catalog query for
 * the target entity's table. catalogJoinQuery adds an inner join to PartCategories bound to the
 * current CategoryNo. catalogSelectQuery adds extra columns, and getCatalogAddTypes reports their
 * types in the same order. Both overrides refill private lists that catalogAddConditions and
 * getCatalogAddTypes later read, so each builder must run before its reader. Whether
 * PartCategories has Part and Sort columns is checked on first use and then reused.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Xamarin.Forms;
using PriraLix.MobileErp.Models;
using TableField = PriraLix.MobileErp.Models.DataModel.TableField;

namespace PriraLix.MobileErp
{
   public class PartsCategoriesRecordList:RecordList
   {
      /// <summary>
      /// Bind value for the join's "?" placeholder, written by catalogJoinQuery and copied out by
      /// catalogAddConditions.
      /// </summary>
      private List<Field> privateConditions = new List<Field>();

      /// <summary>
      /// Types of the extra select columns, one per column in select order, written by
      /// catalogSelectQuery.
      /// </summary>
      private List<ColType> privateTypes    = new List<ColType>();

      public PartsCategoriesRecordList(string name, string key, string targetName, IEnumerable<CommandItem> constraints, Record reference, List<string> previuosPathNames, bool is_lookup = false, CommandType cmdType = CommandType.Undefined)
          :base(targetName, constraints, reference, is_lookup, cmdType)
      {
         CategoryName      = name;
         CategoryNo        = key;
         Title             = name;
         IgnoreFilterCount = true;

         // The list is filled before the path is added and before the empty check below reads
         // Items.
         fillList();
         addCategoriesPath(previuosPathNames,name);

         if (Items == null || Items.Count == 0)
         {
            //this included because of partPrices on web - it is not good to add records to partPrices because these records
            //are password protected
            if (!checkPartPricesIsEmpty())
               App.INSTANCE.ShowError(string.Format(Translate.getTranslation("no_items_msg"), Title));
            // Returning here leaves IsFilterVisible false for an empty list.
            return;
         }

         IsFilterVisible = FilterPopupModel.IsAttributesAvailable(CategoryName, CategoryNo);
      }

      public bool IsFilterVisible
      {
         get;
         private set;
      }

      protected override string catalogJoinQuery()
      {
         // Part-keyed tables and part prices join on Part, all others on PartNo. Example: for a
         // table named Parts with HasParts true, the clause is "PartCategories.Part =
         // Parts.PartKey".
         var on  = HasParts || isPartPrices ? "PartCategories.Part = " + TableName +".PartKey" : "PartCategories.PartNo = " + TableName +".PartNo";
         var q   = " inner join PartCategories on (PartCategories.Category = ? and " + on + ") "; 
         // Binds the "?" in the join; the list is reset on each call, so every query build holds
         // one condition.
         privateConditions.Clear();
         privateConditions.Add(new Field ( new Column { Name ="CategoryNo", Type = ColType.Text }) { Value=CategoryNo});
         return q;
      }

      protected override string catalogSelectQuery()
      {
         var addListPrice = isPartPrices;

         var pricesStr = addListPrice ? ", PartPrices.ListPrice" : string.Empty;

         var sortStr   = HasSort ? ", PartCategories.Sort" : string.Empty;
         // Types are appended in the same order as the columns in the returned string. Example:
         // part prices without Sort gives ", PartCategories.Part , PartPrices.ListPrice " with
         // types List, Float.
         privateTypes.Clear();
         privateTypes.Add(ColType.List);

         if (addListPrice)
            privateTypes.Add(ColType.Float);

         if (HasSort)
            privateTypes.Add(ColType.List);
         return ", PartCategories." +  PartKey + " " + pricesStr + " " + sortStr;
      }

      protected override void catalogAddConditions(List<TableField> conditions)
      {
         foreach (var c in privateConditions)
            conditions.Add(c);
      }

      protected override IEnumerable<ColType> getCatalogAddTypes()
      {
         return privateTypes;
      }

      private BaseTable partCategoriesTable
      {
         get
         {
            return BaseTable.GetTable("PartCategories");
         }
      }

      /// <summary>
      /// Null until HasParts first reads the PartCategories columns; that answer is kept after the
      /// first read.
      /// </summary>
      private bool? hasParts { get; set; }
      public bool HasParts
      {
         get
         {
            if (!hasParts.HasValue || !hasParts.HasValue)
               hasParts = partCategoriesTable.Columns?.Any(c => "Part".Equals(c?.Name)) == true;
            return hasParts.Value;
         }
      }

      public string PartKey
      {
         get
         {
            // The key column selected from PartCategories follows HasParts.
            return HasParts ? "Part" : "PrimaryKey";
         }
      }

      /// <summary>
      /// Cached like hasParts; the answer decides whether the select and its types include
      /// PartCategories.Sort.
      /// </summary>
      private bool? hasSort { get; set; }
      public bool HasSort
      {
         get
         {
            if (!hasSort.HasValue || !hasSort.HasValue)
               hasSort = partCategoriesTable.Columns?.Any(c => "Sort".Equals(c?.Name)) == true;
            return hasSort.Value;
         }
      }


      #region User part

      internal override void Dispose()
      {
         // Clears the changed-items record and drops both catalog lists before the base list
         // disposes.
         if (DBSearchCatalogChangedItemsPageRecord != null)
            DBSearchCatalogChangedItemsPageRecord.Clear();
         DBSearchCatalogChangedItemsPageRecord = null;
         privateConditions = null;
         privateTypes = null;
         base.Dispose();
      }
      #endregion
   }
}
