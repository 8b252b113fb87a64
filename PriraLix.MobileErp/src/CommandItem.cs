namespace PriraLix.MobileErp
{
    /// <summary>
    /// One row of CommandItems: the value for column ToCol of the command's target comes from the
    /// reference record's column FromCol, or else from the constant Expr. An item with neither
    /// only names the column (ToCol).
    /// </summary>
    public class CommandItem
    {
        /// <summary>
        /// The name of the command the item belongs to.
        /// </summary>
        public string Name { get; set; }
        public string FromCol { get; set; }
        public string ToCol { get; set; }
        public string Expr { get; set; }
        public bool Summarize { get; set; }
        public bool SameCatalogLine { get; set; }
        public bool IsZoom { get; set; }
        public int Order { get; set; }
        public bool HideInTableMode { get; set; }

        public CommandItemType ItemType => !string.IsNullOrEmpty(FromCol) ? CommandItemType.Field
            : !string.IsNullOrEmpty(Expr) ? CommandItemType.Constant : CommandItemType.Column;

        /// <summary>
        /// Callers change items in place, so each command gets its own copies of the cached rows.
        /// </summary>
        internal CommandItem Copy() => (CommandItem)MemberwiseClone();
    }

    public enum CommandItemType
    {
        /// <summary>Names a column only.</summary>
        Column,
        /// <summary>Takes its value from the reference record's FromCol.</summary>
        Field,
        /// <summary>Takes the constant Expr.</summary>
        Constant
    }

    public static class CommandItemTypeExtensions
    {
        public static bool ColumnShownInList(this CommandItemType type) => type == CommandItemType.Column;
    }
}
