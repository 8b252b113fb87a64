namespace PriraLix.MobileErp.Models
{
    /// <summary>
    /// Kind of ERP server behind a connection; exchanged and stored by name.
    /// </summary>
    public enum ServerTypes
    {
        Priority,
        SmartV2,
        Happy,
        Georgian,
        FlexiErp
    }
}
