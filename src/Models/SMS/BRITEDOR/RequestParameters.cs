/*
 * Holds the BRITEDOR endpoint and credentials and one SMS; the BRITEDOR client sends each value as
 * a GET query parameter.
 */
namespace Violet.Communication.Models.SMS.BRITEDOR
{
    /// <summary>
    /// BRITEDOR account.
    /// </summary>
    public class APIDetails
    {
        public string api { get; set; }
        public string user { get; set; }
        public string key { get; set; }
    }

    /// <summary>
    /// One BRITEDOR SMS.
    /// </summary>
    public class RequestParameters
    {
        /// <summary>
        /// Sent as "mobile"; senderId is sent as "senderid".
        /// </summary>
        public string mnumber { get; set; }
        public string message { get; set; }
        public string senderId { get; set; }
    }
}
