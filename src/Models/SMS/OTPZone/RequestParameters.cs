namespace Violet.Communication.Models.SMS.OTPZone
{
    /// <summary>
    /// OTP Zone account.
    /// </summary>
    public class APIDetails
    {
        public string api { get; set; }
        public string aid { get; set; }
        public string pin { get; set; }
    }

    /// <summary>
    /// One OTP Zone SMS.
    /// </summary>
    public class RequestParameters
    {
        public string mnumber { get; set; }
        public string message { get; set; }
        public string signature { get; set; }
    }
}
