/*
 * Shows one level of a category tree and walks down it on tap. Each fill reads the child rows of
 * the current category from the Categories table and wraps them as CategoryRecord items. When
 * FilterPopupModel.attributeWithCategoryNo() is true, children are matched by CategoryNo through
 * the Parent column; otherwise they are matched by CategoryName through ParentCategory. A tap
 * checks whether the tapped category has children: if it does, another list of this type opens one
 * level deeper; if not, a PartsCategoriesRecordList opens for that category. Each new level gets
 * the current level's constraints, parent record and CategoriesPathList.
 */
using Xamarin.Forms;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using PriraLix.MobileErp.Models;

namespace PriraLix.MobileErp
{
   public class CategoriesRecordList:RecordList
   {
      /// <summary>
      /// Entity name passed unchanged to every deeper list opened from a tap.
      /// </summary>
      protected string TargetEntityName {get;set;}
      public CategoriesRecordList()
      {

      }

      /// <summary>
      /// The base list is named "CategoriesList". fillList runs last so that CategoryName,
      /// CategoryNo, Title and the path are set before the query reads them.
      /// </summary>
      public CategoriesRecordList(IEnumerable<CommandItem> constraints, string targetName, Record reference, List<string> previuosPathNames, bool is_lookup = false, CommandType cmdType = CommandType.Undefined, string categoryName = "", string categoryNo = "",ConcurrentDictionary<string, PriraLix.MobileErp.Models.DataModel.TableField> localvars = null)
          :base("CategoriesList",constraints, reference, is_lookup, cmdType,localvars:localvars)
      {
         TargetEntityName = targetName;
         CategoryName     = categoryName;
         CategoryNo       = categoryNo;
         Title            = replaceIfEmpty(categoryName);
         addCategoriesPath(previuosPathNames,Title);

         fillList(); //also calls init list
      }

      public override Xamarin.Forms.Command CategoryTapCommand
      {
         get
         {
            // A new command is built on each read of this property; addTapCommand stores the
            // current one in the tap CommandLink.
            return new Xamarin.Forms.Command(async r =>
            {
               
               // Anything other than a CategoryRecord gives an empty name and is rejected with the
               // no_category error.
               string cname = r is CategoryRecord ? (r as CategoryRecord).Category : string.Empty;
               string cpk = r is CategoryRecord ? (r as CategoryRecord).PrimaryKey : string.Empty;
               if (string.IsNullOrEmpty(cname))
               {
                  await App.INSTANCE.ShowErrorAndWait(Translate.getTranslation("no_category"));
                  return;
               }

               // A category with children opens a deeper category level; a category with none
               // opens the parts filed under it.
               if (!isLeafPks(cname, cpk))
               {
                  await new CategoriesRecordList(myConstraints, TargetEntityName, ParentRecord, CategoriesPathList,false,categoryName:cname, categoryNo: cpk).Present();
               }
               else
               {

                  await  new PartsCategoriesRecordList(cname, cpk, TargetEntityName, myConstraints, ParentRecord, CategoriesPathList,false).Present();
               }

            });
         }
      }

      /// <summary>
      /// Returns true only when the query succeeds and finds no child rows. An empty key or name,
      /// or a null query result, counts as not a leaf, so the tap opens another category level
      /// rather than a parts list.
      /// </summary>
      private bool isLeafPks(string categoryName, string categoryNo)
      {
         if (FilterPopupModel.attributeWithCategoryNo())
         {
            if (string.IsNullOrEmpty(categoryNo))
               return false;

            // In CategoryNo mode, children are the rows whose Parent equals the tapped key.
            var dt = Connection.ActiveConnection.ExecuteQuery($"select ParentCategory from Categories where Parent = ?", categoryNo, typeof(string));
            if (dt == null)
               return false;

            return dt.Count()==0;
         }


         if (string.IsNullOrEmpty(categoryName))
            return false;
         // In name mode, children are the rows whose ParentCategory equals the tapped name.
         var dt2= Connection.ActiveConnection.ExecuteQuery($"select ParentCategory from Categories where ParentCategory = ?", categoryName, typeof(string));
         if (dt2 == null)
            return false;

         return dt2.Count() == 0;
      }

      private void fillAndInitList()
      {
         // The order uses the Sort column when PartCategories has one, with Category as
         // tie-breaker, and Category alone otherwise. Example: with Sort present the suffix is "
         // order by Sort asc, Category asc".
         var sortStr = BaseTable.TableHasColumnName("PartCategories", "Sort") ? " order by Sort asc" : string.Empty;

         if (string.IsNullOrEmpty(sortStr))
            sortStr = " order by Category asc";
         else
         {
            sortStr += ", Category asc";
         }

         IEnumerable<List<object>> dt;
         if (FilterPopupModel.attributeWithCategoryNo())
         {
            // The top level has no CategoryNo, so one is derived from the Languages row for the
            // current short locale. A key of "3" becomes "-3", and no row gives "-1". The derived
            // value stays in CategoryNo for later fills.
            if (string.IsNullOrEmpty(CategoryNo))
            {
               CategoryNo = Connection.ActiveConnection.ExecuteQuery("select PrimaryKey from Languages where Language = ?", Translate.LocaleShort, typeof(string))?.FirstOrDefault()?.FirstOrDefault() as string;

               if (!string.IsNullOrEmpty(CategoryNo))
                  CategoryNo = "-" + CategoryNo;
               else if(string.IsNullOrEmpty(CategoryNo))
                  CategoryNo = "-1";
            }

            dt = Connection.ActiveConnection?.ExecuteQuery($"select ParentCategory, Category, Url, PrimaryKey from Categories where Parent = ? {sortStr}", CategoryNo, typeof(string), typeof(string), typeof(string), typeof(string))?.ToList();
         }
         else
            dt = Connection.ActiveConnection?.ExecuteQuery($"select ParentCategory, Category, Url, PrimaryKey from Categories where ParentCategory = ? {sortStr}", CategoryName, typeof(string), typeof(string), typeof(string), typeof(string))?.ToList();
         // Items is reused across fills, so a Sort or a second fill replaces the rows instead of
         // adding to them.
         if (Items == null)
            Items = new List<ListRecord>();
         else
            Items.Clear();

         if (dt != null && dt.Count() > 0)
         {
            foreach (var item in dt)
            {
               // Columns are read by position: ParentCategory, Category, Url, PrimaryKey.
               Items.Add(new CategoryRecord(this, item[0] as string, item[1] as string, item[2] as string, item[3] as string));
            }
         }
         // Runs after every fill so the tap link exists and points at CategoryTapCommand.
         addTapCommand();
      }

      /// <summary>
      /// forceSort is ignored. The order comes from the SQL, so sorting reloads the rows.
      /// </summary>
      public override void Sort(bool forceSort)
      {
         fillAndInitList();
      }


      /// <summary>
      /// Search constraints and flags are ignored; every fill reloads the current level unfiltered.
      /// </summary>
      protected override void fillList(string[] searchConstraints = null, bool getFilteredItems = false, bool doNotCreateItems=false)
      {
         fillAndInitList();
      }

      private void addTapCommand()
      {
         // An existing CategoriesTapCommand link is reused so that repeated fills add no
         // duplicates. A null Commands list gets no link at all.
         CommandLink tap = Commands == null ? null : Commands.FirstOrDefault(c =>c.LinkType == CommandLinkType.CategoriesTapCommand);
         if (tap != null)
         {
            tap.MenuItemCommand = CategoryTapCommand;  
            return;
         }

         if (Commands != null)
            Commands.Add(new CommandLink { Name = "CategoriesTap", Title = "CategoriesTap", TargetEntityName = "Categories", Icon = "", CmdType = CommandType.Catalog, LinkType = CommandLinkType.CategoriesTapCommand, LinkOrder = 1, AddSeparatorAfter = false, MenuItemCommand = CategoryTapCommand, MenuItemCommandParameter = ParentRecord });
      }

      internal override void Dispose()
      {
         base.Dispose();
      }
   }
}
