/*
 * Holds the Kapture account (endpoint and basic-auth key pair) and one notification, which the
 * Kapture client serializes to JSON with these property names as written.
 */
namespace Violet.Communication.Models.PushNotifications.Kapture
{
    /// <summary>
    /// Kapture account.
    /// </summary>
    public class APIDetails
    {
        public string api { get; set; }
        public string apiKey { get; set; }
        public string secretKey { get; set; }
    }

    /// <summary>
    /// One Kapture notification to an employee.
    /// </summary>
    public class RequestParameters
    {
        /// <summary>
        /// Properties left null are omitted from the posted JSON, so unset fields are simply not
        /// sent.
        /// </summary>
        public string employee_code { get; set; }
        public string header { get; set; }
        public string description { get; set; }
        public string document_url { get; set; }
        public string type { get; set; }
        public string sender { get; set; }
    }
}
