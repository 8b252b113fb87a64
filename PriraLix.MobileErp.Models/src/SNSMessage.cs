namespace PriraLix.MobileErp.Models {
    /// <summary>
    /// A push notification: which connection, page or command it is for, and the record key.
    /// </summary>
    public class SNSMessage {
        public string Key { get; set; }
        public string PageName { get; set; }
        public string ConnectionName { get; set; }
        public string CommandName { get; set; }
        public string CustomerCode { get; set; }
        public string CompanyCode { get; set; }
        public string UserName { get; set; }
        public string ClientID { get; set; }
    }
}
