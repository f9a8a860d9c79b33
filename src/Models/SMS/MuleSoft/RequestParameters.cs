/*
 * Holds the MuleSoft endpoint with its username and password, and the fields of one SMS.
 */
namespace Violet.Communication.Models.SMS.MuleSoft
{
    /// <summary>
    /// MuleSoft account.
    /// </summary>
    public class APIDetails
    {
        public string api { get; set; }
        public string username { get; set; }
        public string password { get; set; }
    }

    /// <summary>
    /// One MuleSoft SMS.
    /// </summary>
    public class RequestParameters
    {
        /// <summary>
        /// A long, so the number holds digits only: leading zeros and a "+" prefix cannot be kept.
        /// </summary>
        public long mobileNumber { get; set; }
        public string text { get; set; }
        public string source { get; set; }
        public string type { get; set; }
        public string division { get; set; }
        public string subDivisionId { get; set; }
    }
}
