namespace PriraLix.MobileErp.Models
{
    /// <summary>
    /// Where a signature is placed on a PDF page; the Last members put it on the last page only.
    /// </summary>
    // The Last members repeat the base members in the same order: values >= VertCenterLast fold back by HorCenterLast - HorCenter.
    public enum SignaturePlacement
    {
        VertCenter = 0,
        HorCenter = 1,
        RightFloating = 2,
        VertCenterLast = 3,
        HorCenterLast = 4
    }
}
