/*
 * Maps each ColType column type to a storage kind, a .NET type, an SQL type name, a default value
 * and a date pattern, and converts values between objects and text. ToString and Parse are the two
 * conversion directions. Parse turns stored text into a boxed long, double, int, DateTime or
 * trimmed string. ToString formats a value for display or as zero-padded text for sorting. Both
 * take their date patterns from DateFormat, and ToString fills the shared decFormats cache lazily,
 * one format string per decimal count.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace PriraLix.MobileErp.Models
{
    public static class ColTypeExtensions
    {
        /// <summary>
        /// Text that ToString returns for a true Bool; BoolN below is returned for false or null.
        /// Both are static fields rather than constants, so they can be reassigned at run time.
        /// </summary>
        public static string BoolY = "✓";
        public static string BoolN = "❐";
        /// <summary>
        /// Storage pattern for DateTime values, returned by DateFormat when forDisplay is false.
        /// </summary>
        public const string TimeFormat = "yyyy-MM-dd HH:mm:ss";
        /// <summary>
        /// Collapses the column types into three storage kinds: Int and Bool become Int, Float and
        /// PriShiftedInt become Float, and every other type, dates included, becomes Str.
        /// </summary>
        public static ColType InternalType(this ColType type)
        {
            switch (type)
            {
                case ColType.Int:
                case ColType.Bool:
                    return ColType.Int;

                case ColType.Float:
                case ColType.PriShiftedInt:
                    return ColType.Float;
            }
            return ColType.Str;
        }

        /// <summary>
        /// Leaves every type unchanged except Bool, which is reported as Int.
        /// </summary>
        public static ColType backofficeInternalType(this ColType type)
        {
            if (type == ColType.Bool)
                return ColType.Int;

            return type;
        }

        /// <summary>
        /// Bool, Int (as long) and the two floating types (as double) get their own .NET types;
        /// dates, text, icons and any other value all map to String.
        /// </summary>
        public static Type CSharpType(this ColType type)
        {
            switch (type)
            {
                case ColType.Bool:
                    return typeof(Boolean);

                case ColType.Int:
                    return typeof(long);

                case ColType.Float:
                case ColType.PriShiftedInt:
                    return typeof(double);

                default:
                    return typeof(String);
            }
        }

        /// <summary>
        /// Returns the SQL column type name for each type; any type not listed here yields an empty
        /// string.
        /// </summary>
        public static string sqlType(this ColType type)
        {
            switch (type)
            {
                case ColType.Bool:
                    return "boolint";

                case ColType.Int:
                    return "int";

                case ColType.Float:
                case ColType.PriShiftedInt:
                    return "float";

                case ColType.Str:
                case ColType.Text:
                case ColType.Icon:
                    return "text";

                case ColType.Date:
                    return "date";

                case ColType.Time:
                    return "time";

                case ColType.DateTime:
                    return "datetime";

                default:
                    return "";
            }
        }

        /// <summary>
        /// Forces the type of expr by arithmetic: Float prefixes 0.0 +, every non-Str type prefixes
        /// 0 +, and Str is normally returned unchanged. For example ExprCast(Float, 0, "X") gives
        /// "0.0 + X" and ExprCast(Int, 0, "X") gives "0 + X".
        /// </summary>
        public static string ExprCast(this ColType type, int width, string expr)
        {
            switch (type)
            {
                case ColType.Str:
                    {
                        // A one-wide Str whose expression starts with a colon gets the character
                        // literal '\0' added in front. expr[0] is read only when width is 1, so
                        // expr must then be non-empty.
                        if (width == 1 && expr[0] == ':')
                            return "'\\0' + " + expr;
                        return expr;
                    }
                case ColType.Float:
                    return "0.0 + " + expr;
                default:
                    return "0 + " + expr;
            }
        }

        /// <summary>
        /// Only Str and the three numeric types are editable; Bool, dates, Text and Icon are not.
        /// </summary>
        public static bool IsEditable(this ColType type)
        {
            switch (type)
            {
                case ColType.Str:
                case ColType.Int:
                case ColType.Float:
                case ColType.PriShiftedInt:
                    return true;
            }
            return false;
        }

        public static bool IsNumeric(this ColType type)
        {
            switch (type)
            {
                case ColType.Int:
                case ColType.Float:
                case ColType.PriShiftedInt:
                    return true;
            }
            return false;
        }

        public static bool IsDate(this ColType type)
        {
            switch (type)
            {
                case ColType.Date:
                case ColType.Time:
                case ColType.DateTime:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Dates and Int count as integers internally, as does a Str exactly one wide; every other
        /// type returns false.
        /// </summary>
        public static bool IsInternalInt(this ColType type, int width)
        {
            switch (type)
            {
                case ColType.Date:
                case ColType.Time:
                case ColType.DateTime:
                case ColType.Int:
                    return true;
                case ColType.Str:
                    return width == 1;
            }
            return false;
        }

        /// <summary>
        /// With forDisplay set, the culture-dependent standard formats "d" (short date) and "g"
        /// (short date and time) are used; otherwise fixed patterns whose text sorts in time order.
        /// Non-date types get an empty format.
        /// </summary>
        public static string DateFormat(this ColType type, bool forDisplay)
        {
            switch (type)
            {
                case ColType.Date:
                    return forDisplay ? "d" : "yyyy-MM-dd";
                case ColType.Time:
                    return forDisplay ? "HH:mm" : "HH:mm:ss";
                case ColType.DateTime:
                    return forDisplay ? "g" : TimeFormat;
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Value for an empty cell of each type: false, 0L, DateTime.MinValue or 0.0, and an empty
        /// string for every other type.
        /// </summary>
        public static object defaultValue(this ColType type)
        {
            switch (type)
            {
                case ColType.Bool:
                    return false;

                case ColType.Int:
                    return 0L;

                case ColType.Date:
                case ColType.Time:
                case ColType.DateTime:
                    return DateTime.MinValue;

                case ColType.Float:
                case ColType.PriShiftedInt:
                    return 0.0D;

                default:
                    return String.Empty;
            }
        }

        /// <summary>
        /// Cache of number format strings keyed by decimal count, filled by ToString when
        /// normalizeNumbers is set.
        /// </summary>
        private static Dictionary<int, string> decFormats = new Dictionary<int, string>();

        /// <summary>
        /// A string value is returned as is, whatever the type. for_sort produces fixed-width
        /// zero-padded text, and normalizeNumbers adds thousands separators. dateFormatProvider
        /// both selects the display date formats and formats normalized numbers.
        /// </summary>
        public static string ToString(this ColType type, Object value, int dec, IFormatProvider dateFormatProvider = null, bool for_sort = false, bool normalizeNumbers = false)
        {
            if (value != null && value is String)
                return (String)value;

            Object p = value;

            switch (type)
            {
                case ColType.Bool:
                    // A null Bool is shown as false.
                    if (value != null && (Boolean)value)
                        return BoolY;
                    return BoolN;

                case ColType.Date:
                case ColType.Time:
                case ColType.DateTime:
                    {
                        if (value == null || (value is string && ((string)value).Equals(string.Empty)))
                            p = DateTime.MinValue;
                        else
                            p = value;
                        // An empty date (MinValue) is shown as an empty string, but when sorting
                        // it is still formatted so that it orders before real dates.
                        if (!((DateTime)p != DateTime.MinValue) && !for_sort)
                            return String.Empty;
                        DateTime d = (DateTime)p;
                        // Display formats are used only when a provider is given and the text is
                        // not for sorting. Otherwise the fixed pattern is used, formatted with the
                        // provider or, if none is given, the invariant culture.
                        String format = type.DateFormat(dateFormatProvider != null && !for_sort);
                        return d.ToString(format, dateFormatProvider ?? System.Globalization.CultureInfo.InvariantCulture);
                    }
                case ColType.Float:
                case ColType.PriShiftedInt:
                    {
                        if (p == null)
                            return "0";

                        // Only double, float and long (a PriShiftedInt parsed as an integer) are
                        // accepted; any other boxed type throws on the cast.
                        double dbl = p is Double ? (double)p : p is Int64 ? (long)p : (float)p;
                        // Zero returns "0" in every mode, before the sort and normalize branches
                        // run.
                        if (dbl == 0.0D)
                            return "0";
                        if (for_sort)
                            return dbl.ToString("0000000000000000.00000");
                        if (!normalizeNumbers)
                            return dbl.ToString();

                        // A dec of zero or below means two decimals. For dec 3 the format is
                        // #,##0.###, and 1234.5 prints as 1,234.5 under the invariant culture; #
                        // digits drop trailing zeros.
                        int decimals = dec <= 0 ? 2 : dec;
                        string format;
                        if (!decFormats.TryGetValue(decimals, out format))
                        {
                            format = "#,##0." + new StringBuilder().Insert(0, "#", decimals).ToString();
                            decFormats.Add(decimals, format);
                        }
                        // A null provider here falls back to the current culture.
                        return dbl.ToString(format, dateFormatProvider);
                    }
                case ColType.Int:

                    if (p == null)
                        return "0";

                    // Accepts a boxed long or int; any other boxed type throws on the cast.
                    long inte = p is Int64 ? (long)p : (int)p;
                    if (inte == 0)
                        return "0";
                    if (!for_sort)
                    {
                        if (!normalizeNumbers)
                            return inte.ToString();
                        return inte.ToString("#,##0", dateFormatProvider);
                    }
                    // D20 zero-pads to 20 digits, so 42 becomes 00000000000000000042.
                    return inte.ToString("D20");
            }

            // Text, Icon and any other type not handled above use the value's own ToString, or an
            // empty string for null.
            if (p != null)
                return p.ToString();

            return String.Empty;
        }

        /// <summary>
        /// Turns stored text into a typed value. Numbers go through Double.Parse and Int64.Parse,
        /// which throw on text that is not a number; date parsing never throws.
        /// </summary>
        public static object Parse(this ColType type, String value, bool treatShiftedIntAsDouble = false)
        {
            switch (type)
            {
                case ColType.Bool:
                    // Bool yields a boxed int, not a Boolean: 1 for one of four marker strings and
                    // 0 for anything else, null included.
                    if (value == "1" || value == "X" || value == "Y" || value == "כ")
                        return 1;
                    return 0;

                case ColType.Date:
                case ColType.Time:
                case ColType.DateTime:
                    if (String.IsNullOrEmpty(value))
                        return DateTime.MinValue;
                    string format = type.DateFormat(false);
                    DateTime ret = DateTime.MinValue;
                    // Parses with the storage pattern in the current culture; on failure
                    // TryParseExact leaves ret as DateTime.MinValue, the same value returned for
                    // empty input.
                    DateTime.TryParseExact(value, format, null, System.Globalization.DateTimeStyles.None, out ret);
                    return ret;

                case ColType.Float:
                    return Double.Parse(value);

                case ColType.Int:
                    return Int64.Parse(value);

                case ColType.PriShiftedInt:
                    // PriShiftedInt parses to long unless the caller asks for double; ToString
                    // accepts either form.
                    if (treatShiftedIntAsDouble)
                        return Double.Parse(value);
                    return Int64.Parse(value);

                default:
                    // Every other type is returned trimmed; a null value throws here.
                    return value.Trim();
            }
        }
    }
}
