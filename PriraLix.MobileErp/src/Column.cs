/*
 * Builds the SQL pieces for a page column. A plain column is quoted as "table"."name", while one
 * with a ColumnQuery becomes a parenthesised subquery with NameInSelect as its alias.
 */
using PriraLix.MobileErp.Models;
using System;
using System.Text.RegularExpressions;

namespace PriraLix.MobileErp
{
    public class Column : TableColumn
    {
        private string _columnQuery;
        public virtual string ColumnQuery { get { return _columnQuery;}
            set { _columnQuery = Page.removeComments(value); } }

        public string SelectExpr { get { return Expr + " as " + NameInSelect; } }
        public string Expr { get {
                if (string.IsNullOrWhiteSpace(ColumnQuery))
                    return colName;
                // Example: "select sum(x) from t where id = {Id}" becomes "(select sum(x) from t
                // where id = ?) ". The match is lazy, so two placeholders stay separate.
                return "(" + Regex.Replace(ColumnQuery, @"\{.+?\}", "?")  + ") ";
            } }
        private string colName { get {
                if(string.IsNullOrEmpty(TableNameExpr))
                    return Name;
                return "\"" + TableNameExpr + "\".\"" + Name + "\"";
            } }

        public string NameInWhere { get {
                if (string.IsNullOrWhiteSpace(ColumnQuery))
                    return colName;
                // A computed column is filtered by its select alias, for example Orders_Total for
                // table Orders and column name Total.
                return NameInSelect;
            } }

        public string NameInSelect { get { return (TableNameExpr ?? string.Empty) + "_" + Name; } }
        public virtual string TableNameExpr {  get { return TableName; } }
        public bool Summarize { get; set; }
    }
}
