namespace PriraLix.MobileErp
{
    /// <summary>
    /// The portal's answer to checkversion: the newest version, its date and where to get it.
    /// </summary>
    public class VersionInfo
    {
        public string Name { get; set; }
        public string Date { get; set; }
        public string Url { get; set; }
    }
}
