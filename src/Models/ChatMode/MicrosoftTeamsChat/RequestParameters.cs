namespace Violet.Communication.Models.ChatMode.MicrosoftTeamsChat
{
    /// <summary>
    /// Azure app (apiKey, secretKey) in a tenant, the Graph base URL and the sender's password.
    /// </summary>
    public class APIDetails
    {
        public string api { get; set; }
        public string apiKey { get; set; }
        public string secretKey { get; set; }
        public string tenantID { get; set; }
        public string Password { get; set; }
    }

    /// <summary>
    /// One Teams chat message from one user to another.
    /// </summary>
    public class RequestParameters
    {
        public string From { get; set; }
        public string Subject { get; set; }
        public string ToRecipient { get; set; }
        public string Body { get; set; }
    }
}
