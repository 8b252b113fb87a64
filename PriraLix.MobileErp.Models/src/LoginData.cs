namespace PriraLix.MobileErp.Models {
    /// <summary>
    /// What the app sends to the portal to get its connections; the values are encrypted by the
    /// app, except Country and DeviceType.
    /// </summary>
    public class LoginData {
        public string PhoneNum { get; set; }
        public string ConfirmationCode { get; set; }
        public string Timestamp { get; set; }
        public string Country { get; set; }
        public string DeviceId { get; set; }
        public string DeviceModel { get; set; }
        public int DeviceType { get; set; }
        public string AppVersion { get; set; }
        public string PushNotificationId { get; set; }
    }
}
