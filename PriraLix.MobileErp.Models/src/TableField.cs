using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace PriraLix.MobileErp.Models.DataModel
{
    /// <summary>
    /// A named, typed value (a field, a trigger's local variable, a query parameter), and the
    /// trigger engine's text helpers.
    /// Trigger scripts are statements separated by ';':
    ///   {Field} := select ...;   if cond then ...; elseif cond then ...; else ...; end if;
    ///   while cond do ...; end while;
    /// A condition is SQL put after "select 1 where ". Variables are written in braces: {Field},
    /// {ParentRecord.Field}, {previous.Field} (the value before the edit), {local.name},
    /// {system.constant}, {userparams.name} (start command), {returnvalueN} (last action),
    /// {gpsposition.latitude|longitude} (device), {message.name} and {page.message.name}.
    /// </summary>
    public class TableField
    {
        public enum Operations
        {
            none,
            Undefined,
            Insert,
            Update,
            Delete,
            DELETE_REC,
            QUERY
        }

        /// <summary>
        /// Value: resolved here; Field, ParentField, Message: named here, resolved by the caller.
        /// </summary>
        public enum VariableType
        {
            Value,
            Field,
            ParentField,
            Message
        }

        public class ControlFlowBlock
        {
            public string condition;
            public List<string> statements;
        }

        const string elseCondition = "1 = 1";

        public static Regex TriggerIfRegex = new Regex(@"^(?:(?<if_or_elseif>if|else\s*if)\s+(?<condition>.+?)\s+then\b(?<statement>.*)|(?<else>else)\b(?<statement>.*)|(?<end>end\s*if))$",
            RegexOptions.IgnoreCase | RegexOptions.Singleline);

        public static Regex TriggerWhileRegex = new Regex(@"^(?:(?<while_start>while)\s+(?<condition>.+?)\s+do\b(?<statement>.*)|(?<while_end>end\s*while))$",
            RegexOptions.IgnoreCase | RegexOptions.Singleline);

        static readonly Regex variableRegex = new Regex(@"\{(?<name>[^{}]+)\}");

        // Quoted strings are matched first so that comment marks inside them are kept.
        static readonly Regex commentRegex = new Regex(@"('(?:[^']|'')*')|--[^\n]*|/\*.*?\*/", RegexOptions.Singleline);

        private string displayText;

        public virtual object FieldValue { get; set; }
        public virtual ColType Type { get; set; }
        public virtual string ColumnName { get; set; }
        public virtual int Decimal { get; set; }
        public VariableType VarType { get; set; }

        public virtual string DisplayText
        {
            get { return displayText ?? Type.ToString(FieldValue, Decimal); }
            set { displayText = value; }
        }

        /// <summary>
        /// Removes "--" line comments and "/* */" comments outside quoted strings.
        /// </summary>
        public static string RemoveComments(string s)
        {
            return s == null ? null : commentRegex.Replace(s, m => m.Groups[1].Value);
        }

        /// <summary>
        /// {system.name}: the value of the constant, matched ignoring case; null if there is none.
        /// </summary>
        public static TableField ReplaceConstant(string name, Dictionary<string, Func<string>> constants)
        {
            if (constants == null || name == null || !name.StartsWith("system.", StringComparison.OrdinalIgnoreCase))
                return null;
            foreach (var constant in constants)
                if (string.Equals(constant.Key, name.Substring(7), StringComparison.OrdinalIgnoreCase))
                    return new TableField { ColumnName = name, Type = ColType.String, FieldValue = constant.Value?.Invoke() };
            return null;
        }

        /// <summary>
        /// Replaces each {variable} in text. With a fieldlist, each becomes a "?" parameter and its
        /// field is added to fieldlist in order; without one, resolved values are written into the
        /// text and the other variables are left as they are. The text is trimmed. An unknown
        /// constant fails: error is set and false returned.
        /// </summary>
        public static bool ReplaceVariables(Position pos, ref string text, string[] retValues, ConcurrentDictionary<string, TableField> localvars,
            List<TableField> fieldlist, string entname, string colname, Operations curop, ref string error,
            Dictionary<string, Func<string>> constants, Func<string, TableField> getStartParam)
        {
            if (text == null)
                return true;
            string unknown = null;
            text = variableRegex.Replace(text, m =>
            {
                var field = variable(m.Groups["name"].Value.Trim(), pos, retValues, localvars, curop, constants, getStartParam);
                if (field == null)
                {
                    unknown = unknown ?? m.Value;
                    return m.Value;
                }
                if (fieldlist == null)
                    return field.VarType == VariableType.Value ? field.DisplayText : m.Value;
                fieldlist.Add(field);
                return "?";
            }).Trim();
            if (unknown == null)
                return true;
            error = $"An error was found - please check the triggers of {entname}{colname} .\r\n Constant {unknown} does not exist.";
            return false;
        }

        static TableField variable(string name, Position pos, string[] retValues, ConcurrentDictionary<string, TableField> localvars, Operations curop,
            Dictionary<string, Func<string>> constants, Func<string, TableField> getStartParam)
        {
            string lower = name.ToLower();
            TableField found;
            if (lower.StartsWith("local."))
                return localvars != null && localvars.TryGetValue(lower, out found)
                    ? new TableField { ColumnName = lower, Type = found.Type, Decimal = found.Decimal, FieldValue = found.FieldValue }
                    : new TableField { ColumnName = lower, Type = ColType.String };
            if (lower == "system.currentop")
                return new TableField { ColumnName = name, Type = ColType.String, FieldValue = curop.ToString() };
            if (lower.StartsWith("system."))
                return ReplaceConstant(name, constants);
            if (lower.StartsWith("userparams."))
            {
                found = getStartParam?.Invoke(name.Substring(11));
                return new TableField { ColumnName = name, Type = found?.Type ?? ColType.String, FieldValue = found?.FieldValue };
            }
            if (lower.StartsWith("returnvalue"))
            {
                int n;
                bool has = int.TryParse(lower.Substring(11), out n) && retValues != null && n >= 0 && n < retValues.Length;
                return new TableField { ColumnName = name, Type = ColType.String, FieldValue = has ? retValues[n] : string.Empty };
            }
            if (lower == "gpsposition.latitude" || lower == "gpsposition.longitude")
                return new TableField { ColumnName = name, Type = ColType.Float, FieldValue = pos == null ? null : (object)(lower.EndsWith("latitude") ? pos.Latitude : pos.Longitude) };
            if (lower.StartsWith("message."))
                return new TableField { ColumnName = name.Substring(8), Type = ColType.String, VarType = VariableType.Message };
            int at = lower.IndexOf(".message.");
            if (at > 0)
                return new TableField { ColumnName = name.Substring(0, at) + name.Substring(at + 8), Type = ColType.String, VarType = VariableType.Message };
            if (lower.StartsWith("previous."))
                return new TableField { ColumnName = name.Substring(9), VarType = VariableType.ParentField };
            return new TableField { ColumnName = name, VarType = VariableType.Field };
        }

        /// <summary>
        /// Parses an if/elseif/else chain that starts at statements[i]. Returns its blocks (else
        /// gets a condition that always holds) with i on the closing "end if", or null when the
        /// chain is malformed or never closed. Nested ifs stay whole in their block.
        /// </summary>
        public static List<ControlFlowBlock> ParseIfBlock(string[] statements, ref int i)
        {
            var blocks = new List<ControlFlowBlock>();
            ControlFlowBlock block = null;
            int depth = 0;
            for (; i < statements.Length; i++)
            {
                var statement = statements[i]?.Trim();
                if (string.IsNullOrEmpty(statement))
                    continue;
                var m = TriggerIfRegex.Match(statement);
                bool isIf = isIfStart(m);
                if (block != null && (depth > 0 || isIf || !m.Success))
                {
                    depth += isIf ? 1 : m.Groups["end"].Success ? -1 : 0;
                    block.statements.Add(statement);
                    continue;
                }
                if (block != null && m.Groups["end"].Success)
                    return blocks;
                if (!m.Success || m.Groups["end"].Success || isIf != (block == null) || block?.condition == elseCondition)
                    return null;
                block = new ControlFlowBlock { condition = m.Groups["else"].Success ? elseCondition : m.Groups["condition"].Value.Trim(), statements = new List<string>() };
                blocks.Add(block);
                statement = m.Groups["statement"].Value.Trim();
                if (statement.Length > 0)
                {
                    block.statements.Add(statement);
                    depth += isIfStart(TriggerIfRegex.Match(statement)) ? 1 : 0;
                }
            }
            return null;
        }

        /// <summary>
        /// Parses a while loop that starts at statements[i]. Returns its condition and body with i
        /// on the closing "end while", or null when it is malformed or never closed.
        /// </summary>
        public static ControlFlowBlock ParseWhileBlock(string[] statements, ref int i)
        {
            var m = TriggerWhileRegex.Match(statements[i]?.Trim() ?? string.Empty);
            if (!m.Groups["while_start"].Success)
                return null;
            var block = new ControlFlowBlock { condition = m.Groups["condition"].Value.Trim(), statements = new List<string>() };
            int depth = 0;
            var statement = m.Groups["statement"].Value.Trim();
            while (true)
            {
                if (statement.Length > 0)
                {
                    m = TriggerWhileRegex.Match(statement);
                    if (m.Groups["while_end"].Success && depth-- == 0)
                        return block;
                    depth += m.Groups["while_start"].Success ? 1 : 0;
                    block.statements.Add(statement);
                }
                if (++i >= statements.Length)
                    return null;
                statement = statements[i]?.Trim() ?? string.Empty;
            }
        }

        static bool isIfStart(Match m)
        {
            return "if".Equals(m.Groups["if_or_elseif"].Value, StringComparison.OrdinalIgnoreCase);
        }
    }
}
