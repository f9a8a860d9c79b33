/*
 * Holds the Route Mobile endpoint and credentials, and one SMS with its numeric type and dlr
 * settings.
 */
namespace Violet.Communication.Models.SMS.RouteMobile
{
    /// <summary>
    /// Route Mobile account.
    /// </summary>
    public class APIDetails
    {
        public string api { get; set; }
        public string username { get; set; }
        public string password { get; set; }
    }

    /// <summary>
    /// One Route Mobile SMS.
    /// </summary>
    public class RequestParameters
    {
        /// <summary>
        /// Both ints default to 0 when not set.
        /// </summary>
        public int type { get; set; }
        public int dlr { get; set; }
        public string destination { get; set; }
        public string message { get; set; }
        public string source { get; set; }
    }
}
