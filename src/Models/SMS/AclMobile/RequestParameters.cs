namespace Violet.Communication.Models.SMS.AclMobile
{
    /// <summary>
    /// ACL Mobile account.
    /// </summary>
    public class APIDetails
    {
        public string api { get; set; }
        public string userId { get; set; }
        public string pass { get; set; }
    }

    /// <summary>
    /// One ACL Mobile SMS.
    /// </summary>
    public class RequestParameters
    {
        public string to { get; set; }
        public string text { get; set; }
        public string from { get; set; }
    }
}
