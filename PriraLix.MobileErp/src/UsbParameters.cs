/*
 * Plain settings holders for USB serial parameters, device command columns and phone-number pages.
 * PhoneNumPageCol turns a templated page title into an SQL select that concatenates the title
 * literals with column values. It runs that select on the active connection to build PhoneEntry
 * items.
 */
using System;
using System.Linq;

namespace PriraLix.MobileErp
{
    public class UsbParameters
    {
        /// <summary>
        /// Default line settings are 9600 baud, 8 data bits and 1 stop bit. Parity is left at 0.
        /// </summary>
        public int BaudRate { get; internal set; } = 9600;
        public int DataBits { get; internal set; } = 8;
        public int StopBits { get; internal set; } = 1;
        public int Parity { get; internal set; }
    }

    public class DeviceCmdCol
    {
        public string NavigateColName { get; set; }
        public string DialColName { get; set; }
    }

    public class PhoneNumPageCol
    {
        string selectQuery;

        public string PageName { get; set; }
        public string PhoneNumColName { get; set; }
        public string PageTitle { get; set; }
        public string NextCmdName { get; set; }
        public string NextCmdTitle { get; set; }
        public string TableName { get; set; }
        public string PkName { get; set; }
        /// <summary>
        /// Built once and cached. Building it also fills SelectQueryParams, so the parameters stay
        /// null until SelectQuery is first read.
        /// </summary>
        public string SelectQuery => selectQuery ?? (selectQuery = constructSelectQuery());

        public object[] SelectQueryParams { get; set; }

        /// <summary>
        /// Each "{COL}" in PageTitle becomes a column in an SQL concatenation, and the text around
        /// it becomes bound parameters. For example, "Order {ORD} for {CUST}" gives "? || ORD || ?
        /// || CUST || ?" with parameters "Order ", " for " and "". Three string types follow,
        /// matching the three selected columns in count.
        /// </summary>
        string constructSelectQuery()
        {
            var firstParamInPl = string.Empty;
            var pageTitle = PageTitle;
            var orderedParams = new System.Collections.Generic.List<object>();

            foreach (System.Text.RegularExpressions.Match match in System.Text.RegularExpressions.Regex.Matches(pageTitle, "(?<=\\{).+?(?=\\})"))
            {
                var s = $"{{{match.Value}}}";
                var ind = pageTitle.IndexOf(s);

                if (ind < 0)
                {
                    continue;
                }

                orderedParams.Add(pageTitle.Substring(0, ind));
                firstParamInPl += $"? || {match.Value} || ";
                pageTitle = pageTitle.Substring(ind + s.Length);
            }
            firstParamInPl += "?";
            orderedParams.Add(pageTitle);

            orderedParams.Add(typeof(string));
            orderedParams.Add(typeof(string));
            orderedParams.Add(typeof(string));
            SelectQueryParams = orderedParams.ToArray();

            return $"select {PkName}, {PhoneNumColName}, {firstParamInPl} from {TableName} where {PhoneNumColName} <> ''";
        }

        /// <summary>
        /// Runs the query on every access. The arguments are read left to right, so SelectQuery is
        /// built before SelectQueryParams is read. In right-to-left layouts, each title is prefixed
        /// with a right-to-left mark.
        /// </summary>
        public System.Collections.Generic.List<PhoneEntry> Phones => Connection.ActiveConnection.ExecuteQuery(SelectQuery, SelectQueryParams).Select(r => new PhoneEntry { PK = r[0] as string, PhoneNum = r[1] as string, Title = (Translate.RTL ? "\u200F" : string.Empty) + (r[2] as string) }).ToList();
    }

    public class PhoneEntry
    {
        public string PK { get; set; }
        public string PhoneNum { get; set; }
        public string Title { get; set; }
    }
}
