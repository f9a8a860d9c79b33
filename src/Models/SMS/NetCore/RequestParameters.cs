/*
 * Holds the NetCore SMS endpoint with its username and password, and the recipient, text and
 * sender id of one message.
 */
namespace Violet.Communication.Models.SMS.NetCore
{
    /// <summary>
    /// NetCore account.
    /// </summary>
    public class APIDetails
    {
        public string api { get; set; }
        public string username { get; set; }
        public string password { get; set; }
    }

    /// <summary>
    /// One NetCore SMS.
    /// </summary>
    public class RequestParameters
    {
        public string to { get; set; }
        public string text { get; set; }
        public string senderid { get; set; }
    }
}
