namespace PriraLix.MobileErp
{
    public static class Logo
    {
        /// <summary>
        /// The logo drawing is missing art; a blank placeholder stands in.
        /// </summary>
        public const string LogoSvg = "<svg xmlns='http://www.w3.org/2000/svg' viewBox='0 0 24 24'/>";
    }
}
