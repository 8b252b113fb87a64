namespace PriraLix.MobileErp.Models
{
    /// <summary>
    /// Operation carried by a synced table row (TableRow.Op) or a record change event.
    /// </summary>
    public enum CrudOp
    {
        None = 0,
        Insert = 1,
        Update = 2,
        Delete = 3,
        Replace = 4,

        NA = None,
        Ins = Insert,
        NEW = Insert,
        Create = Insert,
        Upd = Update,
        UPDATE = Update,
        Del = Delete,
        DELETE = Delete
    }
}
