/*
 * Extends Column with settings for showing a column on a page: flags, show order, command strings,
 * title and styles. It also narrows or redirects a few base behaviors. Latitude and longitude only
 * count for Double or UnicodeChar columns. When QueryTableName is set, it stands in for the base
 * table name in both the table expression and the column query.
 */
using System;
using Xamarin.Essentials;

namespace PriraLix.MobileErp
{
    public class PageColumn : Column
    {
        public bool IsMandatory { get; set; }

        public bool IsReadonly { get; set; }

        public int ShowOrder { get; set; }
        public string LookupCmd { get; set; }
        public string DeviceCmd { get; set; }
        public string NextCmd { get; set; }
        public string Title { get; set; }
        public bool ToShow { get; set; }
        public string TriggerText { get; set; }
        public int MaxWidth { get; set; }

        public string FontStyle { get; set; }

        public string TitleStyle { get; set; }

        /// <summary>
        /// Both conditions must hold, so a hidden column that holds URLs is not treated as a
        /// picture.
        /// </summary>
        public bool IsPicture { get { return ToShow && IsUrl; } }

        public Models.PageFieldFormats FieldFormat { get; set; }

        public bool ShowTitle { get; internal set; } = true;

        public bool SameCatalogLine { get; set; }

        internal string QueryTableName { get; set; }


        public override bool IsLatitude
        {
            // The setter stores the raw flag, but the getter also requires a numeric or text type,
            // so an Int column flagged as latitude still reads false.
            get { return base.IsLatitude && (Type == Models.ColType.Double || Type == Models.ColType.UnicodeChar); }
            set { base.IsLatitude = value; }
        }

        public override bool IsLongitude
        {
            get { return base.IsLongitude && (Type == Models.ColType.Double || Type == Models.ColType.UnicodeChar); }
            set
            {
                base.IsLongitude = value;
            }
        }

        public override string TableNameExpr
        {
            // A null QueryTableName falls back to the base expression; an empty string would not
            // fall back.
            get { return QueryTableName ?? base.TableNameExpr; }
        }

        public override string ColumnQuery
        {
            get
            {
                // A null or empty base query is returned as it is, with no rewrite.
                if(QueryTableName != null && !string.IsNullOrEmpty(base.ColumnQuery))
                {
                    // Every "table." prefix is swapped. With base table "T", QueryTableName "Q"
                    // and query "T.price", the result is "Q.price".
                    return base.ColumnQuery.Replace(base.TableNameExpr + ".", QueryTableName + ".");
                }
                return base.ColumnQuery;
            }

            set
            {
                base.ColumnQuery = value;
            }
        }
    }
}
