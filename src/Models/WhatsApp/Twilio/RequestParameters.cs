namespace Violet.Communication.Models.WhatsApp.Twilio
{
    /// <summary>
    /// Twilio account.
    /// </summary>
    public class APIDetails
    {
        public string accountSid { get; set; }
        public string authToken { get; set; }
    }

    /// <summary>
    /// One Twilio WhatsApp message.
    /// </summary>
    public class RequestParameters
    {
        public string to { get; set; }
        public string body { get; set; }
        public string from { get; set; }
    }
}
