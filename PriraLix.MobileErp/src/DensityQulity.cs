namespace PriraLix.MobileErp
{
    /// <summary>
    /// Screen density bands; the numeric values order Low below Medium below Hight, so comparisons
    /// on them keep their meaning.
    /// </summary>
    public enum DensityQulity
    {
        /// <summary>
        /// for density &lt; 2
        /// </summary>
        Low = -1,

        /// <summary>
        /// for density between 2 - 3
        /// </summary>
        Medium = 0,

        /// <summary>
        /// for density above 3
        /// </summary>
        Hight = 1,
    }
}
