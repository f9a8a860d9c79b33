/*
 * Holds the OneSignal endpoint, app id and REST key, and one notification whose properties the
 * OneSignal client copies into the posted JSON under these same names.
 */
namespace Violet.Communication.Models.PushNotifications.OneSignal
{
    /// <summary>
    /// OneSignal app and its REST API key.
    /// </summary>
    public class APIDetails
    {
        public string api { get; set; }
        public string appID { get; set; }
        public string apiKey { get; set; }
    }

    /// <summary>
    /// One OneSignal notification.
    /// </summary>
    public class RequestParameters
    {
        /// <summary>
        /// When null or empty, the client fills app_id from APIDetails.appID.
        /// </summary>
        public string app_id { get; set; }
        public Dictionary<string, string> contents { get; set; }
        public Dictionary<string, string> headings { get; set; }
        public string url { get; set; }
        public Dictionary<string, string> data { get; set; }
        /// <summary>
        /// Not sent as a plain string: the client wraps it as an object of the form {"id": value}.
        /// </summary>
        public string ios_attachments { get; set; }
        public string big_picture { get; set; }
        public string chrome_big_picture { get; set; }
        public string adm_big_picture { get; set; }
    }
}
