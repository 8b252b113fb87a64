/*
 * Wraps one column's value for a record or form. It holds the value as the server sent it and an
 * optional pending edit, and FieldValue prefers the pending edit when one is set. Setting either
 * value rebuilds DisplayText through ValueToString, and DisplayText raises PropertyChanged for
 * bound UI. Static helpers turn text into typed values by ColType, test whether text parses, and
 * adjust text for right-to-left layouts. Further members render the current value for sorting,
 * action parameters and database storage, and read column metadata through Col.
 */
using PriraLix.MobileErp.Models;
using PriraLix.MobileErp.Models.DataModel;
using System;
using System.Linq;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Globalization;
using System.Collections.Generic;


namespace PriraLix.MobileErp
{
    public class Field : TableField, INotifyPropertyChanged
    {
        /// <summary>
        /// Left-to-right mark that ConvertHebewText puts before Latin text with symbols in RTL
        /// mode, and that ReverseConvertHebewText strips off again.
        /// </summary>
        private const string UnicodeLRM = "\u200E";

        private Column col;
        /// <summary>
        /// Cached from col.Type by the Col setter, so Type never goes back to the column
        /// afterwards.
        /// </summary>
        private ColType type;
        private bool hideInTableMode;
        private object _backingFieldForValue;
        private object _backingFieldForPendingValue;
        private string _backingFieldForDisplayText;


        public event PropertyChangedEventHandler PropertyChanged;


        /// <summary>
        /// The setter reads value.Type at once, so assigning a null column throws here.
        /// </summary>
        protected virtual Column Col
        {
            get { return col; }
            set
            {
                col = value;
                type = col.Type;
            }
        }
        public string SelectExpr { get { return col.SelectExpr; } }
        public virtual bool IsPassword { get { return false; } }
        public virtual bool IsPhoneNumber { get { return false; } }
        public virtual bool IsEmail { get { return false; } }
        /// <summary>
        /// Integer counts as numeric along with the two floating types.
        /// </summary>
        public virtual bool IsNumeric { get { return IsDecimal || Type == ColType.Integer; } }
        public virtual bool IsDecimal { get { return Type == ColType.Float || Type == ColType.Double; } }
        public virtual bool IsId { get { return Col.IsId; } }
        public virtual bool IsReadonly { get { return true; } }

        /// <summary>
        /// A non-null PendingValue shadows Value, so clearing the pending edit falls back to the
        /// server value.
        /// </summary>
        public override object FieldValue { get { return PendingValue ?? Value; } }
        public virtual bool HideInTableMode
        {
            get { return hideInTableMode; }
            set
            {
                hideInTableMode = value;
            }
        }

        public override ColType Type { get { return type; } }

        /// <summary>
        /// The current value of the field - as published in the server and not as in the application.
        /// </summary>
        public object Value
        {
            get { return _backingFieldForValue; }
            set
            {
                // On object this is a reference comparison, so a freshly boxed number equal to the
                // old one still counts as a change and rebuilds the display text.
                if (_backingFieldForValue != value)
                {
                    _backingFieldForValue = value;
                    updateDisplayText();
                }
            }
        }

        /// <summary>
        /// A value that is assigned to the action. This is used for forms, where a number of fields are assigned with new values, 
        /// and then sent to the server - if the server allows it.
        /// </summary>
        public object PendingValue
        {
            get { return _backingFieldForPendingValue; }
            set
            {
                if (_backingFieldForPendingValue != value)
                {
                    _backingFieldForPendingValue = value;
                    updateDisplayText();
                }
            }
        }

        public override string DisplayText
        {
            get
            {
                // Built lazily on first read when no value setter has produced it yet.
                if (_backingFieldForDisplayText == null)
                {
                    updateDisplayText();
                }
                return _backingFieldForDisplayText;
            }
            set
            {
                // PropertyChanged fires only when the text actually changes.
                if (_backingFieldForDisplayText == null || !_backingFieldForDisplayText.Equals(value))
                {
                    _backingFieldForDisplayText = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// CallerMemberName supplies the calling property's name, so a call from the DisplayText
        /// setter announces "DisplayText".
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public Field(Column col)
        {
            Col = col;
        }

        /// <summary>
        /// Null here makes IsNewRecord false, so the "#" new-record placeholder in
        /// updateDisplayText needs a subclass that returns a record.
        /// </summary>
        protected virtual Record Rec { get { return null; } }

        /// <summary>
        /// Returns a string representation of the value
        /// </summary>
        public override string ToString()
        {
            // Numeric types use the app's number format; all other types use the current culture.
            if (type.IsNumeric())
            {
                return type.ToString(FieldValue, Decimal, Translate.NumberFormat);
            }
            else
                return type.ToString(FieldValue, Decimal, Translate.CurrentCulture);
        }

        /// <summary>
        /// Both fields must have the same ColType, and a null value on either side yields false, so
        /// two empty fields are not equal.
        /// </summary>
        public bool IsEqual(Field other)
        {
            if (Type != other.Type)
            {
                return false;
            }

            var value = FieldValue;
            var otherValue = other.FieldValue;

            if (value == null || otherValue == null)
            {
                return false;
            }

            switch (Type)
            {
                case ColType.Bool:
                    return (bool)value == (bool)otherValue;
                case ColType.Date:
                case ColType.DateTime:
                case ColType.Time:
                    // An empty string in a date column counts as no date and never compares equal.
                    if ((value is string && value.Equals(string.Empty)) ||
                        (otherValue is string && otherValue.Equals(string.Empty)))
                    {
                        return false;
                    }
                    else
                        return (DateTime)value == (DateTime)otherValue;

                case ColType.Double:
                case ColType.Float:
                    // Either side may be boxed as double or float; both are widened to double, so
                    // 1.5f and 1.5 compare equal.
                    double val = value is double ? (double)value : (float)value;
                    double otherVal = otherValue is double ? (double)otherValue : (float)otherValue;
                    return val == otherVal;
                case ColType.Integer:
                    // Same widening for Integer: a boxed int and a boxed long holding 7 compare
                    // equal.
                    long v = value is long ? (long)value : (int)value;
                    long ov = otherValue is long ? (long)otherValue : (int)otherValue;
                    return v == ov;
                case ColType.Password:
                case ColType.Clob:
                case ColType.Memo:
                case ColType.Line:
                    return string.Equals(value as string, otherValue as string);
                default:
                    // Object reference comparison for all remaining types.
                    return value == otherValue;
            }
        }

        public virtual bool IsNewRecord
        {
            get { return Rec?.IsNewRecord == true; }
        }


        public string SortString
        {
            // Same formatter with no format provider and the trailing flag set, giving a
            // culture-independent string for ordering.
            get { return type.ToString(FieldValue, Decimal, null, true); }
        }

        /// <summary>
        /// A string used OrderBy queries
        /// </summary>
        public string FieldQuery
        {
            get { return col.ColumnQuery; }
        }

        /// <summary>
        /// Returns true iff the field contains the empty value
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                if (FieldValue == null)
                {
                    return true;
                }

                // A non-null value still counts as empty when it renders the same as null does
                // with zero decimals.
                return type.ToString(FieldValue, Decimal, null, true).Equals(type.ToString(null, 0, null, true));
            }
        }

        /// <summary>
        /// Returns a string representation of the value
        /// </summary>
        public string ValueToString(object value)
        {
            // Without a column there is no type to format by, so the plain ToString is used and
            // null stays null.
            if (col == null)
            {
                return value?.ToString();
            }

            try
            {
                if (type.IsNumeric())
                {
                    return type.ToString(value, Decimal, Translate.NumberFormat, false, true);
                }
                else
                    return type.ToString(value, Decimal, Translate.CurrentCulture, false, true);
            }
            catch (Exception exc)
            {
                // On a conversion failure the exception is logged, then an error naming
                // table.column and the value is shown, and the type's default value is rendered
                // instead.
                Logger.AddErrorToLog(exc, false);
            }
            App.INSTANCE.ShowError("Type mismatch when trying to set column: " + TableName + "." + ColumnName + ", with value: " + value,
                true, "message_title");
            return type.defaultValue().ToString();
        }

        protected virtual void updateDisplayText()
        {
            string displayText = ValueToString(FieldValue);

            // An ID column of a new record that has no value yet shows "#" plus the record's
            // NewRecordId.
            if (IsId && IsEmpty && IsNewRecord)
            {
                displayText = "#" + Rec.NewRecordId;
            }
            DisplayText = displayText;
        }


        /// <summary>
        /// This method returns a value from a string. Used when converting a text to value.
        /// </summary>
        public static object ValueFromString(string value, ColType tp)
        {
            // Null is treated as empty text, and Translate.TrimChars are cut from both ends before
            // parsing.
            string val = (value ?? string.Empty).Trim(Translate.TrimChars);
            long lval;
            switch (tp)
            {
                case ColType.Integer:
                    // The conditional's type is long, so a failed parse returns a boxed long 0.
                    return long.TryParse(val, NumberStyles.Number, Translate.CurrentCulture, out lval) ? lval : 0;
                case ColType.Password:
                case ColType.Line:
                    return val;
                case ColType.Date:
                case ColType.DateTime:
                case ColType.Time:
                    DateTime d;
                    // Unlike the numeric cases, this parse uses the thread's culture; unparsable
                    // text becomes DateTime.MinValue.
                    if (!DateTime.TryParse(val, out d))
                    {
                        return DateTime.MinValue;
                    }
                    return d;
                case ColType.Bool:
                    // Only text parsing to a non-zero integer is true: "1" and "5" give true,
                    // while "0" and "y" give false.
                    return long.TryParse(val, out lval) && lval != 0;

                case ColType.Float:
                case ColType.Double:
                    double dval;
                    if (!double.TryParse(val, NumberStyles.Number, Translate.CurrentCulture, out dval))
                    {
                        Logger.AddMessageToLog("Field: ValueFromString - could not convert float to value " + val, false);
                        return 0d;
                    }
                    return dval;
            }

            // Types not handled above get their type's default value.
            return tp.defaultValue();
        }

        /// <summary>
        /// Uses the same parsing as ValueFromString but reports success instead of a value;
        /// Password and Line always pass, and types without a case return false.
        /// </summary>
        public static bool CanParseValue(string value, ColType tp)
        {
            string val = (value ?? string.Empty).Trim(Translate.TrimChars);
            long lval;
            switch (tp)
            {
                case ColType.Integer:
                    return long.TryParse(val, NumberStyles.Number, Translate.CurrentCulture, out lval);
                case ColType.Float:
                case ColType.Double:
                    double dval;
                    return double.TryParse(val, NumberStyles.Number, Translate.CurrentCulture, out dval);
                case ColType.Password:
                case ColType.Line:
                    return true;
                case ColType.Date:
                case ColType.DateTime:
                case ColType.Time:
                    DateTime d;
                    return DateTime.TryParse(val, out d);
                case ColType.Bool:
                    return long.TryParse(val, out lval) && lval != 0;
            }
            return false;
        }

        public string ConvertHebrewText(bool notParted)
        {
            // Line and Memo count as string types for the left-to-right mark handling.
            return ConvertHebewText(DisplayText, IsNumeric, notParted, Type == ColType.Line || Type == ColType.Memo);
        }

        public static string ConvertHebewText(string text, bool isNumeric, bool notParted, bool isStringType)
        {
            if (Translate.RTL)
            {
                string rec = text;
                if (isNumeric)
                {
                    // With notParted, a leading non-digit moves to the end, so "-5" becomes "5-".
                    if (notParted && !char.IsDigit(rec[0]))
                    {
                        rec = rec.Substring(1) + rec[0];
                    }
                }
                else if (isStringType && !rec.IsRTLString() && rec.HasSymbols())
                {
                    // Latin text containing symbols gets a leading left-to-right mark.
                    rec = UnicodeLRM + rec;
                }
                return rec;
            }
            return text;
        }

        public static string ReverseConvertHebewText(string text, bool isNumeric, bool notParted, bool isStringType)
        {
            if (Translate.RTL)
            {
                string rec = text;
                if (isNumeric)
                {
                    // Undoes the move above: "5-" becomes "-5" again.
                    if (notParted && !char.IsDigit(rec.LastOrDefault()))
                    {
                        rec = rec.LastOrDefault() + rec.Substring(0, rec.Length - 1);
                    }
                }
                else if (isStringType && !rec.IsRTLString() && rec.HasSymbols() && UnicodeLRM.Equals(rec.FirstOrDefault().ToString()))
                {
                    rec = rec.Remove(0, 1);
                }
                return rec;
            }
            return text;
        }

        /// <summary>
        /// Normalises an incoming value to the column's type before storing it as PendingValue;
        /// null clears the pending edit.
        /// </summary>
        internal void SetPendingValue(object value)
        {
            object pendingVal = null;
            if (value == null)
            {
                PendingValue = null;
                return;
            }

            switch (Type)
            {
                case ColType.Integer:
                    if (value is int || value is long)
                    {
                        // Both int and long are stored as long.
                        pendingVal = Convert.ToInt64(value);
                    }
                    else if (value is string)
                    {
                        long l;
                        pendingVal = long.TryParse(value as string, NumberStyles.Number, Translate.CurrentCulture, out l) ? l : 0;
                    }
                    else
                    {
                        pendingVal = 0;
                    }
                    break;
                case ColType.Password:
                case ColType.Line:
                    pendingVal = value is string ? value : string.Empty;
                    break;
                case ColType.Date:
                case ColType.DateTime:
                case ColType.Time:
                    if (value is DateTime)
                    {
                        pendingVal = value;
                    }
                    else if (value is string)
                    {
                        DateTime d;
                        // A string that is not a date, or any other non-DateTime value, becomes
                        // the current time.
                        pendingVal = DateTime.TryParse(value?.ToString(), out d) ? d : DateTime.Now;
                    }
                    else
                    {
                        pendingVal = DateTime.Now;
                    }
                    break;
                case ColType.Bool:
                    if (value is bool)
                    {
                        pendingVal = value;
                    }
                    else if (value is long)
                    {
                        long l;
                        long.TryParse(value?.ToString(), out l);
                        // Numeric inputs are true only when they equal 1, so 2 gives false.
                        pendingVal = l == 1;
                    }
                    else if (value is double)
                    {
                        double l;
                        double.TryParse(value?.ToString(), out l);
                        pendingVal = l == 1;
                    }
                    else if (value is int)
                    {
                        int l;
                        int.TryParse(value?.ToString(), out l);
                        pendingVal = l == 1;
                    }
                    else if (value is string)
                    {
                        // Strings are true for "y" in any case or for "1"; everything else is
                        // false.
                        pendingVal = "y".Equals(value as string, StringComparison.CurrentCultureIgnoreCase) || "1".Equals(value as string);
                    }
                    else
                    {
                        pendingVal = false;
                    }
                    break;
                case ColType.Float:
                case ColType.Double:
                    if (value is int || value is long || value is double || value is float)
                    {
                        // Any boxed number is widened to double.
                        pendingVal = Convert.ToDouble(value);
                    }
                    else if (value is string)
                    {
                        double l;
                        pendingVal = double.TryParse(value as string, NumberStyles.Number, Translate.CurrentCulture, out l) ? l : 0;
                    }
                    else
                    {
                        pendingVal = 0d;
                    }
                    break;
                default:
                    // Types without a case are stored as given.
                    pendingVal = value;
                    break;
            }
            PendingValue = pendingVal;
        }

        public void AssignValue(string value)
        {
            // Text is parsed by column type first, so "abc" in an Integer column becomes 0.
            var val = ValueFromString(value, type);
            PendingValue = val;
        }

        public override string ColumnName { get { return Col?.Name; } }

        public bool IsPK { get { return Col.IsPK; } }

        public bool IsFK { get { return Col.IsFK; } }

        public bool IsUrl { get { return Col.IsUrl; } }

        public bool IsFileDesc { get { return Col.IsFileDesc; } }

        public bool IsLongitude { get { return Col.IsLongitude; } }

        public bool IsLatitude { get { return Col.IsLatitude; } }

        public bool IsDeletionMarker { get { return Col.IsDeletionMarker; } }

        public bool IncludeAlways { get { return Col.IncludeAlways; } }

        public override int Decimal { get { return Col.Decimal; } }

        public virtual string Title { get { return string.Empty; } }

        public string TableName { get { return Col.TableName; } }

        /// <summary>
        /// Renders the current value as a text parameter for a server action; null gives an empty
        /// string.
        /// </summary>
        public string ActionParamValue
        {
            get
            {
                if (FieldValue == null)
                {
                    return string.Empty;
                }

                if (type.IsDate())
                {
                    var time = FieldValue is DateTime ? (DateTime)FieldValue : DateTime.MinValue;
                    // A non-DateTime value or DateTime.MinValue means no date and gives an empty
                    // string.
                    if (time.Equals(DateTime.MinValue))
                    {
                        return string.Empty;
                    }

                    if (type != ColType.Time)
                    {

                        if (Connection.ActiveConnection?.ServerType == ServerTypes.FlexiErp)
                        {
                            // The quoted slashes are literal, so the culture's date separator is
                            // not used.
                            return time.ToString("dd'/'MM'/'yy");
                        }
                        else
                            return time.ToString("yyyyMMdd");
                    }
                    else
                        return time.ToString("HH:mm");
                }

                if (type == ColType.Bool)
                {
                    // False is sent as an empty string and true as "Y".
                    if ((bool)FieldValue == false)
                    {
                        return string.Empty;
                    }
                    else
                    {
                        return "Y";
                    }
                }

                return ToString();
            }
        }

        /// <summary>
        /// A value that is used when saving the value to the DB. This is different than the FieldValue property, which is used also in the UI.
        /// </summary>
        public object DBValue
        {
            get { return convertToDbValue(FieldValue); }
        }

        /// <summary>
        /// Maps a value to the form stored in the database according to the type's internal type;
        /// null is replaced by the type's default first.
        /// </summary>
        internal object convertToDbValue(object value)
        {
            if (value == null)
            {
                value = type.defaultValue();
            }
            switch (type.InternalType())
            {
                case ColType.Integer:
                    long l;
                    if (value is bool)
                    {
                        // Booleans are stored as 1 or 0, and an int is widened; any other boxed
                        // type is cast straight to long.
                        l = ((bool)value) ? 1 : 0;
                    }
                    else if (value is int)
                    {
                        l = (int)value;
                    }
                    else l = (long)value;
                    return l;
                case ColType.Line:
                    // Formatted text using the column's decimal count.
                    return type.ToString(value, Decimal);
                case ColType.Float:
                    return value is double ? (double)value : (float)value;
            }
            // Internal types without a case are stored as an empty string.
            return string.Empty;
        }

        /// <summary>
        /// If true, the Title property is always assumed to be an empty string, regardless of the column's Caption property.
        /// </summary>
        public bool IgnoreTitles { get; internal set; }
    }
}
