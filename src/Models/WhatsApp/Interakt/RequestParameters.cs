namespace Violet.Communication.Models.WhatsApp.Interakt
{
    /// <summary>
    /// Interakt account.
    /// </summary>
    public class APIDetails
    {
        public string api { get; set; }
        public string appID { get; set; }
        public string apiKey { get; set; }
    }

    /// <summary>
    /// One Interakt event for a user.
    /// </summary>
    public class RequestParameters
    {
        public string fullPhoneNumber { get; set; }
        public string userId { get; set; }
        public string @event { get; set; }
    }

    /// <summary>
    /// One Interakt user with its traits.
    /// </summary>
    public class UsertrackRequestParameters
    {
        public string fullPhoneNumber { get; set; }
        public string userId { get; set; }
        public traits traits { get; set; }
    }

    /// <summary>
    /// The user details sent as Interakt traits.
    /// </summary>
    public class traits
    {
        public string name { get; set; }
        public string email { get; set; }
        public string phoneNumber { get; set; }
        public string Mailbox { get; set; }
    }

    /// <summary>
    /// Interakt's answer.
    /// </summary>
    public class SendResponse
    {
        public bool result { get; set; }
        public string message { get; set; }
    }
}
