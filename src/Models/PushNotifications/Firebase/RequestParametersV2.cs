namespace Violet.Communication.Models.PushNotifications.Firebase
{
    /// <summary>
    /// Firebase project (TenantID) and its bearer token (apiKey).
    /// </summary>
    public class APIDetails
    {
        public string api { get; set; }
        public string apiKey { get; set; }
        public string TenantID { get; set; }
    }

    /// <summary>
    /// FCM HTTP v1 send request.
    /// </summary>
    public class RequestParametersV2
    {
        public Message message { get; set; }
    }

    /// <summary>
    /// FCM message to one device token.
    /// </summary>
    public class Message
    {
        public string token { get; set; }
        public NotificationV2 notification { get; set; }
        public Android android { get; set; }
        public webpush webpush { get; set; }
        public Apns apns { get; set; }
        public Data1 data { get; set; }
    }

    /// <summary>
    /// FCM notification shown on every platform.
    /// </summary>
    public class NotificationV2
    {
        public string body { get; set; }
        public string title { get; set; }
        public string image { get; set; }
    }

    /// <summary>
    /// FCM Android options.
    /// </summary>
    public class Android
    {
        public string priority { get; set; }
    }

    /// <summary>
    /// FCM web push options.
    /// </summary>
    public class webpush
    {
        public Headers2 headers { get; set; }
        public notification3 notification { get; set; }
        public fcm_options1 fcm_options { get; set; }
    }

    /// <summary>
    /// Web push HTTP headers.
    /// </summary>
    public class Headers2
    {
        public string Urgency { get; set; }
    }

    /// <summary>
    /// Web push notification.
    /// </summary>
    public class notification3
    {
        public string icon { get; set; }
        public string image { get; set; }
    }

    /// <summary>
    /// Web push FCM options.
    /// </summary>
    public class fcm_options1
    {
        public string link { get; set; }
    }

    /// <summary>
    /// FCM data payload.
    /// </summary>
    public class Data1
    {
        public string mBody { get; set; }
        public string mTitle { get; set; }
        public string mImage { get; set; }
        public string moduleURL { get; set; }
    }

    /// <summary>
    /// APNs FCM options.
    /// </summary>
    public class fcm_options
    {
        public string image { get; set; }
    }

    /// <summary>
    /// FCM APNs options.
    /// </summary>
    public class Apns
    {
        public fcm_options fcm_options { get; set; }
    }
}
