namespace PriraLix.MobileErp.Models
{
    /// <summary>
    /// Names of the portal's additional data values, in the order the portal sends them.
    /// </summary>
    public enum AdditionalDataTypes
    {
        IOS,
        IOS_Company
    }
}
