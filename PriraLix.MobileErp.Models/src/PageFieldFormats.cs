namespace PriraLix.MobileErp.Models
{
    /// <summary>
    /// Layout of a field on a page (single line, value under title, …).
    /// </summary>
    // Starts at 1: a stored format of 0 means "not set" and takes the theme default.
    public enum PageFieldFormats
    {
        SingleLine = 1,
        TwoLines = 2,
        Column = 3,
        Narrow = 4,
        ContentWithTitle = 5,
        CatalogColumn = 6,

        PageCellNotEdit = SingleLine,
        NewLine = SingleLine,
        TextMultiline = TwoLines
    }
}
