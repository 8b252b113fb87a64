namespace PriraLix.MobileErp.Models
{
    /// <summary>
    /// Kind of an entity (a page, list, command, …) that the app opens.
    /// </summary>
    public enum EntityType
    {
        Page,
        List,
        Command,
        Action,
        Grid,

        // A notification's command on a record: built as Command, checked as Record.
        Record = Command
    }
}
