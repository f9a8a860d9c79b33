namespace Violet.Communication.Models.SMS.Wizhcomm
{
    /// <summary>
    /// Wizhcomm account.
    /// </summary>
    public class APIDetails
    {
        public string api { get; set; }
        public string username { get; set; }
        public string password { get; set; }
    }

    /// <summary>
    /// One Wizhcomm SMS.
    /// </summary>
    public class RequestParameters
    {
        public string to { get; set; }
        public string message { get; set; }
    }
}
