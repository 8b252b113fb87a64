/*
 * Unit tests that call the model classes directly, with no running app: a sync payload's JSON
 * round trip, a shifted-int column's parse and write-back, and the trigger-text helpers on
 * TableField (variable replacement, IF and WHILE block parsing, comment removal). The two
 * ReplaceVariables tests share the static locals and constants dictionaries below.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using PriraLix.MobileErp.Models;
using PriraLix.MobileErp.Models.DataModel;
using Xunit;

namespace PriraLix.MobileErp.Tests
{
    public class ModelsTests
    {
        [Fact]
        public void SyncDataWithTableRowsSurvivesJsonRoundTrip()
        {
            var table = new Table();
            table.Columns.Add(new TableColumn { Name = "CustId", Type = ColType.Int, IsPK = true });
            table.Columns.Add(new TableColumn { Name = "CustName", Type = ColType.Str });
            table.Name = "Customers";
            var row = new TableRow(table) { Op = CrudOp.Replace };
            row["CustId"] = "7";
            row["CustName"] = "Dana \"Ltd\"";
            table.Rows.Add(row);
            // The delete row's null second value must come back as null, not as an empty string.
            table.Rows.Add(new TableRow(table) { Op = CrudOp.Delete, RawData = new[] { "8", null } });
            // A text that looks like a date stays as it was written.
            table.Rows.Add(new TableRow(table) { Op = CrudOp.Replace, RawData = new[] { "9", "2026-11-02T10:00:00" } });
            var sent = new SyncData { Tables = new List<Table> { table }, ClientChanges = new List<Change>(), Timestamp = "20240101120000" };

            var back = SyncData.fromJson(sent.toJson());

            // The whole payload is compared first; the asserts below then pin the parts that
            // matter.
            Assert.True(sent.Equals(back));
            var t = Assert.Single(back.Tables);
            // The column's table name is never set here, yet the round trip is expected to fill it
            // with the table's name.
            Assert.Equal("Customers", t.Columns[1].TableName);
            Assert.Equal(ColType.Int, t.Columns[0].Type);
            Assert.True(t.Columns[0].IsPK);
            Assert.Equal("Dana \"Ltd\"", t.Rows[0]["CustName"]);
            Assert.Equal(CrudOp.Replace, t.Rows[0].Op);
            Assert.Null(t.Rows[1]["CustName"]);
            Assert.Equal(CrudOp.Delete, t.Rows[1].Op);
            Assert.Equal("2026-11-02T10:00:00", t.Rows[2]["CustName"]);
        }

        /// <summary>
        /// The one local variable, 3L, that {local.factor} resolves to.
        /// </summary>
        static readonly ConcurrentDictionary<string, TableField> locals = new ConcurrentDictionary<string, TableField>
        {
            ["local.factor"] = new TableField { ColumnName = "local.factor", Type = ColType.Int, FieldValue = 3L }
        };
        static readonly Dictionary<string, System.Func<string>> constants = new Dictionary<string, System.Func<string>> { ["language"] = () => "he" };

        [Fact]
        public void ParsedShiftedIntIsWrittenBackAsItWasRead()
        {
            // Parsing and then writing back with argument 0 must give the same text, "1234".
            Assert.Equal("1234", ColType.PriShiftedInt.ToString(ColType.PriShiftedInt.Parse("1234"), 0));
        }

        [Fact]
        public void ReplaceVariablesTurnsVariablesIntoParametersInOrder()
        {
            // The surrounding spaces are expected to be trimmed from the result.
            string query = " select {Qty} * {local.factor} where {system.Language} = {returnvalue1} and {ParentRecord.Cust} = {previous.Qty} ";
            var fields = new List<TableField>();
            string error = null;

            // With a field list passed, each variable becomes a ? parameter and one TableField is
            // added for it, in the order it appears in the text.
            bool ok = TableField.ReplaceVariables(new Position { Latitude = 32.1 }, ref query, new[] { "1", "he" }, locals, fields, "Order", ".Qty",
                TableField.Operations.Update, ref error, constants, name => null);

            Assert.True(ok);
            Assert.Null(error);
            Assert.Equal("select ? * ? where ? = ? and ? = ?", query);
            Assert.Equal(new[] { "Qty", "local.factor", "system.Language", "returnvalue1", "ParentRecord.Cust", "Qty" }, fields.ConvertAll(f => f.ColumnName));
            // {returnvalue1} takes index 1 of the return values, "he", not "1". {previous.Qty}
            // becomes plain "Qty" with the ParentField type. The record fields stay null.
            Assert.Equal(new object[] { null, 3L, "he", "he", null, null }, fields.ConvertAll(f => f.FieldValue));
            Assert.Equal(TableField.VariableType.Field, fields[0].VarType);
            Assert.Equal(TableField.VariableType.Value, fields[1].VarType);
            Assert.Equal(TableField.VariableType.ParentField, fields[5].VarType);
        }

        [Fact]
        public void ReplaceVariablesWithoutFieldListWritesValuesAndFailsOnUnknownConstant()
        {
            // With no field list, values are written into the text instead: {local.factor} becomes
            // "3", and the record field {Qty} is left as it is.
            string text = "Factor {local.factor} for {Qty}";
            string error = null;
            Assert.True(TableField.ReplaceVariables(null, ref text, null, locals, null, "Order", null, TableField.Operations.none, ref error, constants, null));
            Assert.Equal("Factor 3 for {Qty}", text);

            text = "select {system.nosuch}";
            // An unknown system constant makes the call return false, and the error text names the
            // placeholder.
            Assert.False(TableField.ReplaceVariables(null, ref text, null, locals, new List<TableField>(), "Order", ".Qty", TableField.Operations.none, ref error, constants, null));
            Assert.Contains("{system.nosuch}", error);
        }

        [Fact]
        public void ParseIfBlockSplitsTheChainAndKeepsNestedIfsWhole()
        {
            // Splitting on ';' puts the IF at index 1. The nested if's "end if" falls at index 4,
            // and the chain's own "end if" at 6.
            var statements = ("{X} := select 0; IF {A} > 1 THEN {B} := select 1; {C} := select 2; "
                + "elseif {A} = 0 then if {D} = 1 then {B} := select 5; end if; else {B} := select 3; end if; {E} := select 9").Split(';');
            int i = 1;
            // The regex runs on the trimmed, lower-cased statement, so "IF" matches as "if".
            Assert.Equal("if", TableField.TriggerIfRegex.Match(statements[1].Trim().ToLower()).Groups["if_or_elseif"].Value);

            // i moves to the chain's closing "end if", index 6. The else branch gets the condition
            // "1 = 1". The nested if stays whole inside the elseif branch.
            var blocks = TableField.ParseIfBlock(statements, ref i);

            Assert.Equal(6, i);
            Assert.Equal(new[] { "{A} > 1", "{A} = 0", "1 = 1" }, blocks.ConvertAll(b => b.condition));
            Assert.Equal(new[] { "{B} := select 1", "{C} := select 2" }, blocks[0].statements);
            Assert.Equal(new[] { "if {D} = 1 then {B} := select 5", "end if" }, blocks[1].statements);
            Assert.Equal(new[] { "{B} := select 3" }, blocks[2].statements);

            i = 0;
            // A chain with no closing "end if" gives null.
            Assert.Null(TableField.ParseIfBlock("if {A} > 1 then {B} := select 1; else {B} := select 2".Split(';'), ref i));
        }

        [Fact]
        public void ParseWhileBlockTakesTheBodyUpToItsOwnEnd()
        {
            // The inner while's "end while" is at index 2 and the outer one at 3. The body keeps
            // the inner loop, with its end, as plain statements.
            var statements = "while {N} < 3 do {N} := select {N} + 1; while {M} > 0 do {M} := select {M} - 1; end while; end while; {Z} := select 1".Split(';');
            int i = 0;
            Assert.Equal("while", TableField.TriggerWhileRegex.Match(statements[0].ToLower()).Groups["while_start"].Value);

            var block = TableField.ParseWhileBlock(statements, ref i);

            Assert.Equal(3, i);
            Assert.Equal("{N} < 3", block.condition);
            Assert.Equal(new[] { "{N} := select {N} + 1", "while {M} > 0 do {M} := select {M} - 1", "end while" }, block.statements);
        }

        [Fact]
        public void RemoveCommentsKeepsQuotedText()
        {
            // "--" inside quotes is kept. A line comment is removed up to its newline. A block
            // comment spanning lines is removed, leaving the spaces on both sides, hence "select
            // 1".
            Assert.Equal("{A} := select '--x' \n{B} := select  1",
                TableField.RemoveComments("{A} := select '--x' -- note\n{B} := select /* a\nb */ 1"));
        }
    }
}
