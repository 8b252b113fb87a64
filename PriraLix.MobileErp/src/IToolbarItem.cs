namespace PriraLix.MobileErp
{
    /// <summary>
    /// An icon shown in a title bar: its icon name and its tooltip.
    /// </summary>
    public interface IToolbarItem
    {
        string DisplayText { get; }
        string Title { get; }
    }
}
