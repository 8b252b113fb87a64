namespace PriraLix.MobileErp
{
    /// <summary>
    /// How a message is shown. Trigger results name it after "message." (PageRecord), so the
    /// names are read from text.
    /// </summary>
    public enum ErrorType
    {
        None,
        Error,
        Warning,
        Information,
        Toast,
        Stop,
        OkCancel
    }
}
